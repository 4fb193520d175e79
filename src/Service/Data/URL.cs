using System;

namespace AViewer.Service.Data
{
    /// <summary>
    /// 服务器地址，根地址取自环境变量 AVIEWER_SERVER
    /// </summary>
    internal static class URL
    {
        internal static readonly string Base, Websit, UserAddress, PRILAVELLicense, PRILAVELBusiness;

        static URL()
        {
            string server = Environment.GetEnvironmentVariable("AVIEWER_SERVER");
            // An unset or empty AVIEWER_SERVER falls back to localhost. A set value must end with
            // "/", as paths are appended.
            Base = Websit = string.IsNullOrEmpty(server) ? "http://localhost:5080/" : server;
            UserAddress = Base + "user/";
            PRILAVELLicense = Base + "license/";
            PRILAVELBusiness = Base + "business/";
        }
    }
}
