namespace AViewer.Entitys
{
    /// <summary>
    /// One configuration entry, identified by Key and grouped by Group. Value is untyped, so
    /// readers must convert it themselves.
    /// </summary>
    class AppConfig
    {
        /// <summary>
        /// 属性
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// 组
        /// </summary>
        public int Group { get; set; }
    }
}
