using AViewer.Entitys;
using System;
using System.Collections.Generic;

namespace AViewer.Service.Data
{
    /// <summary>
    /// 程序全局数据
    /// </summary>
    internal static class AppData
    {
        /// <summary>
        /// 启动参数
        /// </summary>
        internal static List<string> AppStartupArgs { get; } = new List<string>();
        /// <summary>
        /// 配置信息
        /// </summary>
        internal static Configs Configs { get; set; }
        /// <summary>
        /// 当前用户
        /// </summary>
        internal static User AppUser { get; set; }
        /// <summary>
        /// 当前打开的文档（字段：以 ref 传递）
        /// </summary>
        internal static FileModel FileModel;
        /// <summary>
        /// 程序目录，以分隔符结尾
        /// </summary>
        internal static string AppPath { get; set; } = AppContext.BaseDirectory;
        internal const string AppID = "AViewer";
        /// <summary>
        /// 用户证书名称
        /// </summary>
        internal const string AppCertificateName = "AViewer";
        /// <summary>
        /// 支持的文件扩展名
        /// </summary>
        internal static readonly List<string> SupportFileExtension = new List<string> { ".pdf", ".prilavel" };
    }
}
