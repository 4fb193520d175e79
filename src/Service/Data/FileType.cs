/*
 * Numbers file types from Unknow at zero; recent-file tiles show the member name as the extension
 * label.
 */
namespace AViewer.Service.Data
{
    /// <summary>
    /// 文件类型
    /// </summary>
    internal enum FileType
    {
        Unknow = 0,
        PRILAVEL = 1,
        PDF = 2,
        JPG = 3,
        PNG = 4,
        BMP = 5,
    }
}
