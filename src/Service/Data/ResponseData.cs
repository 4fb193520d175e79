using Newtonsoft.Json.Linq;
using System;

namespace AViewer.Service.Data
{
    /// <summary>
    /// 服务器响应数据
    /// </summary>
    internal class ResponseData
    {
        public StateCode Code { get; set; }
        public string Message { get; set; }
        public string Ticket { get; set; }
        /// <summary>
        /// Write01_00 reads JsonData only after Code is OK.
        /// </summary>
        public JObject JsonData { get; set; }
        public JArray JsonArray { get; set; }
        public Type JsonDataType { get; set; }
    }
}
