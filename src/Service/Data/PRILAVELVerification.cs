/*
 * Verification outcomes run implicitly from format error at zero to completed check at eight,
 * named in Chinese.
 */
namespace AViewer.Service.Data
{
    /// <summary>
    /// 本地文档hash记录验证后的结果id
    /// </summary>
    internal enum PRILAVELVerification
    {
        格式错误 = 0,
        已验证,
        验证值不一致,
        使用人与收文人不一致,
        过期文件,
        不支持的DSH版本,
        文件过大,
        收文人未实名注册,
        完成查证
    }
}
