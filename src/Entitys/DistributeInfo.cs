namespace AViewer.Entitys
{
    /// <summary>
    /// The rights and identifiers that describe one distribution of a document to a receiver.
    /// </summary>
    class DistributeInfo
    {
        /// <summary>
        /// 真正的Hash0
        /// </summary>
        public string Hash0 { get; set; }
        /// <summary>
        /// 文档标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 文档类型
        /// </summary>
        public string FileType { get; set; }
        /// <summary>
        /// 银证链注册ID
        /// </summary>
        public string RegChainID { get; set; }
        /// <summary>
        /// 分发商银证链ID
        /// </summary>
        public string SenderChainID { get; set; }
        /// <summary>
        /// 被分发者银证链ID/手机号/邮箱
        /// </summary>
        public string ReceiverChainID { get; set; }
        /// <summary>
        /// 是否可以传播
        /// </summary>
        public bool CanCommunication { get; set; } = false;
        /// <summary>
        /// 是否可以复制
        /// </summary>
        public bool CanCopy { get; set; } = false;
        /// <summary>
        /// 权限数
        /// </summary>
        public string Rights { get; set; }
        /// <summary>
        /// 分发类型预览/只读/只写/编辑/管理
        /// </summary>
        public int InternalMode { get; set; }
        /// <summary>
        /// 分发时间限制
        /// </summary>
        public string LimitTime { get; set; }
        /// <summary>
        /// 传播次数限制
        /// </summary>
        public int CommunLimit { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        public string PreDistriCode { get; set; }
        /// <summary>
        /// 电子证书编号
        /// </summary>
        public string DCI { get; set; } = string.Empty;
        /// <summary>
        /// 分发编号
        /// </summary>
        public string DOI { get; set; } = string.Empty;
    }
}
