/*
 * Holds the state of one opened file: its FileInfo and the file type derived from the extension,
 * page position, password, cover, zoom, stream and collection flag. Most bound setters raise
 * PropertyChanged, while IsCollected raises the separate CollectChanged event. Dispose returns the
 * properties to defaults and closes both the file stream and the PRILAVELFile document stream.
 */
using AViewer.Service.Data;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AViewer.Entitys
{
    class FileModel : INotifyPropertyChanged
    {
        private FileInfo fileInfo;
        private int totalPage;
        private bool isCollected;
        private BitmapSource cover;
        private string outputFilename;

        public FileInfo FileInfo
        {
            get
            {
                return fileInfo;
            }
            set
            {
                fileInfo = value;
                // The type comes from the extension without its dot, upper-cased: "report.pdf"
                // gives "PDF" and FileType.PDF, and any unlisted extension gives Unknow. A null
                // FileInfo or a name with no extension leaves Type and RealType as they were.
                if (fileInfo != null)
                    if (fileInfo.Extension.Length > 0)
                    {
                        string type = fileInfo.Extension.Substring(1, fileInfo.Extension.Length - 1).ToUpper();
                        
                        switch (type)
                        {
                            case "PRILAVEL":
                                Type = FileType.PRILAVEL;
                                break;
                            case "PDF":
                                Type = FileType.PDF;
                                break;
                            default:
                                Type = FileType.Unknow;
                                break;
                        }
                        // RealType starts equal to Type here but has its own setter, so it can be
                        // set separately.
                        RealType = Type;
                    }

                OnPropertyChanged(new PropertyChangedEventArgs("FileInfo"));
            }
        }
        /// <summary>
        /// A new instance counts as existing until this is set to false; Dispose restores true.
        /// </summary>
        public bool Exists { get; set; } = true;
        public FileType Type { get; set; }
        public FileType RealType { get; set; }
        public string RootPath { get; set; }
        public string Password { get; set; }
        public object LoadedDocument { get; set; }
        public Stream Stream { get; set; }
        /// <summary>
        /// Page numbering starts at 1 here and after Dispose; no setter checks the value against
        /// TotalPage.
        /// </summary>
        private int currentPageNumber = 1;
        public int CurrentPageNumber
        {
            get
            {
                return currentPageNumber;
            }
            set
            {
                currentPageNumber = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentPageNumber"));
            }
        }
        public int TotalPage
        {
            get
            {
                return totalPage;
            }
            set
            {
                totalPage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TotalPage"));
            }
        }
        public bool IsEdit { get; set; }
        public PRILAVELFileModel PRILAVELFile { get; set; }
        public bool IsCollected
        {
            get
            {
                return isCollected;
            }
            set
            {
                isCollected = value;
                // Only CollectChanged is raised, not PropertyChanged, so PropertyChanged handlers
                // see no change to IsCollected.
                CollectChanged?.Invoke(this, new PropertyChangedEventArgs("IsCollected"));
            }
        }

        public bool UnShow { get; set; }
        public BitmapSource Cover
        {
            get
            {
                return cover;
            }
            set
            {
                cover = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Cover"));
            }
        }
        public byte[] CoverImage { get; set; }
        public double LeaveAt { get; set; }
        public int ZoomPercentage { get; set; }
        public DateTime LastOpenTime { get; set; }
        public string OutputFilename
        {
            get
            {
                return outputFilename;
            }
            set
            {
                outputFilename = value;
                OnPropertyChanged(new PropertyChangedEventArgs("OutputFilename"));
            }
        }
        /// <summary>
        /// Reuses the PropertyChangedEventHandler signature and carries the name IsCollected when
        /// the setter raises it.
        /// </summary>
        public event PropertyChangedEventHandler CollectChanged;
        public ICommand CleanFileCommand { get; set; }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public FileModel() { }
        public FileModel(string filename)
        {
            FileInfo = new FileInfo(filename);
        }

        /// <summary>
        /// Resets rather than frees: ZoomPercentage becomes 100, TotalPage 1 and LastOpenTime the
        /// current time, whereas a newly constructed instance has 0 for zoom and total pages.
        /// </summary>
        internal void Dispose()
        {
            // Detaching collect handlers first means setting IsCollected to false below notifies
            // no one; PropertyChanged handlers stay attached and receive the notifications for the
            // other resets.
            CollectChanged = null;
            // Setting FileInfo to null still raises the "FileInfo" notification but keeps the
            // type, which is reset explicitly next.
            FileInfo = null;
            Type = FileType.Unknow;
            RealType = FileType.Unknow;
            RootPath = "";
            Password = "";
            LoadedDocument = null;
            CurrentPageNumber = 1;
            TotalPage = 1;
            IsEdit = false;
            IsCollected = false;
            UnShow = false;
            Exists = true;
            Cover = null;
            CoverImage = null;
            LeaveAt = 0.0;
            ZoomPercentage = 100;
            LastOpenTime = DateTime.Now;
            OutputFilename = "";

            // The stream is set to null after closing, so a repeated Dispose skips it.
            if (Stream != null)
            {
                Stream.Close();
                Stream.Dispose();
                Stream = null;
            }
            // Only the document stream of PRILAVELFile is released; the PRILAVELFile object itself is left
            // in place.
            if(PRILAVELFile != null && PRILAVELFile.DocumentStream != null)
            {
                PRILAVELFile.DocumentStream.Close();
                PRILAVELFile.DocumentStream.Dispose();
                PRILAVELFile.DocumentStream = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
