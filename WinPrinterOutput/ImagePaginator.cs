/*
 * Supplies pages to WPF document printing, one page per job-list entry, each built as a
 * DrawingVisual. GetPage releases the previous page and substitutes an error placeholder when the
 * image file is missing. Otherwise it reuses the last visual or asks the image processor for a new
 * one, raising PrintProgress as it goes. Exceptions while building a page are rethrown with the
 * 1-based page number in the message. Only the last page and the last visual are kept between
 * calls.
 */
using System;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using OMPrintInterfaces.Order;
using ImageInterfaces.ColorConvert;

namespace WinPrinterOutput
{
    internal class ImagePaginator : DocumentPaginator, IDisposable
    {
        private struct LastImage
        {
            public string FileName;
            public bool Invert;

            public System.Windows.Media.DrawingVisual LastVisual;
        }

        private readonly IWinPrintImageProcess _imageProcessor;

        /// <summary>
        /// Static, so every paginator in the process shares this cache; the constructor clears
        /// FileName so a new run does not pick up a visual from an earlier one.
        /// </summary>
        private static LastImage _lastImage;

        private readonly IList<WinPrintJob> _printJobsList;

        private readonly int _pageCount;

        private readonly bool _debug;
        private readonly Size _productSize96;
        private readonly Rect _pageRectPx96;
        private readonly Guid _orderId;
        private DocumentPage? _lastPage;
        private bool _disposed;

        internal event EventHandler<PrintingEventArgs>? PrintProgress;

        internal ImagePaginator(Guid orderId,
            IWinPrintImageProcess imageProcessor,
            IList<WinPrintJob> printJobs, Size productSize96, Rect pageRect96, bool debug)
        {
            _orderId = orderId;
            _imageProcessor = imageProcessor;
            _printJobsList = printJobs;
            _productSize96 = productSize96;
            _pageRectPx96 = pageRect96;
            _pageCount = _printJobsList.Count;
            _lastImage.FileName = null;
            _debug = debug;
        }

        protected override void OnGetPageCompleted(GetPageCompletedEventArgs e)
        {
            base.OnGetPageCompleted(e);
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Only the most recently returned page is held; it is released before the next one is
            // built.
            _lastPage?.Dispose();
            System.Windows.Media.DrawingVisual? visual;
            WinPrintJob? job = _printJobsList[pageNumber];
            // A missing file does not stop the print: a progress event is raised, and a page with
            // error text stands in for this page.
            if (!File.Exists(job.ImageFilename))
            {
                PrintProgress?.Invoke(this,
                    new PrintingEventArgs(_orderId, true, false, "Image file missing"));
                visual = Helper.GetVisual(_pageRectPx96);
                var dp = new DocumentPage(visual);
                _lastPage = dp;
                return dp;
            }

            try
            {
                // Consecutive pages with the same file and Invert value reuse the cached visual.
                // Uncollated expansion puts copies next to each other, so A x2, B x1 prints A, A,
                // B, and the second A is a cache hit. Invert is part of the key because alternate
                // pages may be inverted.
                if (_lastImage.FileName == job.ImageFilename && _lastImage.Invert == job.Invert)
                {
                    visual = _lastImage.LastVisual;
                }
                else
                {
                    visual = _imageProcessor.GetVisual(job.ImageFilename,
                        job.AdjustValues, _pageRectPx96, _productSize96,
                        job.Invert);
                }

                PrintProgress?.Invoke(this,
                    new PrintingEventArgs(_orderId, false, false, "Printing page ")
                        { Page = pageNumber + 1 });

                DocumentPage dp = new DocumentPage(visual);

                _lastImage.LastVisual = visual;
                _lastImage.Invert = _printJobsList[pageNumber].Invert;
                _lastImage.FileName = _printJobsList[pageNumber].ImageFilename;

                _lastPage = dp;

                return dp;
            }
            catch (COMException ex)
            {
                ErrorMessage(pageNumber, "COM Error", ex);
            }
            catch (OutOfMemoryException ex)
            {
                ErrorMessage(pageNumber, "Out of memory error", ex);
            }
            catch (ArgumentNullException ex)
            {
                ErrorMessage(pageNumber, "Invalid arg error", ex);
            }
            catch (PrintSystemException ex)
            {
                ErrorMessage(pageNumber, "Print Error", ex);
            }
            catch (Exception ex)
            {
                ErrorMessage(pageNumber, "Error", ex);
            }

            return DocumentPage.Missing;
        }

        /// <summary>
        /// Always throws, wrapping the cause under a 1-based page number: index 2 with a COM error
        /// gives "Page 3 COM Error".
        /// </summary>
        private void ErrorMessage(int page, string msg, Exception ex)
        {
            throw new Exception($"Page {page + 1} {msg}", ex);
        }

        public override bool IsPageCountValid => true;

        public int Columns => 1;

        public int Rows => 1;

        public override int PageCount => _pageCount;

        public override Size PageSize { get; set; }

        public override IDocumentPaginatorSource Source { get; }

        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
                _lastPage?.Dispose();
            _disposed = true;
        }

        /// <summary>
        /// After releasing the last page, forces a full collection and waits for pending finalizers
        /// before returning.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
        }
    }
}
