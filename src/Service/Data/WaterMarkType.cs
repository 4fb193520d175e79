/*
 * Distinguishes text watermarks, valued zero, from image watermarks, valued one.
 */
namespace AViewer.Service.Data
{
    internal enum WaterMarkType
    {
        Text = 0,
        Image = 1
    }
}
