/*
 * Builds a Syncfusion TrueType PDF font from a system font family name, size and optional bold
 * style. When the name cannot be resolved, it falls back to the generic serif family and shows a
 * localized error notice over the owner window.
 */
using Syncfusion.Pdf.Graphics;
using System.Windows;

namespace AViewer.Service
{
    /// <summary>
    /// PDF打印服务类
    /// </summary>
    class PDFService
    {
        internal static PdfFont GetPdfFont(Window owner, string name, float size, out bool haseError, bool isBold = false)
        {
            System.Drawing.FontFamily fontFamily;
            try
            {
                fontFamily = new System.Drawing.FontFamily(name);
                haseError = false;
            }
            catch
            {
                fontFamily = System.Drawing.FontFamily.GenericSerif;
                // haseError tells the caller that the fallback family was used; a usable font is
                // still returned in that case.
                haseError = true;
                Tools.Helper.ShowNoticeOK(owner, Application.Current.Resources["Text.Error"].ToString(), Application.Current.Resources["Text.CanNotFindFont"].ToString(), "ok");
            }

            System.Drawing.Font drawingFont = null;
            if (isBold)
            {
                drawingFont = new System.Drawing.Font(fontFamily, size, System.Drawing.FontStyle.Bold);
            }
            else
            {
                drawingFont = new System.Drawing.Font(fontFamily, size);
            }
            return new PdfTrueTypeFont(drawingFont, true);
        }
    }
}
