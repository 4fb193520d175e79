/*
 * Lists three drag directions, each carrying a Chinese display label through DescriptionAttribute.
 */
using System.ComponentModel;

namespace AViewer.Extensions
{
    internal enum DragDirection
    {
        [Description("任意")]
        Any,
        [Description("水平")]
        Horizontal,
        [Description("垂直")]
        Vertical
    }
}
