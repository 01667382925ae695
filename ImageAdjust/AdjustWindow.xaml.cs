/*
 * Shows one thumbnail per print job of an order, lets the user colour-adjust them in a popup or
 * from a panel, and reports back when the window closes. The constructor stores the jobs, the
 * image folder and the default adjust values, and the Loaded handler then builds the thumbnails.
 * Adjustments coming from the popup reach the thumbnails by matching file names. Both close
 * buttons save the adjustments, write quantities back into the PrintJob objects and store the
 * window placement before calling Close. Closing raises OnClose with the order id, the Release
 * flag and the current default adjust values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using IfCommonData.Enums;
using IfCommonData.PrintOrders;
using ImageAdjust.Thumbnails;
using ImageAdjust.ViewDatas;
using ImageInterfaces;
using ThumbnailViewData = ImageAdjust.ViewDatas.ThumbnailViewData;

namespace ImageAdjust
{
    /// <summary>
    /// Interaction logic for AdjustWindow.xaml
    /// </summary>
    public sealed partial class AdjustWindow
    {
        /// <summary>
        /// Data that OnClose passes to its listener when the window has closed.
        /// </summary>
        public class CloseEventArgs
        {
            public Guid OrderId;
            public bool Release;
            public AdjustValuesEventArgs AdjustValues;
        }

        public delegate void CloseEvent(object sender, CloseEventArgs closeEventArgs);

        public event CloseEvent OnClose;

        private readonly Guid OrderId;

        private readonly ThumbnailViewData thumbnailViewData;

        private readonly List<PrintJob> _printJobs;

        /// <summary>
        /// Default adjust values for jobs that have none of their own. The constructor argument
        /// replaces this value, and ucColorAdjust_adjust resets it when an adjustment is not held.
        /// </summary>
        private AdjustValuesEventArgs _adjustEventArgs = new AdjustValuesEventArgs(3);

        private AdjustPopUp _adjustPopUp;

        private readonly JobStatus _d700PrintingStatus;

        private readonly string _folder;

        public AdjustWindow(string folder, Guid id, PrintOrder d700Order, JobStatus d700PrintingStatus,
            AdjustValuesEventArgs adjustValues)
        {
            InitializeComponent();

            // Comes from the XAML resources. The as cast yields null if the resource is missing,
            // and every later thumbnail access would then throw.
            thumbnailViewData = Resources["ThumbnailViewData"] as ThumbnailViewData;

            OrderId = id;

            _adjustEventArgs = adjustValues;
            _printJobs = d700Order.PrintJobs;
            _d700PrintingStatus = d700PrintingStatus;
            _folder = folder;
            Title = "Adjust images for " + d700Order.OrderNumber;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // A saved placement string that cannot be applied is ignored, so it never stops the
            // window from opening.
            try
            {
                var placement = ImageAdjust.Properties.Settings.Default.WindowPlacement;
                if (!string.IsNullOrEmpty(placement))
                {
                    WindowPlacement.SetPlacement(this, placement);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void AdjustWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var printJob in _printJobs)
            {
                // A job's own AdjustValues take precedence over the window default.
                var thumbnail = new UserControlThumbnail(Path.Combine(_folder, printJob.ImageFilename), printJob, printJob.Quantity, printJob.AdjustValues ?? _adjustEventArgs);
                thumbnail.imageClicked += UsercontrolThumbnail_imageClicked;
                thumbnailViewData.PrintThumbnails.Add(thumbnail);
            }
        }

        private void UsercontrolThumbnail_imageClicked(object sender, UserControlThumbnail.ClickEventArgs eventArgs)
        {
            // The popup receives every thumbnail in display order, each with a running index
            // starting at 0.
            var files = new List<AdjustPopUp.PopupFile>();
            var index = 0;

            foreach (var thumbnail in thumbnailViewData.PrintThumbnails)
            {
                var popupFile = new AdjustPopUp.PopupFile
                    {Filename = thumbnail.Filename, Index = index, Format = "format", ColorAdjustValuesEventArgs = thumbnail.AdjustValues};
                files.Add(popupFile);
                index++;
            }

            // The sender is expected to be a UserControlThumbnail, because its AdjustValues are
            // read without a null check.
            var control = sender as UserControlThumbnail;

            // A new popup is created on every click and kept in a field so that nextClicked can
            // load images into it. ShowDialog blocks until the popup closes.
            _adjustPopUp = new AdjustPopUp(files);
            _adjustPopUp.adjustColor += AdjustPopUp_adjustColor;
            _adjustPopUp.nextClicked += AdjustPopUp_nextClicked;
            _adjustPopUp.adjustClosed += AdjustPopUp_adjustClosed;

            _adjustPopUp.LoadImage(eventArgs.Filename, control.AdjustValues, "");
            _adjustPopUp.ShowDialog();
        }

        private void AdjustPopUp_adjustColor(object sender, AdjustPopUp.AdjustPopupEventArgs eventArgs)
        {
            var adjustValues = eventArgs.AdjustArgs;

            // Only the file name part is compared, so a thumbnail matches whatever folder it sits
            // in.
            var fileName = Path.GetFileName(eventArgs.Filename);

            AdjustThumbnails(fileName, adjustValues);
        }

        private void AdjustPopUp_nextClicked(object sender, AdjustPopUp.NextClickedEventArgs eventArgs)
        {
            LoadImage(eventArgs.PopupFile);
        }

        private void AdjustPopUp_adjustClosed(object sender)
        {
        }

        private void AdjustThumbnails(string filename, AdjustValuesEventArgs adjustValuesEventArgs)
        {
            // Held values apply to every thumbnail whatever the file name. Otherwise every
            // thumbnail whose file name matches is adjusted, including duplicates.
            if (adjustValuesEventArgs.Hold)
            {
                foreach (var thumbnail in thumbnailViewData.PrintThumbnails)
                {
                    thumbnail.AdjustColor(adjustValuesEventArgs);
                }

                return;
            }

            var thumbnails = thumbnailViewData.PrintThumbnails.Where(p => Path.GetFileName(p.Filename) == filename);

            foreach (var thumbnail in thumbnails)
            {
                thumbnail.AdjustColor(adjustValuesEventArgs);
            }
        }

        private void LoadImage(string fileName)
        {
            // Takes the first match by file name. When nothing matches, the result is null and the
            // overload below does nothing.
            var thumbnail =
                thumbnailViewData.PrintThumbnails.Where(p => Path.GetFileName(p.Filename) == Path.GetFileName(fileName))
                    .FirstOrDefault();

            LoadImage(thumbnail);
        }

        private void LoadImage(UserControlThumbnail thumbnail)
        {
            if (thumbnail != null)
            {
                _adjustPopUp.LoadImage(thumbnail.Filename, thumbnail.AdjustValues, "");
            }
        }

        /// <summary>
        /// Defaults to false. It stays false unless ButtonCloseRelease_OnClick sets it, and that
        /// value is what OnClose reports.
        /// </summary>
        private bool Release { get; set; }

        /// <summary>
        /// Checked thumbnails copy their quantity into the job and unchecked ones set it to 0. The
        /// method returns true only if a checked job ends with a quantity above 0. For example,
        /// checked quantities 0 and 2 with an unchecked 5 give 0, 2, 0 and return true.
        /// </summary>
        private bool AssignPrintJobs()
        {
            var anyPrints = false;

            foreach (var image in thumbnailViewData.PrintThumbnails)
            {
                if (!(image.PrintJob is PrintJob printJob)) continue;
                if (image.IsChecked)
                {
                    printJob.Quantity = image.Quantity;
                    anyPrints |= printJob.Quantity > 0;
                }
                else
                {
                    printJob.Quantity = 0;
                }
            }

            return anyPrints;
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            Release = false;

            // Saving and assigning happen before Close because Close raises Closed, which hands
            // the results to the listener.
            thumbnailViewData.SaveAdjusts();
            AssignPrintJobs();

            try
            {
                var placement = WindowPlacement.GetPlacement(this);

                ImageAdjust.Properties.Settings.Default.WindowPlacement = placement;
            }

            catch
            {
                // ignored
            }

            Close();
        }

        private void ButtonCloseRelease_OnClick(object sender, RoutedEventArgs e)
        {
            thumbnailViewData.SaveAdjusts();

            // Release is true only if at least one print remains after assignment.
            Release = AssignPrintJobs();

            try
            {
                var placement = WindowPlacement.GetPlacement(this);

                ImageAdjust.Properties.Settings.Default.WindowPlacement = placement;
            }

            catch
            {
                // ignored
            }

            Close();
        }

        private void OnOnClose(Guid id, bool release)
        {
            OnClose?.Invoke(this,
                new CloseEventArgs {OrderId = id, Release = release, AdjustValues = _adjustEventArgs});
        }

        /// <summary>
        /// This runs on every close path, title-bar close included, where Release keeps its earlier
        /// value.
        /// </summary>
        private void AdjustWindow_OnClosed(object sender, EventArgs e)
        {
            OnOnClose(OrderId, Release);
        }

        /// <summary>
        /// A panel adjustment goes to every thumbnail. Held values become the default reported on
        /// close; otherwise the default is reset.
        /// </summary>
        private void ucColorAdjust_adjust(object sender, AdjustValuesEventArgs eventArgs)
        {
            foreach (var thumbnail in thumbnailViewData.PrintThumbnails)
            {
                thumbnail.AdjustColor(eventArgs);
            }

            if (eventArgs.Hold)
            {
                _adjustEventArgs = eventArgs;
            }
            else
            {
                _adjustEventArgs = new AdjustValuesEventArgs(3);
            }
        }

        /// <summary>
        /// This overload applies the values to all thumbnails but leaves the default adjust values
        /// unchanged.
        /// </summary>
        private void ucColorAdjust_adjust(AdjustValuesEventArgs eventArgs)
        {
            foreach (var thumbnail in thumbnailViewData.PrintThumbnails)
            {
                thumbnail.AdjustColor(eventArgs);
            }
        }
    }
}
