/*
 * Holds one release entry from the server's version list; BackgroundAction fills it and compares
 * AppVersion with the installed version.
 */
using System;

namespace AViewer.Entitys
{
    class AppInfo
    {
        public string AppID { get; set; }
        public string AppName { get; set; }
        public Version AppVersion { get; set; }
        public DateTime PublicDate { get; set; }
        public string UpdataInfo { get; set; }
        public bool Necessary { get; set; }
    }
}
