namespace AViewer.Extensions
{
    /// <summary>
    /// 图标按钮的扩展属性
    /// </summary>
    internal class IcoButtonExtensionProperty
    {
        /// <summary>
        /// 图标名称，对应资源 "Ico." + IcoName
        /// </summary>
        public string IcoName { get; set; }
    }
}
