using AViewer.Entitys;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;

namespace AViewer.Service.Data
{
    /// <summary>
    /// 提交到服务器的数据
    /// </summary>
    internal class PostData
    {
        /// <summary>
        /// One shared resolver lets Newtonsoft reuse its contract cache across instances.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnWriteJSONResolver() };

        public object Data { get; set; }
        public bool Sign { get; set; }
        /// <summary>
        /// Passed to SerializeObject as the type to serialize as; null uses Data's runtime type.
        /// </summary>
        public Type DataType { get; set; }
        /// <summary>
        /// Data 的 JSON 文本，不含标记 [UnWriteJSON] 的属性
        /// </summary>
        public string JsonData => JsonConvert.SerializeObject(Data, DataType, settings);

        private class UnWriteJSONResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // The |= keeps properties the base already ignores, and an inherited [UnWriteJSON]
                // counts too.
                property.Ignored |= member.IsDefined(typeof(UnWriteJSONAttribute), true);
                return property;
            }
        }
    }
}
