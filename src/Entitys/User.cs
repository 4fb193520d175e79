/*
 * Models a viewer user or contact and raises PropertyChanged for the fields a bound view can show.
 * Some setters derive other values: setting UserID may fill IDName, and a non-empty RealName also
 * sets Capital. Language and the QR code bitmap are computed on read rather than stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using AViewer.DAL;
using AViewer.Tools;

namespace AViewer.Entitys
{
    class User : INotifyPropertyChanged
    {
        #region user

        /// <summary>
        /// IsContact defaults to true, which keeps the UserID setter from deriving IDName.
        /// </summary>
        public bool IsContact { get; set; } = true;
        public string IDName { get; set; } = string.Empty;

        private string userID;
        public string UserID
        {
            get => userID;
            // IDName is derived only while it is still empty and IsContact is false, so in an
            // object initializer those two must be set before UserID. Example: an ID starting
            // ab12cd34-ef56 becomes ab12cd34ef56; the ID needs at least 12 characters once hyphens
            // are removed, or Substring throws.
            internal set
            {
                userID = value;
                if (string.IsNullOrEmpty(IDName) && !IsContact)
                {
                    IDName = userID.Replace("-", "").Substring(0, 12);
                }
            }
        }
        public string UserChainID { get; internal set; } = string.Empty;

        private string realName = "";
        [UnWriteJSON]
        public List<LinkOrg> LinkOrgs { get; internal set; } = new List<LinkOrg>();

        public string RealName
        {
            get => realName;
            set
            {
                // Null or empty values are ignored and the previous name stays.
                if (!string.IsNullOrEmpty(value)) //note:没有空值情况下才设置
                {
                    realName = value;
                    // Capital is derived from the first character only, and no separate change
                    // event is raised for it.
                    Capital = Helper.GetInitial(realName.Substring(0, 1));
                    OnPropertyChanged(new PropertyChangedEventArgs("RealName"));
                }
            }
        }
        [UnWriteJSON]
        public string Capital { get; internal set; }

        public string mobileNumber = "";
        public string MobileNumber
        {
            get => mobileNumber;
            set
            {
                mobileNumber = value;
                OnPropertyChanged(new PropertyChangedEventArgs("MobileNumber"));
            }
        }

        private string email = "";
        public string Email
        {
            get => email;
            set
            {
                email = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Email"));
            }
        }

        private string comment = "";
        [UnWriteJSON]
        public string Comment
        {
            get => comment;
            set
            {
                comment = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Comment"));
            }
        }
        [UnWriteJSON]
        public string PublicKey { get; set; } = string.Empty;
        public string VerificationCode { get; internal set; } = string.Empty;
        [UnWriteJSON]
        public byte[] Face
        {
            get => face;
            set
            {
                face = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Face"));
            }
        }
        private byte[] face = new byte[0];
        [UnWriteJSON]
        public DateTime LicenseExpiration
        {
            get => licenseExpiration;
            set
            {
                licenseExpiration = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LicenseExpiration"));
            }
        }
        private DateTime licenseExpiration;
        [UnWriteJSON]
        public DateTime JoinDate { get; internal set; }
        public string Language
        {
            // Read from the machine's installed UI culture on every access, so every user object
            // on one machine reports the same value.
            get => CultureInfo.InstalledUICulture.Name;
        }

        [UnWriteJSON]
        public Bitmap UserQRCodeBitmap
        {
            get
            {
                // Built once, on first read, from RealName and UserChainID joined by a dot; later
                // changes to either do not rebuild it.
                if (userQRCodeBitmap == null)
                {
                    string data = RealName + "." + UserChainID;
                    userQRCodeBitmap = Helper.GetQRCode(data, 100, 0, Color.Transparent, Color.Black);
                }
                return userQRCodeBitmap;
            }
        }
        private Bitmap userQRCodeBitmap;

        /// <summary>
        /// 当前使用的设备，以mac地址计算
        /// </summary>
        public string UsingMAC { get; set; } = string.Empty;
        public string DocumentOrgID { get; internal set; } = "";

        #endregion user

        #region about app

        /// <summary>
        /// xp456/ac
        /// </summary>
        public string UserAppID { get; set; }
        /// <summary>
        /// 3.2.0.1239
        /// </summary>
        public Version UserAppVersion { get; set; }
        #endregion about app

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given arguments; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
        #endregion
    }
}
