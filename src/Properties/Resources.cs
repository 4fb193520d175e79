using System.Drawing;

namespace AViewer.Properties
{
    /// <summary>
    /// 程序内嵌资源
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 证书背景图
        /// </summary>
        internal static Bitmap certificate => new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("AViewer.Properties.certificate.png"));
    }
}
