// Stand-in for the Syncfusion PDF library (Syncfusion.Pdf, .Graphics, .Parsing): the work is handed to PDFsharp.
using System;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using M = System.Windows.Media;
using SP = PdfSharp.Pdf;

namespace Syncfusion.Pdf
{
    public class PdfInvalidPasswordException : Exception
    {
        public PdfInvalidPasswordException() : base("Can't open an encrypted document. The password is invalid.") { }
    }

    public enum PdfPageRotateAngle { RotateAngle270 = 270 }

    public static class PdfPageSize
    {
        public static readonly SizeF A4 = new SizeF(595, 842);
    }

    public abstract class PdfPageBase
    {
        internal SP.PdfPage Page;
        private PdfGraphics graphics;

        internal PdfPageBase(SP.PdfPage page) { Page = page; }

        public SizeF Size => new SizeF((float)Page.Width.Point, (float)Page.Height.Point);
        public PdfPageRotateAngle Rotation { set => Page.Rotate = (int)value; }
        public PdfGraphics Graphics => graphics ??= new PdfGraphics(this);

        /// <summary>Writes what was drawn into the page content.</summary>
        internal void Flush() => graphics?.Close();
    }

    public class PdfPage : PdfPageBase
    {
        internal PdfPage(SP.PdfPage page) : base(page) { }
    }

    public class PdfPageSettings
    {
        public SizeF Size { get; set; } = PdfPageSize.A4;
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument owner;
        internal readonly List<PdfPage> List = new List<PdfPage>();
        internal PdfPageCollection(PdfDocument owner) { this.owner = owner; }

        public PdfPage Add()
        {
            var page = owner.Doc.AddPage();
            page.Width = XUnit.FromPoint(owner.PageSettings.Size.Width);
            page.Height = XUnit.FromPoint(owner.PageSettings.Size.Height);
            List.Add(new PdfPage(page));
            return List[^1];
        }
    }

    public class PdfDocument : IDisposable
    {
        internal readonly SP.PdfDocument Doc = new SP.PdfDocument();
        private readonly List<(PdfLoadedDocument doc, int index)> imports = new List<(PdfLoadedDocument, int)>();

        public PdfDocument() { Pages = new PdfPageCollection(this); }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();
        public PdfPageCollection Pages { get; }

        /// <summary>The page is copied when the document is saved, with what was drawn on it until then.</summary>
        public void ImportPage(PdfLoadedDocument ldoc, PdfLoadedPage page) => imports.Add((ldoc, ldoc.Pages.IndexOf(page)));

        public void Save(string fileName)
        {
            using (var file = File.Create(fileName)) Save(file);
        }

        public void Save(Stream stream)
        {
            var copies = new Dictionary<PdfLoadedDocument, SP.PdfDocument>();
            foreach (var (ldoc, index) in imports)
            {
                if (!copies.TryGetValue(ldoc, out var copy)) copies[ldoc] = copy = PdfReader.Open(new MemoryStream(ldoc.ToArray()), PdfDocumentOpenMode.Import);
                Doc.AddPage(copy.Pages[index]);
            }
            imports.Clear();
            Pages.List.ForEach(p => p.Flush());
            Doc.Save(stream, false);
        }

        public void Close() => Dispose();
        public void Dispose() => Doc.Dispose();
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphicsState
    {
        internal XGraphicsState State;
        internal double Alpha;
    }

    /// <summary>Draws on a page with the origin at its top left corner, in points.</summary>
    public class PdfGraphics
    {
        private readonly PdfPageBase page;
        private XGraphics g;
        private double alpha = 1;

        internal PdfGraphics(PdfPageBase page) { this.page = page; }

        private XGraphics G => g ??= XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append);
        internal void Close() { g?.Dispose(); g = null; }

        public PdfGraphicsState Save() => new PdfGraphicsState { State = G.Save(), Alpha = alpha };

        public void Restore(PdfGraphicsState state)
        {
            G.Restore(state.State);
            alpha = state.Alpha;
        }

        public void TranslateTransform(float offsetX, float offsetY) => G.TranslateTransform(offsetX, offsetY);
        public void ScaleTransform(float scaleX, float scaleY) => G.ScaleTransform(scaleX, scaleY);
        public void RotateTransform(float angle) => G.RotateTransform(angle);

        /// <summary>Sets the fill alpha of the page by filling an empty rectangle; images get it in <see cref="ImageAlpha"/>.</summary>
        public void SetTransparency(float alpha)
        {
            this.alpha = alpha;
            G.DrawRectangle(Brush(XColors.Black), 0, 0, 0, 0);
        }

        private XBrush Brush(XColor color) => new XSolidBrush(XColor.FromArgb((int)(color.A * alpha * 255), color));

        public void DrawString(string s, PdfFont font, PdfBrush brush, float x, float y) =>
            G.DrawString(s, font.Font, Brush(brush.Color), x, y, XStringFormats.TopLeft);
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point) => DrawString(s, font, brush, point.X, point.Y);
        public void DrawImage(PdfImage image, float x, float y) { G.DrawImage(image.Image, x, y); ImageAlpha(); }
        public void DrawImage(PdfImage image, float x, float y, float width, float height) { G.DrawImage(image.Image, x, y, width, height); ImageAlpha(); }
        public void DrawImage(PdfImage image, PointF point, SizeF size) => DrawImage(image, point.X, point.Y, size.Width, size.Height);
        internal void FillRectangle(RectangleF r) => G.DrawRectangle(Brush(XColors.Black), r.X, r.Y, r.Width, r.Height);

        /// <summary>PDFsharp draws an image as "q ... cm /I0 Do Q" after setting alpha 1: the alpha is set inside that q.</summary>
        private void ImageAlpha()
        {
            var content = G.Internals.ContentStringBuilder;
            var state = page.Page.Resources.AddExtGState(page.Page.Owner.Internals.ExtGStateTable.GetExtGStateNonStroke(alpha, false));
            content.Insert(content.ToString().LastIndexOf("q ") + 2, state + " gs ");
        }
    }

    public class PdfBrush
    {
        internal XColor Color;
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfColor color) { Color = color.Color; }
    }

    public struct PdfColor
    {
        internal XColor Color;
        public PdfColor(byte red, byte green, byte blue) { Color = XColor.FromArgb(red, green, blue); }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfBrush { Color = XColors.Black };
    }

    public abstract class PdfFont
    {
        private static readonly XGraphics measure;
        internal XFont Font;

        static PdfFont()
        {
            if (OperatingSystem.IsWindows())
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                GlobalFontSettings.FallbackFontResolver = new WindowsFonts();
            }
            measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        public SizeF MeasureString(string text)
        {
            lock (measure)
            {
                var size = measure.MeasureString(text, Font);
                return new SizeF((float)size.Width, (float)size.Height);
            }
        }
    }

    public class PdfTrueTypeFont : PdfFont
    {
        public PdfTrueTypeFont(Font font, bool unicode)
        {
            Font = new XFont(font.FontFamily.Name, font.SizeInPoints, (XFontStyleEx)(int)font.Style,
                new XPdfFontOptions(unicode ? SP.PdfFontEncoding.Unicode : SP.PdfFontEncoding.WinAnsi));
        }
    }

    /// <summary>Finds the fonts that PDFsharp's Windows resolver does not know through WPF; a face of a font collection is copied out.</summary>
    internal class WindowsFonts : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var typeface = new M.Typeface(new M.FontFamily(familyName), italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);
            if (!typeface.TryGetGlyphTypeface(out var face)) return null;
            return new FontResolverInfo(face.FontUri.ToString(), face.StyleSimulations.HasFlag(M.StyleSimulations.BoldSimulation),
                face.StyleSimulations.HasFlag(M.StyleSimulations.ItalicSimulation));
        }

        public byte[] GetFont(string faceName)
        {
            var uri = new Uri(faceName);
            byte[] data = File.ReadAllBytes(uri.LocalPath);
            if (BinaryPrimitives.ReadInt32BigEndian(data) != 0x74746366) return data; // not "ttcf"
            int.TryParse(uri.Fragment.TrimStart('#'), out int index);
            int start = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(12 + 4 * index)), count = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(start + 4));
            var font = new MemoryStream();
            font.Write(data, start, 12 + 16 * count);
            for (int i = 0; i < count; i++)
            {
                int record = start + 12 + 16 * i, offset = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(record + 8)), length = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(record + 12));
                BinaryPrimitives.WriteInt32BigEndian(font.GetBuffer().AsSpan(12 + 16 * i + 8), (int)font.Length);
                font.Write(data, offset, length);
                font.Write(new byte[3], 0, (int)(-font.Length & 3));
            }
            return font.ToArray();
        }
    }

    public abstract class PdfImage
    {
        internal XImage Image;
    }

    public class PdfBitmap : PdfImage
    {
        /// <summary>Reads the whole stream from its start.</summary>
        public PdfBitmap(Stream stream)
        {
            var data = new MemoryStream();
            if (stream.CanSeek) stream.Position = 0;
            stream.CopyTo(data);
            data.Position = 0;
            Image = XImage.FromStream(data);
        }

        public PdfBitmap(Image image) : this(Png(image)) { }

        private static Stream Png(Image image)
        {
            var stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            return stream;
        }
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedPage : PdfPageBase
    {
        internal PdfLoadedPage(SP.PdfPage page) : base(page) { }
    }

    public class PdfLoadedPageCollection : ReadOnlyCollection<PdfPageBase>
    {
        internal PdfLoadedPageCollection(IList<PdfPageBase> pages) : base(pages) { }
    }

    public class RedactionProgressEventArgs : EventArgs
    {
        public float Progress { get; internal set; }
    }

    public class PdfLoadedDocument
    {
        public delegate void RedactionProgressEventHandler(object sender, RedactionProgressEventArgs arguments);

        private SP.PdfDocument doc;
        private readonly string password;

        public PdfLoadedDocument(Stream file) : this(file, null) { }

        /// <summary>Reads the whole stream from its start; a missing or wrong password throws <see cref="PdfInvalidPasswordException"/>.</summary>
        public PdfLoadedDocument(Stream file, string password)
        {
            this.password = password;
            var data = new MemoryStream();
            if (file.CanSeek) file.Position = 0;
            file.CopyTo(data);
            doc = Open(data.ToArray(), password);
            // PDFsharp writes no transparency (watermark opacity) into a document below PDF 1.4.
            if (doc.Version < 14) doc.Version = 14;
            Pages = new PdfLoadedPageCollection(doc.Pages.Cast<SP.PdfPage>().Select(p => (PdfPageBase)new PdfLoadedPage(p)).ToList());
        }

        public PdfLoadedPageCollection Pages { get; }
        public event RedactionProgressEventHandler RedactionProgress;

        private static SP.PdfDocument Open(byte[] data, string password)
        {
            try
            {
                try
                {
                    return PdfReader.Open(new MemoryStream(data), password, PdfDocumentOpenMode.Modify);
                }
                catch (PdfReaderException e) when (e.Message.Contains("owner password"))
                {
                    // Without the owner password PDFsharp only reads the pages: they are copied into a new document.
                    var source = PdfReader.Open(new MemoryStream(data), password, PdfDocumentOpenMode.Import);
                    var copy = new SP.PdfDocument();
                    foreach (var page in source.Pages) copy.AddPage(page);
                    return copy;
                }
            }
            catch (PdfReaderException e) when (e.Message.Contains("password"))
            {
                throw new PdfInvalidPasswordException();
            }
        }

        /// <summary>The document as it is now (unencrypted), with what was drawn on its pages.</summary>
        internal byte[] ToArray()
        {
            // Clone runs on a worker thread (the viewer's cover) while the viewer may save, search or redact: one at a time.
            lock (Pages)
            {
                foreach (var page in Pages) page.Flush();
                var stream = new MemoryStream();
                doc.Save(stream, false);
                // PDFsharp saves a document once only: the pages go on in a fresh copy.
                doc = Open(stream.ToArray(), null);
                for (int i = 0; i < Pages.Count; i++) Pages[i].Page = doc.Pages[i];
                return stream.ToArray();
            }
        }

        /// <summary>Saves with the password the document was opened with, if any.</summary>
        internal void Save(string fileName)
        {
            if (string.IsNullOrEmpty(password))
            {
                File.WriteAllBytes(fileName, ToArray());
                return;
            }
            var copy = PdfReader.Open(new MemoryStream(ToArray()), PdfDocumentOpenMode.Modify);
            copy.SecuritySettings.UserPassword = copy.SecuritySettings.OwnerPassword = password;
            copy.Save(fileName);
        }

        /// <summary>A blank white image of the page (rendering is renderer work).</summary>
        public Bitmap ExportAsImage(int pageIndex)
        {
            var size = Pages[pageIndex].Size;
            var bitmap = new Bitmap((int)(size.Width * 4 / 3), (int)(size.Height * 4 / 3));
            using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(Color.White);
            return bitmap;
        }

        public object Clone() => new PdfLoadedDocument(new MemoryStream(ToArray()));

        public void Close() => doc.Dispose();

        /// <summary>Fills the regions (page index → boxes in points from the top left) with black.</summary>
        internal void Redact(IDictionary<int, List<RectangleF>> regions)
        {
            Raise(0);
            int done = 0;
            foreach (var pair in regions)
            {
                // Progress is raised outside the lock: its handler waits for the UI thread, which may be saving.
                lock (Pages) pair.Value.ForEach(Pages[pair.Key].Graphics.FillRectangle);
                Raise(100f * ++done / regions.Count);
            }
            if (done == 0) Raise(100);
        }

        private void Raise(float progress) => RedactionProgress?.Invoke(this, new RedactionProgressEventArgs { Progress = progress });
    }
}
