/*
 * Shows one image from a list of files in a window where colour adjustments and quarter-turn
 * rotations can be tried on it. LoadImage reads the file, restores its saved values into the
 * UcColorAdjust control and builds two bitmaps: originalImage, which is kept as read, and
 * workingImage, which is redrawn from it on each adjustment. Adjustments, Back/Next moves and
 * closing are passed to the owner through the adjustColor, nextClicked and adjustClosed events.
 * Moving to another file only raises nextClicked and disables the window, and the next LoadImage
 * call turns it back on. Copied values sit in a static field, so they can be pasted in any popup
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using ImageInterfaces;
using System.IO;
using System.Windows.Media;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using ColorAdjustment;

namespace ImageAdjust
{
    public partial class AdjustPopUp : Window
    {
        public delegate void AdjustClosed(object sender);

        public event AdjustClosed adjustClosed;

        /// <summary>
        /// The view model that the XAML binds to for the image, the message, the paste indicator
        /// and the navigation buttons, taken from the window's resources.
        /// </summary>
        private PopupViewData _popupViewData;

        /// <summary>
        /// The bitmap as read from disk, kept in the same orientation as the working bitmap so that
        /// each colour adjustment starts again from clean pixels.
        /// </summary>
        private BitmapSource? originalImage = null;

        /// <summary>
        /// The bitmap on screen, which ColorAdjust.Adjust redraws from originalImage on each
        /// change.
        /// </summary>
        private WriteableBitmap? workingImage = null;

        private string? _fileNameFull = null;

        /// <summary>
        /// The position of the shown file in PopupFiles, which Back, Next and SetNavigate move and
        /// test against the list bounds.
        /// </summary>
        private int _currentIndex;

        private List<PopupFile> PopupFiles;

        public class PopupFile
        {
           public int Index;

           public string? Filename;

           public string Format;

           public AdjustValuesEventArgs? ColorAdjustValuesEventArgs;

        }

        public delegate void AdjustColor(object sender, AdjustPopupEventArgs eventArgs);

        public class AdjustPopupEventArgs
        {
            public string? Filename;

            public AdjustValuesEventArgs? AdjustArgs;

            public bool IsOriginal;

            public string? Message;
        }

        public event AdjustColor adjustColor;

        public class NextClickedEventArgs : EventArgs
        {
            public string PopupFile;
        }

        public delegate void NextClicked(object sender, NextClickedEventArgs eventArgs);

        public event NextClicked nextClicked;

        /// <summary>
        /// This field is static, so values copied with Ctrl+C in one popup can be pasted in any
        /// other popup until the program ends.
        /// </summary>
        private static AdjustValuesEventArgs? _copiedEventArgs = null;

        /// <summary>
        /// The orientation the current bitmaps are in. It goes 0, 90, 180, 270 and back to 0 as the
        /// image is clicked, and it is written into the control's values so the rotation goes out
        /// with them.
        /// </summary>
        private Rotation _rotation = 0;

        private static AdjustValuesEventArgs? CopiedEventArgs
        {
            get { return _copiedEventArgs; }
            set { _copiedEventArgs = value; }
        }

        public AdjustPopUp(List<PopupFile> popupFiles)
        {
            InitializeComponent();
            PopupFiles = popupFiles;

            // The as cast gives null if the resource is missing or of another type, and every
            // later use of the view data needs it to be set.
            _popupViewData = this.Resources["ViewData"] as PopupViewData;

        }

        /// <summary>
        /// By the time SourceInitialized runs, the window has a native handle but has not been
        /// shown yet, so a saved placement can be applied without a visible jump. A bad or
        /// unreadable setting is ignored and the default placement stays.
        /// </summary>
        protected override void  OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            try
            {
                string placement = Properties.Settings.Default.WindowPlacement;
                if (!string.IsNullOrEmpty(placement))
                {
                    WindowPlacement.SetPlacement(this, placement);
                }
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Loads an image file for the popup
        /// </summary>
        /// <param name="fileName"></param>
        public void LoadImage(string fileName, AdjustValuesEventArgs? adjustEventArgs, string? message)
        {
            _fileNameFull = fileName;

            // FirstOrDefault gives 0 when no entry matches, so an unknown name is treated as the
            // first file. The title and navigation then index PopupFiles with this value, so each
            // file's Index has to equal its position in the list.
            _currentIndex = PopupFiles.Where(p => p.Filename == fileName).Select(p => p.Index).FirstOrDefault();

            SetNavigate();

            // A missing file sets originalImage to null in GetImage, so an image from an earlier
            // file is not shown by mistake.
            if (!string.IsNullOrEmpty(fileName))
            {
                GetImage(fileName);
            }

            if (!string.IsNullOrEmpty(message))
            {
                _popupViewData.Message = "Edited by customer: " + Environment.NewLine + message;
            }
            else
            {
                _popupViewData.Message = null;
            }

            if (adjustEventArgs != null)
            {
                // Saved values are restored as given, rotation included. Files without saved
                // values get a fresh set built by the constructor.
                UcColorAdjust.AdjustValues = adjustEventArgs;
            }
            else
            {
                UcColorAdjust.AdjustValues = new AdjustValuesEventArgs(0x03);
            }

            // Gives a title such as "photo.jpg (JPEG)": the file name without its folder, followed
            // by the file's Format in brackets.
            this.Title = Path.GetFileName(_fileNameFull) + " (" + PopupFiles[_currentIndex].Format + ")";

            if (!string.IsNullOrEmpty(fileName) && originalImage != null)
            {
                if (UcColorAdjust.AdjustValues != null)
                {
                    SetupImages(UcColorAdjust.AdjustValues);
                }
                else
                {
                    SetupImages();
                }
                    
            }
            else { 

               // An empty file name, or a file that is gone or unreadable, leaves no image and shows
               // "Invalid image" in place of any customer message. With no working bitmap an
               // adjustment has nothing to redraw.
               workingImage = null;
               _popupViewData.Image = null;
               _popupViewData.Message = "Invalid image";
           }

           // Back and Next disable the window before raising nextClicked. This is where it is
           // enabled again once the next file is loaded.
           IsEnabled = true;
        }

        /// <summary>
        /// Shows an image in the popup
        /// </summary>
        /// <param name="adjustValues"></param>
        private void SetupImages(AdjustValuesEventArgs adjustValues)
        {
            // Both bitmaps are turned to the saved orientation before the colours are applied.
            // originalImage is rotated as well, so that Adjust reads pixels that have the same
            // shape as the working bitmap.
            _rotation = adjustValues.Rotation;
            workingImage = new WriteableBitmap(originalImage);

            if (adjustValues.Rotation != Rotation.Rotate0)
            {
                originalImage = RotateBitmap(originalImage, adjustValues.Rotation);
                // workingImage is copied from the unrotated original first and then rotated. For
                // Rotate270 both bitmaps go through RotateBitmap(source, 270).
                workingImage = new WriteableBitmap(RotateBitmap(workingImage, adjustValues.Rotation));
            }

            _popupViewData.Image = workingImage;

            AdjustTheColor(adjustValues);

        }

        /// <summary>
        /// Shows an unadjusted copy of the original.
        /// </summary>
        private void SetupImages()
        {
            workingImage = new WriteableBitmap(originalImage);
            _popupViewData.Image = workingImage;

        }

        public AdjustValuesEventArgs PasteValues { get; set; }

        private void RotateImage()
        {

            // The int 90 converts implicitly to double but not to Rotation, so this calls the
            // RotateTransform overload directly. Both bitmaps turn together to keep their pixel
            // sizes the same.
            originalImage = RotateBitmap(originalImage, 90);

            workingImage = new WriteableBitmap(RotateBitmap(workingImage, 90));
            _popupViewData.Image = workingImage;

            switch (_rotation)
            {
                case Rotation.Rotate0:
                    _rotation = Rotation.Rotate90;
                    break;
                case Rotation.Rotate90:
                    _rotation = Rotation.Rotate180;
                    break;
                case Rotation.Rotate180:
                    _rotation = Rotation.Rotate270;
                    break;
                case Rotation.Rotate270:
                    _rotation = Rotation.Rotate0;
                    break;

            }

            // The new rotation is only stored in the control's values. No adjustColor event is
            // raised here, so listeners see it with the next adjustment.
            UcColorAdjust.AdjustValues.Rotation = _rotation;

        }

        /// <summary>
        /// Maps a quarter-turn value onto degrees for the transform overload. Rotate0, and any
        /// other value, returns the source unchanged.
        /// </summary>
        public static BitmapSource? RotateBitmap(BitmapSource source, Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate90:
                    return RotateBitmap(source, 90);
                case Rotation.Rotate180:
                    return RotateBitmap(source, 180);
                case Rotation.Rotate270:
                    return RotateBitmap(source, 270);
                default:
                    return source;
            }
        }

        /// <summary>
        /// Checks to see if the bitmap is RGB
        /// </summary>
        /// <param name="myBitmapFrame"></param>
        /// <returns></returns>
        private static bool IsRGB(BitmapSource myBitmapFrame)
        {
            // Only these three BGR layouts are passed straight to the transform. Any other format,
            // for example Gray8 or Cmyk32, is first converted to Bgr24 by the caller.
            if (myBitmapFrame.Format == PixelFormats.Bgr24 ||
                myBitmapFrame.Format == PixelFormats.Bgr32 ||
                myBitmapFrame.Format == PixelFormats.Bgra32)
                return true;

            return false;
        }

        /// <summary>
        /// Rotates the bitmap
        /// </summary>
        /// <param name="source"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private static BitmapSource? RotateBitmap(BitmapSource source, double rotation)
        {
            if (source == null)
                throw new ArgumentException("source");

            if (!IsRGB(source))
                source = ConvertBitmapBgr24(source);

            // Rotation is done lazily by a TransformedBitmap, which wraps the source instead of
            // writing new pixels. WriteableBitmap copies are made from it by the callers.
            Transform rotate = new RotateTransform(rotation);

            var bitmap = new TransformedBitmap();

            try
            {
                bitmap.BeginInit();
                bitmap.Source = source;
                bitmap.Transform = rotate;
                bitmap.EndInit();

                return bitmap;
            }
            catch (Exception)
            {

                // Any failure while the transformed bitmap is being set up is turned into a null
                // result for the caller.
                return null;
            }

        }

        /// <summary>
        /// Loads a converted bitmap
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static BitmapFrame ConvertBitmapBgr24(BitmapSource source)
        {

            // Converts to Bgr24 and wraps the result in a BitmapFrame that carries a Bgr24 colour
            // context. On any exception the method returns null instead.
            FormatConvertedBitmap newBitmapToFormat = new FormatConvertedBitmap();

            try
            {
                newBitmapToFormat.BeginInit();

                newBitmapToFormat.Source = source;

                newBitmapToFormat.DestinationFormat = PixelFormats.Bgr24;

                newBitmapToFormat.EndInit();

                var colorContexts = new ReadOnlyCollection<ColorContext>(
                       new List<ColorContext> { new ColorContext(PixelFormats.Bgr24) });

                return BitmapFrame.Create(
                  newBitmapToFormat,
                  null,
                  null,
                  colorContexts);
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Gets the original image
        /// </summary>
        /// <param name="fileName"></param>
        private void GetImage(string fileName)
        {
            // ViewImage.GetViewImage does the loading. Its out value is thrown away, and only the
            // bitmap it returns is kept.
            if (File.Exists(fileName))
            {
                originalImage = ViewImage.GetViewImage(fileName, 1200, out _);
            }
            else
            {
                originalImage = null;
            }
        }

        /// <summary>
        /// Handles the adjust slider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void ucColorAdjust_adjust(object sender, AdjustValuesEventArgs eventArgs)
        {
            // Redraws the preview first and then tells the owner. The event carries the values and
            // the full file name, so the owner can store them against that file.
            _adjustEventArgs = eventArgs;

            AdjustTheColor(_adjustEventArgs);

            AdjustPopupEventArgs adjustPopupEventArgs = new AdjustPopupEventArgs()
            {
                AdjustArgs = eventArgs,
                Filename = _fileNameFull,

            };

            if (adjustColor != null)
            {
                adjustColor(this, adjustPopupEventArgs);
            }
        }

        private AdjustValuesEventArgs? _adjustEventArgs { get; set; }

        /// <summary>
        /// The argument only decides whether anything happens. The adjustment itself reads the
        /// control's current AdjustValues and writes the result into workingImage from
        /// originalImage.
        /// </summary>
        private void AdjustTheColor(AdjustValuesEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }

            ColorAdjustment.ColorAdjust.Adjust(ref workingImage, originalImage, UcColorAdjust.AdjustValues);

        }

        /// <summary>
        /// Handles the cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The placement is only taken here, from the Cancel button. Window_Closing then
                // saves whatever is in the settings, so other ways of closing keep the placement
                // stored earlier.
                string placement = WindowPlacement.GetPlacement(this);
                Properties.Settings.Default.WindowPlacement = placement;
            }
            catch
            {

            }

            Close();
        }

        /// <summary>
        /// Handles the loading of the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With a single file there is nowhere to move, so both navigation buttons are turned
            // off.
            if (PopupFiles.Count == 1)
            {
                _popupViewData.ForwardEnabled = false;
                _popupViewData.BackEnabled = false;
            }

            Activate();
            Focus();

        }

        /// <summary>
        /// Handles the closing of the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Saving happens on every close, so a placement stored by the Cancel button is written
            // to disk here.
            Properties.Settings.Default.Save();

            if (adjustClosed != null)
            {
                adjustClosed(this);
            }

        }

        /// <summary>
        /// Handles key presses
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Modifiers has to equal Control exactly, so Ctrl+Shift+C is not treated as a copy.
            // After a copy the paste indicator becomes visible.
            if (e.Key == Key.C && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                CopiedEventArgs = UcColorAdjust.AdjustValues;
                _popupViewData.IsPasteData = Visibility.Visible;
                return;
            }

            if (e.Key == Key.V && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                if (CopiedEventArgs == null)
                {
                    return;
                }

                // The pasted values are a copy that keeps this image's rotation, the one its
                // bitmaps show.
                UcColorAdjust.AdjustValues = CopiedEventArgs.Copy();
                UcColorAdjust.AdjustValues.Rotation = _rotation;
                ucColorAdjust_adjust(this, UcColorAdjust.AdjustValues);
                return;
            }

            // Q, PageDown and Left all go to the previous file, and W, PageUp and Right to the
            // next one. Back and Next do nothing at either end of the list.
            if (e.Key == Key.Q || e.Key == Key.PageDown || e.Key == Key.Left)
            {
                Back();
                return;
            }

            if (e.Key == Key.W || e.Key == Key.PageUp || e.Key == Key.Right)
            {
                Next();
                return;

            }

            // The number pad picks which setting the control works on. NumPad2 has no case and
            // does nothing.
            switch (e.Key)
            {
                case Key.NumPad7:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Contrast);
                    break;
                case Key.NumPad8:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Brightness);
                    break;
                case Key.NumPad9:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.All);
                    break;
                case Key.NumPad4:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Blue);
                    break;
                case Key.NumPad5:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Green);
                    break;
                case Key.NumPad6:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Red);
                    break;
                case Key.NumPad1:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Saturation);
                    break;
                case Key.NumPad3:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Grey);
                    break;
                case Key.NumPad0:
                    UcColorAdjust.SetColor(ucColorAdjust.ColorPress.Sharpen);
                    break;
            }

        }

        /// <summary>
        /// Handles the Next/Previous buttons
        /// </summary>
        private void SetNavigate()
        {
            // For example, with five files index 0 turns Back off, index 4 is greater than 3 and
            // turns Forward off, and index 2 turns both on.
            if (PopupFiles.Count == 1)
            {
                _popupViewData.ForwardEnabled = false;
                _popupViewData.BackEnabled = false;
            }
            else if (_currentIndex < 1)
            {
                _popupViewData.BackEnabled = false;
                _popupViewData.ForwardEnabled = true;
            }
            else if (_currentIndex > PopupFiles.Count - 2)
            {
                _popupViewData.ForwardEnabled = false;
                _popupViewData.BackEnabled = true;
            }
            else
            {
                _popupViewData.ForwardEnabled = true;
                _popupViewData.BackEnabled = true;
            }

        }
        /// <summary>
        /// Handles the button click for the Back button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            Back();
        }
        /// <summary>
        /// Handles the Forward button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonForward_Click(object sender, RoutedEventArgs e)
        {
            Next();
        }

        private void Back()
        {
            // At the first file nothing changes and the window stays enabled.
            if (_currentIndex < 1)
            {
                return;
            }

            // The window is disabled and the index is moved before the event is raised, so the
            // file named in the event is the one that should be loaded next.
            IsEnabled = false;
            _currentIndex--;
            NextClickedEventArgs eventArgs = new NextClickedEventArgs()
            {
                PopupFile = PopupFiles[_currentIndex].Filename,
            };

            if (nextClicked != null)
            {
                nextClicked(this, eventArgs);
            }
        }

        private void Next()
        {
            // The last valid index is Count - 1, so at the end of the list the call returns
            // without disabling the window.
            if (_currentIndex >= PopupFiles.Count - 1)
            {
                return;
            }

            IsEnabled = false;
            _currentIndex++;

            NextClickedEventArgs eventArgs = new NextClickedEventArgs()
            {
                PopupFile = PopupFiles[_currentIndex].Filename,
            };

            if (nextClicked != null)
            {
                nextClicked(this, eventArgs);
            }

        }
        /// <summary>
        /// Handles the mouse down event for the image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each click on the image turns it a further quarter turn clockwise.
            RotateImage();
        }

        /// <summary>
        /// Handles the paste button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPaste_Click(object sender, RoutedEventArgs e)
        {
            // This does the same as Ctrl+V: a copy of the stored values, given this image's
            // current rotation, is applied and reported.
            if (CopiedEventArgs == null)
            {
                return;
            }

            UcColorAdjust.AdjustValues = CopiedEventArgs.Copy();
            UcColorAdjust.AdjustValues.Rotation = _rotation;
            ucColorAdjust_adjust(this, UcColorAdjust.AdjustValues);
        }

        /// <summary>
        /// Handles the mouse down event for the message box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the full text of the message, either the customer note or "Invalid image".
            System.Windows.MessageBox.Show(_popupViewData.Message, "Image settings", MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// Handles the Next event
        /// </summary>
        /// <param name="eventargs"></param>
        protected virtual void OnNextClicked(NextClickedEventArgs eventargs)
        {
            // The delegate is read into a local once, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            NextClicked? handler = nextClicked;
            if (handler != null)
            {
                handler(this, eventargs);
            }
        }
    }
}
