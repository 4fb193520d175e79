/*
 * Adds certificate fields, settable only from within the assembly, to the notice model; the
 * constructor just forwards, so the same click-to-close and countdown auto-close apply.
 */
using System.Windows.Media;


namespace AViewer.Views.Model
{
    internal class CongratulateCertificateModel : BulletinBoardModel
    {
        public string LicenseCode { get; internal set; }

        public string Holder { get; internal set; }
        
        public string MobileNumber { get; internal set; }

        public string LimitTo { get; internal set; }

        public string Date { get; internal set; }

        public ImageSource FENRANORSign { get; internal set; }

        public ImageSource Certificate { get; internal set; }

        public CongratulateCertificateModel(BulletinBoard bulletinBoard, int second):base(bulletinBoard, second) { }
    }
}
