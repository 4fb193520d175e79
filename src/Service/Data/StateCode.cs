namespace AViewer.Service.Data
{
    /// <summary>
    /// http状态码
    /// </summary>
    internal enum StateCode
    {
        /// <summary>
        /// 未知
        /// </summary>
        UnKnow = 0,
        /// <summary>
        /// 处理未完成
        /// </summary>
        Continue = 100,
        /// <summary>
        /// 响应成功
        /// </summary>
        OK = 200,
        /// <summary>
        /// 响应成功
        /// </summary>
        DownloadOK = 201,
        /// <summary>
        /// 文件不存在
        /// </summary>
        UnExist = 404,
        /// <summary>
        /// 检验错误
        /// </summary>
        Failed = 500,
        /// <summary>
        /// 网关超时
        /// </summary>
        NoResponse = 501,
        /// <summary>
        /// 验证码无效
        /// </summary>
        VerificationCodeInvalid = 4000,
        /// <summary>
        /// 签名验证失败
        /// </summary>
        SignatureVerificationFailed = 4001
    }
}
