// Stand-in for the Syncfusion PDF viewer and print view (Syncfusion.Windows.PdfViewer): pages are shown blank.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.Pdf.Parsing;
using UglyToad.PdfPig;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Syncfusion.Windows.PdfViewer
{
    public delegate void CurrentPageChangedEventHandler(object sender, EventArgs args);
    public delegate void PageClickedEventHandler(object sender, PageClickedEventArgs args);
    public delegate void OnScrollChangedEventHandler(object sender, ScrollChangedEventArgs args);

    public class PageClickedEventArgs : EventArgs { }

    public enum ZoomMode { FitPage = 1, FitWidth }

    public class TextData
    {
        /// <summary>The box of one character in page points, from the page's top left corner.</summary>
        public RectangleF Bounds { get; internal set; }
    }

    public class PaneSettings
    {
        public bool IsVisible { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsIconVisible { get; set; }
    }

    /// <summary>Keeps the regions marked for redaction per page and burns them into the document.</summary>
    public class PageRedactor
    {
        private readonly PdfViewerControl viewer;
        private bool mode;
        internal readonly Dictionary<int, List<RectangleF>> Regions = new Dictionary<int, List<RectangleF>>();

        internal PageRedactor(PdfViewerControl viewer) { this.viewer = viewer; }

        public bool EnableRedactionMode
        {
            get => mode;
            set { mode = value; viewer.ShowMarks(); }
        }

        public void MarkRegions(int pageIndex, List<RectangleF> regions) => MarkRegions(pageIndex, regions, false);

        public void MarkRegions(int pageIndex, List<RectangleF> regions, bool replace)
        {
            if (replace || !Regions.ContainsKey(pageIndex)) Regions[pageIndex] = new List<RectangleF>();
            Regions[pageIndex].AddRange(regions);
            viewer.ShowMarks();
        }

        /// <summary>May run off the UI thread.</summary>
        public void ApplyRedaction()
        {
            viewer.LoadedDocument.Redact(Regions.Where(r => r.Value.Count > 0).ToDictionary(r => r.Key, r => r.Value));
            Regions.Clear();
            viewer.Changed();
            viewer.ShowMarks();
        }
    }

    /// <summary>Shows the loaded document's pages as blank sheets in a scroll viewer; page numbers count from 1.</summary>
    public class PdfViewerControl : UserControl
    {
        public delegate void DocumentLoadedEventHandler(object sender, EventArgs args);

        private const double Gap = 10;
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("ZoomPercentage", typeof(int), typeof(PdfViewerControl),
            new FrameworkPropertyMetadata(100, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PdfViewerControl)d).Zoomed(),
                (d, v) => Math.Max(((PdfViewerControl)d).MinimumZoomPercentage, (int)v)));

        private readonly ScrollViewer scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, Background = System.Windows.Media.Brushes.Gray };
        private readonly StackPanel panel = new StackPanel();
        private readonly ScaleTransform scale = new ScaleTransform();
        private ZoomMode zoomMode;
        private bool fitPending;
        private UglyToad.PdfPig.PdfDocument text;
        private int current;
        /// <summary>The vertical offset asked for last, kept in place when the zoom changes.</summary>
        private double top;
        private System.Windows.Point dragStart;

        public PdfViewerControl()
        {
            PageRedactor = new PageRedactor(this);
            scroll.Content = panel;
            Content = scroll;
            scroll.SizeChanged += (s, e) => { if (fitPending) Fit(); };
            scroll.ScrollChanged += (s, e) =>
            {
                top = e.VerticalOffset;
                // At the end of the scroll range a page asked for below the top one stays current.
                int page = PageAt(e.VerticalOffset);
                SetPage(e.VerticalOffset >= scroll.ScrollableHeight - 0.5 ? Math.Max(page, current) : page);
                ScrollChanged?.Invoke(this, e);
            };
            Zoomed();
        }

        public int MinimumZoomPercentage { get; set; } = 10;
        public bool EnableNotificationBar { get; set; }
        public bool ShowToolbar { get; set; }
        public bool IsBookmarkEnabled { get; set; }
        public bool EnableLayers { get; set; }
        public bool EnableRedactionTool { get; set; }
        public PaneSettings ThumbnailSettings { get; } = new PaneSettings();
        public PaneSettings PageOrganizerSettings { get; } = new PaneSettings();
        public PaneSettings FormSettings { get; } = new PaneSettings();
        public PageRedactor PageRedactor { get; }
        public PdfLoadedDocument LoadedDocument { get; private set; }
        public int PageCount => LoadedDocument?.Pages.Count ?? 0;
        public int CurrentPageIndex => current;
        public int ZoomPercentage => (int)GetValue(ZoomProperty);

        public event DocumentLoadedEventHandler DocumentLoaded;
        public event EventHandler<EventArgs> DocumentUnloaded;
        public event CurrentPageChangedEventHandler CurrentPageChanged;
        public event PageClickedEventHandler PageClicked;
        public event OnScrollChangedEventHandler ScrollChanged;

        public void ZoomTo(int zoomPercentage)
        {
            fitPending = false;
            SetValue(ZoomProperty, zoomPercentage);
        }

        /// <summary>Fits the first page into the visible area once (when it is first laid out, if it is not yet).</summary>
        public ZoomMode ZoomMode
        {
            get => zoomMode;
            set { zoomMode = value; Fit(); }
        }

        private void Fit()
        {
            fitPending = PageCount > 0 && scroll.ViewportWidth <= 0;
            if (PageCount == 0 || fitPending) return;
            var size = LoadedDocument.Pages[0].Size;
            double width = (scroll.ViewportWidth - 2 * Gap) / (size.Width * 4 / 3), height = (scroll.ViewportHeight - 2 * Gap) / (size.Height * 4 / 3);
            SetValue(ZoomProperty, (int)(100 * (zoomMode == ZoomMode.FitPage ? Math.Min(width, height) : width)));
        }

        public void Load(PdfLoadedDocument document)
        {
            LoadedDocument = document;
            PageRedactor.Regions.Clear();
            Changed();
            panel.Children.Clear();
            scroll.ScrollToTop();
            for (int i = 0; i < PageCount; i++)
            {
                var size = document.Pages[i].Size;
                var canvas = new Canvas { Width = size.Width, Height = size.Height, LayoutTransform = scale, Tag = i, Background = System.Windows.Media.Brushes.White };
                canvas.MouseLeftButtonDown += (s, e) => { dragStart = e.GetPosition(canvas); canvas.CaptureMouse(); };
                canvas.MouseLeftButtonUp += (s, e) => Clicked(canvas, e.GetPosition(canvas));
                panel.Children.Add(new Border { Child = canvas, Margin = new Thickness(Gap, Gap, Gap, 0), HorizontalAlignment = HorizontalAlignment.Center });
            }
            current = 0;
            SetPage(PageCount > 0 ? 1 : 0);
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Unload()
        {
            if (LoadedDocument == null) return;
            LoadedDocument = null;
            Changed();
            panel.Children.Clear();
            current = 0;
            DocumentUnloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Save(string fileName) => LoadedDocument.Save(fileName);

        public void ScrollTo(double offset)
        {
            scroll.ScrollToVerticalOffset(top = offset);
            SetPage(PageAt(offset));
        }

        public void GoToFirstPage() => GoToPageAtIndex(1);

        public void GoToPageAtIndex(int pageNumber)
        {
            pageNumber = Math.Max(1, Math.Min(PageCount, pageNumber));
            scroll.ScrollToVerticalOffset(top = Top(pageNumber - 1));
            SetPage(pageNumber);
        }

        /// <summary>The page's text by PdfPig, with one entry per character of it.</summary>
        public string ExtractText(int pageIndex, out List<TextData> textData)
        {
            text ??= UglyToad.PdfPig.PdfDocument.Open(LoadedDocument.ToArray());
            var page = text.GetPage(pageIndex + 1);
            var result = new StringBuilder();
            textData = new List<TextData>();
            foreach (var letter in page.Letters)
            {
                var box = letter.BoundingBox;
                var bounds = new RectangleF((float)box.Left, (float)(page.MediaBox.Bounds.Top - box.Top), (float)box.Width, (float)box.Height);
                result.Append(letter.Value);
                textData.AddRange(letter.Value.Select(c => new TextData { Bounds = bounds }));
            }
            return result.ToString();
        }

        /// <summary>Forgets what was read from the document after it changed.</summary>
        internal void Changed()
        {
            text?.Dispose();
            text = null;
        }

        /// <summary>Draws the marked regions over the pages while redaction mode is on.</summary>
        internal void ShowMarks()
        {
            if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(new Action(ShowMarks)); return; }
            foreach (Canvas canvas in panel.Children.OfType<Border>().Select(b => b.Child))
            {
                canvas.Children.Clear();
                if (!PageRedactor.EnableRedactionMode || !PageRedactor.Regions.TryGetValue((int)canvas.Tag, out var regions)) continue;
                foreach (var r in regions)
                {
                    var mark = new Rectangle { Width = r.Width, Height = r.Height, Stroke = System.Windows.Media.Brushes.Red, Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 0, 0, 0)) };
                    Canvas.SetLeft(mark, r.X);
                    Canvas.SetTop(mark, r.Y);
                    canvas.Children.Add(mark);
                }
            }
        }

        /// <summary>A drag in redaction mode marks the dragged box.</summary>
        private void Clicked(Canvas canvas, System.Windows.Point end)
        {
            canvas.ReleaseMouseCapture();
            var box = new Rect(dragStart, end);
            if (PageRedactor.EnableRedactionMode && box.Width > 1 && box.Height > 1)
                PageRedactor.MarkRegions((int)canvas.Tag, new List<RectangleF> { new RectangleF((float)box.X, (float)box.Y, (float)box.Width, (float)box.Height) });
            PageClicked?.Invoke(this, new PageClickedEventArgs());
        }

        private void Zoomed()
        {
            double old = scale.ScaleY;
            scale.ScaleX = scale.ScaleY = ZoomPercentage / 75.0;
            if (top > 0) scroll.ScrollToVerticalOffset(top *= scale.ScaleY / old);
        }

        private double Top(int index)
        {
            double top = 0;
            for (int i = 0; i < index; i++) top += Gap + LoadedDocument.Pages[i].Size.Height * scale.ScaleY;
            return top;
        }

        /// <summary>The number of the page at the top of the view at that offset.</summary>
        private int PageAt(double offset)
        {
            int page = 1;
            for (double bottom = 0; page < PageCount; page++)
                if ((bottom += Gap + LoadedDocument.Pages[page - 1].Size.Height * scale.ScaleY) > offset + 1) break;
            return PageCount == 0 ? 0 : page;
        }

        private void SetPage(int page)
        {
            if (page == current) return;
            current = page;
            CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum PdfViewerPrintOrientation { Portrait, Landscape }

    public enum PdfViewerPrintSize { ActualSize, FittoPage }

    public class PdfViewerPrinterSettings
    {
        public bool ShowPrintStatusDialog { get; set; }
        public PdfViewerPrintOrientation PageOrientation { get; set; }
        public string DocumentName { get; set; }
        public int Copies { get; set; }
        public PdfViewerPrintSize PageSize { get; set; }
        public float ScalePercentage { get; set; }
    }

    public class BeginPrintEventArgs : EventArgs { }

    public class EndPrintEventArgs : EventArgs { }

    public class PrintProgressEventArgs : EventArgs
    {
        public int PageIndex { get; internal set; }
        public int PageCount { get; internal set; }
    }

    /// <summary>Holds a document for printing; sending pages to the printer is device work and only reported.</summary>
    public class PdfDocumentView
    {
        public PdfLoadedDocument LoadedDocument { get; private set; }
        public PdfViewerPrinterSettings PrinterSettings { get; set; } = new PdfViewerPrinterSettings();

        public event EventHandler<BeginPrintEventArgs> BeginPrint;
        public event EventHandler<PrintProgressEventArgs> PrintProgress;
        public event EventHandler<EndPrintEventArgs> EndPrint;

        public void Load(System.IO.Stream stream) => LoadedDocument = new PdfLoadedDocument(stream);

        /// <summary>
        /// Print never uses printerName, pageSettings or PrinterSettings and sends nothing to a
        /// printer, unlike Syncfusion's PdfDocumentView, which prints the pages.
        /// </summary>
        public void Print(string printerName, System.Drawing.Printing.PageSettings pageSettings)
        {
            BeginPrint?.Invoke(this, new BeginPrintEventArgs());
            int count = LoadedDocument.Pages.Count;
            for (int i = 0; i < count; i++) PrintProgress?.Invoke(this, new PrintProgressEventArgs { PageIndex = i, PageCount = count });
            EndPrint?.Invoke(this, new EndPrintEventArgs());
        }
    }
}
