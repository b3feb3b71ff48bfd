/*
 * Shows a Silverlight image viewer that loads JPEG, PNG, BMP, GIF or multi-page TIFF files into a
 * list of pages, displays the selected page in a scroll viewer beside a thumbnail list, and lets
 * callers rotate, zoom, apply pixel effects, crop and read barcodes. Pages live as
 * WriteableBitmaps in _images, with a parallel wbOriginalBitmapList that rotation restarts from,
 * and a capped undo list that effects, loads and turns push onto. A mouse drag sizes rectSelection
 * in layout coordinates. On release the rectangle is scaled by pixel size over shown size into
 * wbSelectBitmap, which the crop, zone barcode and crop-to-file methods read. BMP, JPEG and PNG
 * are written to a caller's stream; TIFF goes through a save dialog with none, LZW, JPEG or CCITT
 * fax compression; PDF pages are JPEG-encoded onto a shared PdfSource that each save writes,
 * closes and replaces. A DispatcherTimer paced by LicenseKey shows a message box after a load, and
 * two entry points stop once today's date passes a fixed cutoff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using Alleza.TIFFLib.Sliverlight;
using AllezaImageExt;
using AllezaImageExt.IO.Bmp;
using AllezaImageExt.IO.Jpeg;
using AllezaImageExt.IO.Gif;
using AllezaImageExt.IO.Png;
using AllezaImageExt.Utils;
using Alleza.Silverlight.ImageEffect;
using System.Windows.Threading;
using Alleza.Silverlight.Helpers;
using Alleza.Silverlight.BarcodeReader;
using Alleza.Pdf;
using Alleza.Drawing;

namespace Alleza.Silverlight
{
    public partial class ImageViewerControl : UserControl
    {
        /// <summary>
        /// Chooses how the TIFF save methods compress. None, LZW and JPEG write four 8-bit samples
        /// per pixel in RGB. CCITTFAX3 goes to separate writers that first threshold every pixel to
        /// one bit.
        /// </summary>
        public enum ImageCompression
        {
            None = 0,
            CCITTFAX3 = 1,
            LZW = 2,
            JPEG = 3,
        }

        /// <summary>
        /// Places the thumbnail list. None hides it, Left puts it in grid column 0 and Right in
        /// column 4. The choice also sets ListBoxWidth, the horizontal shift CaptureSelectRect
        /// subtracts when placing the selection rectangle.
        /// </summary>
        public enum ThumbnailListAlignment
        {
            None = 0,
            Left = 1,
            Right = 2,
        }

        /// <summary>
        /// Effects engine for the shown page. It is rebuilt from _currentImage after a load, a page
        /// pick, a layout size change and an undo, and each rebuild also drops any chosen region.
        /// </summary>
        private ImageEffects imageEffects;
        /// <summary>
        /// Gate checked first by each effect method. It stays false until an effects object has
        /// been built by a load, a page pick or a size change, and nothing here sets it false
        /// again.
        /// </summary>
        private bool isShow;
        /// <summary>
        /// Set by buttonDown on a press and cleared by buttonUp, so a release with no matching
        /// press on the image does nothing in buttonUp.
        /// </summary>
        private bool isdown;
        /// <summary>
        /// True when effects work on a chosen region (X1, Y1, nwidth, nheight) instead of the whole
        /// page. While it holds, each effect method calls ChooseRegion first to hand that region to
        /// the effects object again.
        /// </summary>
        private bool isChoose;
        private double Xdown;
        private double Ydown;
        /// <summary>
        /// Shown size of the image element from its SizeChanged. buttonUp divides the page's pixel
        /// size by it to turn rectangle units into pixels.
        /// </summary>
        private double imgNewWidth;
        private double imgNewHeight;
        /// <summary>
        /// Pixel size of the page the effects object was last built from, the numerator of
        /// buttonUp's scale.
        /// </summary>
        private double imgSourceWidth;
        private double imgSourceHeight;
        /// <summary>
        /// Chosen region in pixels: size here and top-left corner in Y1 and X1. buttonUp computes
        /// them and ChooseRegion reads them.
        /// </summary>
        private int nwidth;
        private int nheight;
        private int Y1;
        private int X1;

        /// <summary>
        /// Mode flags read by every multi-page helper writer. When m_bSaveMultiPageTiffBySize is
        /// set, each page is resized to the stored width and height. When m_bCropToMultiPageTiff is
        /// set, each page is cut to the selection. Resizing wins when both are set. The callers set
        /// them around the write, and the helpers clear them after a full run.
        /// </summary>
        private bool m_bSaveMultiPageTiffBySize;
        /// <summary>
        /// Mirrors whether rectSelection has a positive laid-out size. rectSelection_SizeChanged
        /// keeps it up to date, and turns, fits and zooms force it false. The crop and zone barcode
        /// methods return early while it is false.
        /// </summary>
        private bool m_IsDrawSelectionRect;
        private bool m_bCropToMultiPageTiff;
        /// <summary>
        /// Target page size used only while m_bSaveMultiPageTiffBySize is set.
        /// </summary>
        private int m_iSaveMultiPageBySizeWidth;
        private int m_iSaveMultiPageBySizeHeight;
        /// <summary>
        /// Press point in image-element coordinates. CaptureSelectRect compares the pointer with it
        /// to find the rectangle's top-left corner in the same frame.
        /// </summary>
        private double m_dOriginalBLeftDownPointX;
        private double m_dOriginalBLeftDownPointY;
        /// <summary>
        /// Allows the demo message to show. timer_Tick clears it when the message appears, and
        /// timer2 sets it again five seconds later.
        /// </summary>
        private bool m_bPopupMsgBox = true;

        /// <summary>
        /// Goes false when the pointer leaves the image during a drag. While it is false, a press
        /// on the image starts no new rectangle. The next release on the image or on the rectangle
        /// sets it back.
        /// </summary>
        private bool m_bEnterImageRect = true;

        /// <summary>
        /// Returns the field m_IsDrawSelectionRect, which the crop methods check before using
        /// wbSelectBitmap.
        /// </summary>
        public bool IsDrawSelectionRect
        {
            get
            {
                return m_IsDrawSelectionRect;
            }
        }
        public static readonly DependencyProperty IsDrawSelectionRectProperty =
    DependencyProperty.Register(
        "IsDrawSelectionRect", // Name of the property in XAML
        typeof(bool),            // Type of the property
        typeof(ImageViewerControl),  // Type of the owning class
        null);
        /// <summary>
        /// Turns mouse selection on or off. The press, move and release handlers check it, and its
        /// change callback shows or hides rectSelection.
        /// </summary>
        public bool UseSelRectangle
        {
            get { return (bool)GetValue(UseSelRectangleProperty); }
            set { SetValue(UseSelRectangleProperty, value); }
        }
        public static readonly DependencyProperty UseSelRectangleProperty =
  DependencyProperty.Register(
      "UseSelRectangle", // Name of the property in XAML
      typeof(bool),            // Type of the property
      typeof(ImageViewerControl),  // Type of the owning class
      new PropertyMetadata(UseSelRectanglePropertyChanged));
        /// <summary>
        /// Turning selection on shows the rectangle at its last size. Turning it off also zeroes
        /// the size, which through rectSelection_SizeChanged drops IsDrawSelectionRect.
        /// </summary>
        private static void UseSelRectanglePropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The cast is unchecked because the property is registered with ImageViewerControl as
            // owner, so the callback only runs for instances of this control.
            ImageViewerControl control = sender as ImageViewerControl;
            if (control.UseSelRectangle)
            {
                control.rectSelection.Visibility = Visibility.Visible;
            }
            else
            {
                control.rectSelection.Width = 0;
                control.rectSelection.Height = 0;
                control.rectSelection.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// A whole number of minutes held as text, used as the interval of the timer whose ticks
        /// may show the demo message. The constructor sets "5".
        /// </summary>
        public string LicenseKey
        {
            get { return (string)GetValue(LicenseKeyProperty); }
            set { SetValue(LicenseKeyProperty, value); }
        }
        public static readonly DependencyProperty LicenseKeyProperty =
    DependencyProperty.Register(
        "LicenseKey", // Name of the property in XAML
        typeof(string),            // Type of the property
        typeof(ImageViewerControl),  // Type of the owning class
        new PropertyMetadata(LicenseKeyPropertyChanged));
        /// <summary>
        /// Convert.ToInt32 throws FormatException for non-numeric text. The four-argument TimeSpan
        /// is days, hours, minutes, seconds, so "5" gives a tick every five minutes.
        /// </summary>
        private static void LicenseKeyPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            ImageViewerControl control = sender as ImageViewerControl;
            control.timer.Interval = new TimeSpan(0, 0, Convert.ToInt32(control.LicenseKey), 0);
            control.timer.Tick += new EventHandler(control.timer_Tick);
            control.timer.Start();
        }



        /// <summary>
        /// When false, SavePng, SaveBySizePng and CropToPng set the encoder to write uncompressed
        /// data. The constructor defaults it to true.
        /// </summary>
        public bool UsePNGCompression
        {
            get { return (bool)GetValue(UsePNGCompressionProperty); }
            set { SetValue(UsePNGCompressionProperty, value); }
        }
        public static readonly DependencyProperty UsePNGCompressionProperty =
    DependencyProperty.Register(
        "UsePNGCompression", // Name of the property in XAML
        typeof(bool),            // Type of the property
        typeof(ImageViewerControl),  // Type of the owning class
        null);

        /// <summary>
        /// Quality passed to the JPEG encoder by SaveJpeg, SaveBySizeJpeg and CropToJpeg. The
        /// constructor sets 90. The PDF methods build their own JPEG encoders and never read it,
        /// and TIFF JPEG compression does not read it either.
        /// </summary>
        public int JPEGQuality
        {
            get { return (int)GetValue(JPEGQualityProperty); }
            set { SetValue(JPEGQualityProperty, value); }
        }
        public static readonly DependencyProperty JPEGQualityProperty =
    DependencyProperty.Register(
        "JPEGQuality", // Name of the property in XAML
        typeof(int),            // Type of the property
        typeof(ImageViewerControl),  // Type of the owning class
        null);






        /// <summary>
        /// Public switch for where the thumbnail list goes. Its change callback moves the list and
        /// resets the selection offset.
        /// </summary>
        public ThumbnailListAlignment ThumbnailAlignment
        {
            get { return (ThumbnailListAlignment)GetValue(ThumbnailAlignmentProperty); }
            set { SetValue(ThumbnailAlignmentProperty, value); }
        }
        public static readonly DependencyProperty ThumbnailAlignmentProperty =
    DependencyProperty.Register(
        "ThumbnailAlignment", // Name of the property in XAML
        typeof(ThumbnailListAlignment),            // Type of the property
        typeof(ImageViewerControl),  // Type of the owning class
        new PropertyMetadata(ThumbnailAlignmentPropertyChanged));
        /// <summary>
        /// ListBoxWidth is the amount CaptureSelectRect subtracts from layout X to place the
        /// rectangle. It is the remembered list width only for Left, and 0 for None and Right.
        /// m_bIsListSelRight stops lstBoxImages_SizeChanged from overwriting the widths while the
        /// list is on the right.
        /// </summary>
        private static void ThumbnailAlignmentPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null)
            {
                ImageViewerControl control = sender as ImageViewerControl;
                ThumbnailListAlignment alignment = (ThumbnailListAlignment)args.NewValue;
                if (alignment == ThumbnailListAlignment.None)
                {
                    control.ThumbnailRegion.Visibility = Visibility.Collapsed;
                    control.ListBoxWidth = 0;
                    control.m_bIsListSelRight = false;
                }
                else if (alignment == ThumbnailListAlignment.Left)
                {
                    control.ThumbnailRegion.Visibility = Visibility.Visible;
                    Grid.SetColumn(control.ThumbnailRegion, 0);
                    // ListBoxOriWidth holds the last width recorded while the list was not on the
                    // right, so switching back to Left restores the same offset.
                    control.ListBoxWidth = control.ListBoxOriWidth;
                    control.m_bIsListSelRight = false;
                }
                else if (alignment == ThumbnailListAlignment.Right)
                {
                    control.ThumbnailRegion.Visibility = Visibility.Visible;
                    Grid.SetColumn(control.ThumbnailRegion, 4);
                    control.ListBoxWidth = 0;
                    control.m_bIsListSelRight = true;
                }
            }
        }

        /// <summary>
        /// Raised by SetSlider with the shown width as a percentage of the page's pixel width, for
        /// a zoom slider to follow.
        /// </summary>
        public event EventHandler<CustomEventArgs<double>> ImageScrollChanged;


        /// <summary>
        /// Main timer paced by LicenseKey. After a load, its ticks show the demo message at most
        /// once per five-second window.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        public ImageViewerControl()
        {
            // Must run before the assignments below, because the UseSelRectangle callback they
            // trigger touches rectSelection, a named element from the markup.
            InitializeComponent();


            _currentRotationAngle = 0;
            _images = new List<ImageBO>();
            // Setting this runs LicenseKeyPropertyChanged, which sets the interval, adds
            // timer_Tick and starts the timer.
            LicenseKey = "5";
            JPEGQuality = 90;
            m_IsDrawSelectionRect = false;
            ImageLeftDownY = 0;
            ImageLeftDownX = 0;
            RectWidth = 0;
            RectHeight = 0;
            ImageWidth = 0;
            ImageHeight = 0;
            bImageLeftDown = false;
            bLeftup = false;
            // The change callback makes rectSelection visible, so the next line collapses it
            // again. It shows only once a press on the image starts a drag.
            UseSelRectangle = true;
            rectSelection.Visibility = Visibility.Collapsed;
            UsePNGCompression = true;

            // The PDF creation date defaults to the moment the control is built, not the moment a
            // PDF is saved, unless a caller sets it.
            PdfCreationDate = DateTime.Now.ToLocalTime();
            timer.Interval = new TimeSpan(0, 0, Convert.ToInt32(LicenseKey), 0);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
            // Five arguments are days, hours, minutes, seconds and milliseconds, so this is five
            // seconds. timer2 is started only from timer_Tick.
            timer2.Interval = new TimeSpan(0, 0, 0, 0, 5000);
            timer2.Tick += new EventHandler(timer2_Tick);
        }

        /// <summary>
        /// One-shot re-arm: it lets the next main tick show the message again and stops itself so
        /// it fires once per showing.
        /// </summary>
        void timer2_Tick(object sender, EventArgs e)
        {
            m_bPopupMsgBox = true;
            timer2.Stop();
        }

        /// <summary>
        /// Set by LoadImage and LoadStream. Before any load, timer ticks show nothing.
        /// </summary>
        private Boolean m_bIsLoadImage = false;
        void timer_Tick(object sender, EventArgs e)
        {
            // Both conditions must hold: an image has been loaded, and no message has shown within
            // the last five seconds. The flag is cleared before the box is shown and restored by
            // timer2.
            if (m_bIsLoadImage && m_bPopupMsgBox)
            {
                m_bPopupMsgBox = false;
                MessageBox.Show("This is demo version, please order Silverlight Image Viewer Control from http://www.imaging-vendor.example");
                timer2.Start();
            }
        }

        /// <summary>
        /// Disabling both bars makes the scroll viewer give the image only its viewport size, so
        /// Stretch.Uniform fits the whole page into view.
        /// </summary>
        private void ResetScrollViewer()
        {
            this.svrCurrentImage.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.svrCurrentImage.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// Rotate image 
        /// </summary>
        private WriteableBitmap Rotate(WriteableBitmap currentImage, int angle)
        {
            // Makes a quarter turn clockwise. The source is placed in a square Image of side
            // maxSide, turned 90 degrees about the square's centre, then shifted so the turned
            // picture starts at the origin of a surface whose width and height are swapped. A 400
            // x 300 source gives maxSide 400, a 300 x 400 surface, a turn about (200, 200) and a
            // shift of X -50, Y 0. A 300 x 400 source gives a 400 x 300 surface and a shift of X
            // 0, Y -50.
            int originalImageWidth = currentImage.PixelWidth;
            int originalImageHeight = currentImage.PixelHeight;

            int maxSide = Math.Max(originalImageWidth, originalImageHeight);

            Image image = new Image();

            image.Width = maxSide;
            image.Height = maxSide;
            image.Source = currentImage;

            WriteableBitmap rotatedSurface = new WriteableBitmap(originalImageHeight, originalImageWidth);

            TransformGroup myTransformGroup = new TransformGroup();

            RotateTransform myRotateTransform = new RotateTransform();
            myRotateTransform.Angle = 90.0;
            // maxSide / 2 is integer division, so an odd side such as 401 puts the centre at 200,
            // not 200.5.
            myRotateTransform.CenterX = maxSide / 2;
            myRotateTransform.CenterY = maxSide / 2;
            myTransformGroup.Children.Add(myRotateTransform);


            TranslateTransform myTranslateTransform = new TranslateTransform();
            // The negation happens before the division, which truncates toward zero, so a
            // difference of 101 gives -50, the same as 100.
            myTranslateTransform.X = -(maxSide - originalImageHeight) / 2;
            myTranslateTransform.Y = -(maxSide - originalImageWidth) / 2;
            myTransformGroup.Children.Add(myTranslateTransform);



            // Render draws the element through the transform group into the surface. Invalidate
            // then makes the rendered pixels current before the bitmap is shown or its Pixels are
            // read.
            rotatedSurface.Render(image, myTransformGroup);

            rotatedSurface.Invalidate();

            return rotatedSurface;
        }

        private TranslateTransform trans = new TranslateTransform();
        private SolidColorBrush brushCap = new SolidColorBrush(Colors.Red);
        private Rectangle rectCap = new Rectangle();
        /// <summary>
        /// One bitmap per page, parallel to _images. RotateImage restarts from it each time the
        /// turn count reaches 90. Effects, Crop and Undo overwrite the entry for the shown page, so
        /// a later turn cycle starts from the edited pixels.
        /// </summary>
        private List<WriteableBitmap> wbOriginalBitmapList = new List<WriteableBitmap>();
        /// <summary>
        /// Picking a thumbnail makes that page current and rebuilds the effects object for it,
        /// which drops any chosen region. Both indexes follow SelectedIndex, and RotateImage, Crop
        /// and Undo use them to write the edited bitmap back into the lists.
        /// </summary>
        private void lstBoxImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when a method resets ItemsSource to rebind the list. The shown
            // page is then left unchanged.
            if (this.lstBoxImages.SelectedItem != null)
            {
                iSelImageIndex = this.lstBoxImages.SelectedIndex;
                ImageBO currentImage = this.lstBoxImages.SelectedItem as ImageBO;
                this._currentImage = currentImage.ImageSource;
                wbOriginalBitmapListSel = this.lstBoxImages.SelectedIndex;
                this.imgCurrentImage.Source = this._currentImage;
                this.imgCurrentImage.Stretch = Stretch.Uniform;
                // Order matters: the bars are disabled and the explicit size cleared first, so the
                // deferred ActualWidth read in SetSlider sees the fitted size.
                this.ResetScrollViewer();
                this.ResetZoom();
                this.SetSlider();
                imageEffects = new ImageEffects(this._currentImage);
                imageEffects.SetKey(7755);
                imageEffects.SetChoose(_currentImage, 0, 0);
                imgSourceWidth = _currentImage.PixelWidth;
                imgSourceHeight = _currentImage.PixelHeight;

                isChoose = false;
                isShow = true;
            }
        }


        /// <summary>
        /// True once any page has been loaded. The TIFF save methods and the view commands do
        /// nothing before that.
        /// </summary>
        private bool CheckifImageSelected()
        {
            if (this._currentImage != null)
            {
                return true;
            }
            return false;
        }

        private void SetSlider()
        {
            // Runs later on the Dispatcher, so layout has applied the new source, size or stretch
            // before ActualWidth is read. For an 800-pixel-wide page shown 400 wide, handlers of
            // ImageScrollChanged, reached through IfNotNull, receive 50.
            Action dispatcherAction = () =>
            {
                var Zoomvalue = this.imgCurrentImage.ActualWidth / this._currentImage.PixelWidth;
                ImageScrollChanged
                .IfNotNull<EventHandler<CustomEventArgs<double>>>
                (e => e(this, new CustomEventArgs<double>(Zoomvalue * 100))
                );
            };

            this.Dispatcher.BeginInvoke(dispatcherAction);
        }

        private void ResetZoom()
        {
            // NaN is the automatic size in Silverlight layout, so the element sizes itself again
            // from its stretch and container instead of keeping a zoom width.
            this.imgCurrentImage.Height = double.NaN;
            this.imgCurrentImage.Width = double.NaN;
        }

        private void ConvertSamples(byte[] data, int width, int height)
        {
            // Swaps the first and third byte of each four-byte pixel in place. Bytes from
            // WriteableBitmapToByteArray come out B, G, R, A on a little-endian platform because
            // Pixels are ARGB ints, so after the swap each pixel reads R, G, B, A, as the RGB
            // four-sample TIFF tags declare. stride is the row length in bytes, width * 4 for a
            // whole bitmap, and only the first width * 4 bytes of each row are touched.
            int stride = data.Length / height;
            for (int y = 0; y < height; y++)
            {
                int i = stride * y;
                int end = i + width * 4;
                while (i < end)
                {
                    byte temp = data[i + 2];
                    data[i + 2] = data[i];
                    data[i] = temp;
                    i += 4;
                }
            }
        }

        private byte[] WriteableBitmapToByteArray(WriteableBitmap bmp)
        {
            // Init buffer
            int[] p = bmp.Pixels;
            // Copies the ARGB ints to bytes unchanged, four bytes per pixel in row-major order, so
            // a 10 x 2 bitmap gives 80 bytes.
            int len = p.Length * 4;
            byte[] result = new byte[len];

            Buffer.BlockCopy(p, 0, result, 0, len);
            return result;
        }
        private byte[] WriteableBitmapToByteArray1BPP(WriteableBitmap bmp)
        {
            // Thresholds each pixel to one bit and packs eight pixels per byte, most significant
            // bit first, with each row starting at a multiple of result_Width. A pixel sets its
            // bit when its first three bytes sum above 500, an average above about 166. The fax
            // writers tag this as MINISBLACK, where a set bit is white.
            byte[] Src = WriteableBitmapToByteArray(bmp);
            int SrcStride = Src.Length / bmp.PixelHeight;
            // Src.Length is width * height * 4, so this is width / 8 + 1 in integer maths. A
            // 100-pixel row gets 13 bytes for its 100 bits. A 96-pixel row also gets 13: its bits
            // fill 12 bytes and the last byte stays zero.
            int result_Width = Src.Length / (bmp.PixelHeight * 32) + 1;
            int result_len = result_Width * bmp.PixelHeight;
            byte[] Result = new byte[result_len];
            int addSrc = 0;
            int addResult = 0;
            int Sum = 0;
            byte PowSum = 0;
            int nPower = 128;
            int height = bmp.PixelHeight;
            int width = bmp.PixelWidth;
            int nThreshold = 500;
            for (int h = 0; h < height; h++)
            {
                addSrc = h * SrcStride;
                addResult = h * result_Width;
                PowSum = 0;
                nPower = 128;
                for (int w = 0; w < width; w++)
                {
                    // The fourth byte, alpha, is left out of the sum. For example 200 + 200 + 200
                    // = 600 sets the bit, while 150 + 150 + 150 = 450 leaves it clear.
                    Sum = Src[addSrc] + Src[addSrc + 1] + Src[addSrc + 2];
                    if (Sum > nThreshold)
                    {
                        PowSum += (byte)nPower;
                    }
                    // After the eighth pixel of a byte, when the mask has reached 1, the byte is
                    // stored and the mask restarts at 128 for the next eight pixels.
                    if (nPower == 1)
                    {
                        Result[addResult] = PowSum;
                        addResult++;
                        PowSum = 0;
                        nPower = 128;
                    }
                    else
                    {
                        nPower = nPower >> 1;
                    }
                    addSrc += 4;
                }


                // A row whose width is not a multiple of eight ends with a partly filled byte. It
                // is stored here with its unused low bits zero. A width of 100 leaves four pixels
                // in the thirteenth byte.
                if (nPower != 128)
                {
                    Result[addResult] = PowSum;
                }

            }

            return Result;
        }
        private void SavetoTiffCCITTFAX3Compression(SaveFileDialog saveFileDialog)
        {
            // Writes one page as a single strip of 1-bit rows with CCITT Group 3 compression into
            // the file the caller's dialog chose. When CropToTiff has set m_bIsCropToTiff, a copy
            // of the selection first replaces _currentImage, so after the save that field holds
            // the crop.
            Stream fileStream = saveFileDialog.OpenFile();
            TiffStream tstif = new TiffStream();
            using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
            {
                if (m_bIsCropToTiff)
                {
                    _currentImage = new WriteableBitmap(wbSelectBitmap);
                    _currentImage.Invalidate();
                }

                byte[] pixels = WriteableBitmapToByteArray1BPP(_currentImage);
                // Cleared as soon as the pixels are packed, so a later plain fax save uses the
                // whole page again.
                m_bIsCropToTiff = false;


                // Tags describe the whole image as one strip: one sample of one bit per pixel,
                // MSB-first fill order to match the packing, and top-left orientation.
                outImage.SetField(TiffTag.IMAGEWIDTH, _currentImage.PixelWidth);
                outImage.SetField(TiffTag.IMAGELENGTH, _currentImage.PixelHeight);
                outImage.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX3);
                // With MINISBLACK a zero bit is black, which fits the threshold that sets bits for
                // bright pixels.
                outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                outImage.SetField(TiffTag.ROWSPERSTRIP, _currentImage.PixelHeight);
                outImage.SetField(TiffTag.SUBFILETYPE, 0);
                outImage.SetField(TiffTag.BITSPERSAMPLE, 1);
                outImage.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                outImage.SetField(TiffTag.ORIENTATION, Alleza.TIFFLib.Sliverlight.Orientation.TOPLEFT);
                outImage.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                outImage.SetField(TiffTag.GROUP3OPTIONS, 0);
                outImage.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);


                outImage.ScanlineSize();
                // Bytes per packed row, equal to the packer's result_Width, so each scanline
                // starts at a multiple of it.
                int scanlineLength = pixels.Length / _currentImage.PixelHeight;
                int offsetToRow = 0;
                for (int i = 0; i < _currentImage.PixelHeight; i++)
                {
                    // A scanline that fails to write ends the method at once, and the rows after
                    // it are not written.
                    bool ret = outImage.WriteScanline(pixels, offsetToRow, i, 0);
                    if (!ret)
                    {
                        return;
                    }
                    offsetToRow += scanlineLength;
                }
            }



            fileStream.Close();
        }

        private void SavetoMultiPageTiffCCITTFAX3Compression(SaveFileDialog saveFileDialog)
        {
            // Writes every page in _images as its own TIFF directory. Each page is resized or cut
            // out according to the mode flags, thresholded to one bit, written row by row and
            // closed with WriteDirectory. PAGENUMBER carries the index plus one and the page
            // count, so the third of five pages is tagged 3 of 5.
            Stream fileStream = saveFileDialog.OpenFile();
            TiffStream tstif = new TiffStream();
            using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
            {
                for (int i = 0; i < _images.Count(); i++)
                {
                    WriteableBitmap ImageSource = null;
                    if (m_bSaveMultiPageTiffBySize)
                    {
                        ImageSource = ChangeImageSize(_images[i].ImageSource, m_iSaveMultiPageBySizeWidth, m_iSaveMultiPageBySizeHeight);
                    }
                    else if (m_bCropToMultiPageTiff)
                    {
                        ImageSource = GetSelectRectWriteableBitmap(_images[i].ImageSource);
                    }
                    else
                    {
                        ImageSource = _images[i].ImageSource;
                    }
                    // A missing or empty page ends the whole save at that page, and pages already
                    // written stay in the file. In crop mode a null comes from
                    // GetSelectRectWriteableBitmap when no layout size is known yet.
                    if (ImageSource == null || ImageSource.PixelHeight <= 0 || ImageSource.PixelWidth <= 0)
                    {
                        return;
                    }
                    byte[] pixels = WriteableBitmapToByteArray1BPP(ImageSource);


                    outImage.SetField(TiffTag.IMAGEWIDTH, ImageSource.PixelWidth);
                    outImage.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX3);
                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    outImage.SetField(TiffTag.ROWSPERSTRIP, ImageSource.PixelHeight);
                    outImage.SetField(TiffTag.SUBFILETYPE, 0);
                    outImage.SetField(TiffTag.BITSPERSAMPLE, 1);
                    outImage.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                    outImage.SetField(TiffTag.ORIENTATION, Alleza.TIFFLib.Sliverlight.Orientation.TOPLEFT);
                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    outImage.SetField(TiffTag.GROUP3OPTIONS, 0);
                    outImage.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    outImage.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    outImage.SetField(TiffTag.PAGENUMBER, i + 1, _images.Count());

                    outImage.ScanlineSize();
                    int scanlineLength = pixels.Length / ImageSource.PixelHeight;
                    int offsetToRow = 0;
                    for (int j = 0; j < ImageSource.PixelHeight; j++)
                    {
                        bool ret = outImage.WriteScanline(pixels, offsetToRow, j, 0);
                        if (!ret)
                        {
                            return;
                        }
                        offsetToRow += scanlineLength;
                    }
                    // WriteDirectory closes this page, so the next round of SetField calls starts
                    // a new directory.
                    outImage.WriteDirectory();
                  
                }
            }
            fileStream.Close();

            // Reached only after every page has been written. An early return above leaves the
            // flags for the calling method to clear.
            m_bSaveMultiPageTiffBySize = false;
            m_bCropToMultiPageTiff = false;
        }
        #region Set 
        /// <summary>
        /// Subtracted from layout X when placing rectSelection. It is the list's width while the
        /// list is on the left, and 0 otherwise.
        /// </summary>
        private double ListBoxWidth;
        private double ListBoxOriWidth;
        private double ListBoxHeight;
        /// <summary>
        /// Index of the shown page in _images. Page picks and LoadImage set it, and RotateImage and
        /// Crop use it to store the new bitmap.
        /// </summary>
        private int iSelImageIndex;
        /// <summary>
        /// 移动边框位置在右边 
        /// </summary>
        private Boolean m_bIsListSelRight;
        /// <summary>
        /// Set by CropToTiff only for the fax path. SavetoTiffCCITTFAX3Compression reads it and
        /// clears it.
        /// </summary>
        private Boolean m_bIsCropToTiff;
        #endregion

        /// <summary>
        /// Image LeftDown prop
        /// </summary>
        private double ImageLeftDownX;
        /// <summary>
        /// The press point in LayoutRoot coordinates, the frame in which CaptureSelectRect places
        /// and sizes rectSelection.
        /// </summary>
        private double ImageLeftDownY;
        /// <summary>
        /// True from a press on the image until a release. Mouse moves resize the rectangle only
        /// while it is set.
        /// </summary>
        private Boolean bImageLeftDown;

        /// <summary>
        /// Last rectangle size in layout units, copied from rectSelection during the drag. The
        /// cut-out methods scale it to pixels.
        /// </summary>
        private double RectWidth;
        private double RectHeight;


        /// <summary>
        /// Undo snapshots, oldest first. AddUndoBitmap caps the list at eleven entries, indexes 0
        /// to 10.
        /// </summary>
        private List<WriteableBitmap> wbUndoList = new List<WriteableBitmap>();
        /// <summary>
        /// Index of the shown page in wbOriginalBitmapList. Crop and Undo also use it to write into
        /// _images.
        /// </summary>
        private int wbOriginalBitmapListSel;
        /// <summary>
        /// Shown size of imgCurrentImage from its SizeChanged. Pixel size divided by it gives the
        /// scale for a selection, and 0 means no layout has reported a size yet.
        /// </summary>
        private double ImageWidth;
        private double ImageHeight;
        /// <summary>
        /// Marks a selection gesture waiting for release. A release handler cuts wbSelectBitmap
        /// only while it is set. Releases and EndSelectionDrag clear it.
        /// </summary>
        private Boolean bLeftup;
        /// <summary>
        /// Top-left corner of the rectangle in image-element coordinates. The press sets it first,
        /// and CaptureSelectRect keeps it up to date during the drag.
        /// </summary>
        private double RectCapLeft;
        private double RectCapTop;


        /// <summary>
        /// Index of the newest snapshot in wbUndoList, or -1 before any load. UndoBitmapSelMax
        /// records where the last push landed, and Undo removes that entry when bIsAddEffect is
        /// set.
        /// </summary>
        private int UndoBitmapSel = -1;
        private int UndoBitmapSelMax = -2;
        /// <summary>
        /// Pixels under the selection, cut on release. RectangleHide sets it to null. The crop,
        /// zone barcode and crop-to-file methods read it.
        /// </summary>
        private WriteableBitmap wbSelectBitmap;
        DispatcherTimer timer2 = new DispatcherTimer();

        /// <summary>
        /// Reader from the most recent barcode read. The getters query its results by index until
        /// the next read replaces it.
        /// </summary>
        private BarcodeReader.BarcodeReader _BarcodeReader = null;
        /// <summary>
        /// CurrentRotationAngle
        /// </summary>
        private int _currentRotationAngle;

        /// <summary>
        /// Current Image
        /// </summary>
        private WriteableBitmap _currentImage;

        /// <summary>
        /// Current Image By Size
        /// </summary>
        private WriteableBitmap _currentBySizeImage;

        /// <summary>
        /// Last snapshot pushed. Each push stores a new WriteableBitmap built from the given one,
        /// not the given object itself.
        /// </summary>
        private WriteableBitmap Undobitmap;

        /// <summary>
        /// True right after a push. Undo then first removes that newest entry. Loads clear it so
        /// that the load's own snapshot is what Undo returns to.
        /// </summary>
        private Boolean bIsAddEffect;

        /// <summary>
        /// Pages in display order, bound to the thumbnail list. Every load clears and refills it.
        /// </summary>
        private List<ImageBO> _images;

        private List<PdfPage> PdfPageList = new List<PdfPage>();

        private List<int> PdfPageIndexList = new List<int>();

        /// <summary>
        /// Document that the PDF page methods keep appending to. CreatePdf and PDFCreateFile save
        /// it, close it and put a new empty document in its place, so pages built by earlier calls
        /// go into the next file written.
        /// </summary>
        private PdfDocument PdfSource = new PdfDocument();

        /// <summary>
        /// Scratch list of text lines. It is filled and emptied within each text draw and cleared
        /// again after saves.
        /// </summary>
        private List<string> strTextList = new List<string>();

        private PdfDocument PdfSourceEx = new PdfDocument();

        private PdfPage PdfPageEx;

        private XGraphics gfxEx;

        private XImage imgEx;

        private void buttonDown(MouseButtonEventArgs e)
        {
            // Records where the press landed on the image and arms buttonUp.
            Xdown = e.GetPosition(imgCurrentImage).X;
            Ydown = e.GetPosition(imgCurrentImage).Y;
            isdown = true;
        }

        private void buttonUp()
        {
            if (isdown)
            {
                // A click with selection off, or with no rectangle drawn since the press, leaves
                // the whole image chosen.
                if (!UseSelRectangle || !(rectSelection.Width > 0 && rectSelection.Height > 0))
                {
                    isdown = false;
                    isChoose = false;
                    imageEffects.SetChoose(_currentImage, 0, 0);
                    return;
                }
                // Maps the rectangle to pixels by pixel size over shown size, truncating with the
                // int casts. A 2000 x 1500 page shown at 500 x 375 scales by 4, so a 100 x 50
                // rectangle with corner (20, 30) becomes 400 x 200 pixels at (80, 120).
                double nXscale = imgSourceWidth / imgNewWidth;
                double nYscale = imgSourceHeight / imgNewHeight;
                this.nwidth = (int)(rectSelection.Width * nXscale);
                this.nheight = (int)(rectSelection.Height * nYscale);
                this.Y1 = (int)(RectCapTop * nYscale);
                this.X1 = (int)(RectCapLeft * nXscale);
                isdown = false;
                // From here on each effect rebuilds this region first, until a click without a
                // rectangle or an effects rebuild clears isChoose.
                isChoose = true;
                ChooseRegion();
            }
        }

        private void ChooseRegion()
        {
            // Copies the region row by row from the effects object's pixels at offset (X1, Y1)
            // into a new nwidth x nheight bitmap, then hands it to SetChoose with that offset.
            // Each effect method calls it again while isChoose holds.
            WriteableBitmap source = new WriteableBitmap(nwidth, nheight);
            for (int i = 0; i < nheight; i++)
            {
                for (int j = 0; j < nwidth; j++)
                {
                    source.Pixels[i * nwidth + j] = imageEffects.GetPixel1(j + X1, i + Y1);
                }
            }
            source.Invalidate();
            imageEffects.SetChoose(source, X1, Y1);
            isChoose = true;
        }
        private void clearRectangle()
        {
            // The undo entry is the state after the effect, taken once GetSource has put a
            // chosen region back, as a load or a turn pushes the state it leaves; Undo drops that
            // newest entry and shows the one before it.
            this._currentImage = imageEffects.GetSource();
            AddUndoBitmap(this._currentImage);
            // The page's stored original is overwritten too, so the next quarter-turn cycle in
            // RotateImage starts from the edited pixels, not the loaded ones.
            this.wbOriginalBitmapList[wbOriginalBitmapListSel] = new WriteableBitmap(_currentImage);
            this.wbOriginalBitmapList[wbOriginalBitmapListSel].Invalidate();
            this.imgCurrentImage.Source = _currentImage;
            // The rectangle is shrunk to zero size but not collapsed. Its SizeChanged then drops
            // IsDrawSelectionRect, while isChoose keeps the same pixel region for the next effect.
            this.rectSelection.Height = 0;
            this.rectSelection.Width = 0;
            this.rectSelection.Margin = new Thickness(0);
        }
        private void sizeChanged(SizeChangedEventArgs e)
        {
            // Each layout size change, including zooms and fits, rebuilds the effects object from
            // _currentImage and clears isChoose, so a region chosen before the resize is dropped.
            imgNewWidth = e.NewSize.Width;
            imgNewHeight = e.NewSize.Height;
            imageEffects = new ImageEffects(_currentImage);
            imageEffects.SetKey(7755);
            imageEffects.SetChoose(_currentImage, 0, 0);
            imgSourceWidth = _currentImage.PixelWidth;
            imgSourceHeight = _currentImage.PixelHeight;

            isShow = true;
            isChoose = false;
        }
        public void AntiNoise(int iAntiNoise)
        {
            // Every effect method follows the same order. It returns before any effects object
            // exists, rebuilds the chosen region if there is one, runs the effect, then
            // clearRectangle takes the result back, pushes an undo snapshot and redraws.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.AntiNoise(iAntiNoise);
            clearRectangle();
        }

        public void Blur(int iBlur)
        {
            // Same order as AntiNoise; the amount goes to the engine unchanged.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Blur(iBlur);
            clearRectangle();
        }

        public void Diffuse(int iDiffuse)
        {
            // Same order as AntiNoise; the value is passed through without a clamp.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Diffuse(iDiffuse);
            clearRectangle();
        }

        public void Emboss(int iEmbossValue, int iEmbossType)
        {
            // Both arguments are passed in the order this method takes them.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Emboss(iEmbossValue, iEmbossType);
            clearRectangle();
        }

        public void FocalBW()
        {
            // Takes no argument and still pushes one undo snapshot like the others.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.FocalBW();
            clearRectangle();
        }

        public void Monochrome(int iMonochrome)
        {
            // Same order as AntiNoise, with two fixed colour values added.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            // As 32-bit values, -1 is 0xFFFFFFFF and -16777216 is 0xFF000000. They are passed as
            // the effect's two colours.
            int color1 = -1;
            int color2 = -16777216;
            imageEffects.Monochrome(iMonochrome, color1, color2);
            clearRectangle();
        }

        public void Mosaic(int iMosaic, int iMosaicType)
        {
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            // The engine takes the type first, the reverse of this method's parameter order.
            imageEffects.Mosaic(iMosaicType, iMosaic);
            clearRectangle();
        }

        public void Noise(int iNoise, int iNoiseType)
        {
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            // As with Mosaic, the type goes first, the reverse of this method's parameter order.
            imageEffects.Noise(iNoiseType, iNoise);
            clearRectangle();
        }

        public void Sharpen()
        {
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            // Same order as AntiNoise, with no argument.
            imageEffects.Sharpen();
            clearRectangle();
        }

        public void SharpenEdge(int iSharpenEdge)
        {
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            // Same order as AntiNoise; the amount is passed unclamped.
            imageEffects.SharpenEdge(iSharpenEdge);
            clearRectangle();
        }

        public void Twirl(int iTwirl)
        {
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            // Same order as AntiNoise; the amount is passed unclamped.
            imageEffects.Twirl(iTwirl);
            clearRectangle();
        }

        public void Median(int iMedian)
        {
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            // Same order as AntiNoise; the amount is passed unclamped.
            imageEffects.Median(iMedian);
            clearRectangle();
        }

        public void Red(int iRed)
        {
            // Clamped to 0..255 before the isShow check, so 300 becomes 255 and -5 becomes 0. The
            // value goes to the red channel only, and the other two get 0.
            iRed = iRed < 0 ? 0 : (iRed > 255 ? 255 : iRed);
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Brightness(iRed, 0, 0);
            clearRectangle();
        }

        public void Green(int iGreen)
        {
            // Clamped to 0..255 like Red, and applied to the green channel only.
            iGreen = iGreen < 0 ? 0 : (iGreen > 255 ? 255 : iGreen);
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Brightness(0, iGreen, 0);
            clearRectangle();
        }

        public void Blue(int iBlue)
        {
            // Clamped to 0..255 like Red, and applied to the blue channel only.
            iBlue = iBlue < 0 ? 0 : (iBlue > 255 ? 255 : iBlue);
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Brightness(0, 0, iBlue);
            clearRectangle();
        }

        public void Brightness(int iBrightness)
        {
            // Clamped to -255..255, so 400 becomes 255 and -300 becomes -255, then applied equally
            // to all three channels.
            iBrightness = iBrightness < -255 ? -255 : (iBrightness > 255 ? 255 : iBrightness);
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Brightness(iBrightness, iBrightness, iBrightness);
            clearRectangle();
        }

        public void Contrast(double iContrast)
        {
            // Passed through unclamped as a double.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Contrast(iContrast);
            clearRectangle();
        }

        public void Gamma(double iGamma)
        {
            // Passed through unclamped as a double.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Gamma(iGamma);
            clearRectangle();
        }

        public void Hue(int iHue1, int iHue2, int iHue3)
        {
            // Each of the three values is clamped to 0..255 on its own, so (300, -1, 40) becomes
            // (255, 0, 40).
            iHue1 = iHue1 < 0 ? 0 : (iHue1 > 255 ? 255 : iHue1);
            iHue2 = iHue2 < 0 ? 0 : (iHue2 > 255 ? 255 : iHue2);
            iHue3 = iHue3 < 0 ? 0 : (iHue3 > 255 ? 255 : iHue3);
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Hue(iHue1, iHue2, iHue3);
            clearRectangle();
        }

        public void Desaturate()
        {
            // Same order as AntiNoise, with no argument.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Desaturate();
            clearRectangle();
        }

        public void Invert()
        {
            // Same order as AntiNoise, with no argument.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Invert();
            clearRectangle();
        }

        public void Lightness(int iLightness)
        {
            // Unlike Brightness there is no clamp; the value goes to all three channels as given.
            if (!isShow)
                return;
            if (isChoose)
                ChooseRegion();
            imageEffects.Lightness(iLightness, iLightness, iLightness);
            clearRectangle();
        }
        private void Reset()
        {
            // Rebuilds the effects object from the whole current page and shows it, dropping any
            // chosen region. The undo list is not touched.
            isChoose = false;
            imageEffects = new ImageEffects(_currentImage);
            imageEffects.SetKey(7755);
            imageEffects.SetChoose(_currentImage, 0, 0);
            imgCurrentImage.Source = _currentImage;
        }

        public void SaveJpeg(Stream stream, WriteableBitmap bitmap)
        {
            // A null bitmap writes nothing. Otherwise the bitmap is converted to the encoder's
            // image type with ToImage and encoded into the caller's stream at JPEGQuality.
            if (bitmap == null)
            {
                return;
            }
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            encoder.Quality = JPEGQuality;
            ExtendedImage temp = bitmap.ToImage();
            encoder.Encode(temp, stream);
        }

        public void SaveBmp(Stream stream, WriteableBitmap bitmap)
        {
            // Same as SaveJpeg with the BMP encoder, which takes no quality setting.
            if (bitmap == null)
            {
                return;
            }
            AllezaImageExt.IO.Bmp.BmpEncoder encoder = new AllezaImageExt.IO.Bmp.BmpEncoder();
            ExtendedImage temp = bitmap.ToImage();
            encoder.Encode(temp, stream);
        }

        public void SavePng(Stream stream, WriteableBitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }
            AllezaImageExt.IO.Png.PngEncoder encoder = new AllezaImageExt.IO.Png.PngEncoder();
            ExtendedImage temp = bitmap.ToImage();
            // The public property turns compression on while the encoder flag turns it off, hence
            // the negation.
            encoder.IsWritingUncompressed = !UsePNGCompression;
            encoder.Encode(temp, stream);
        }

        public void SaveBySizePng(Stream stream, WriteableBitmap bitmap, int Width, int Height)
        {
            // Resizes through ChangeImageSize, which also replaces _currentBySizeImage, then
            // encodes the resized copy as PNG.
            WriteableBitmap temp2 = ChangeImageSize(bitmap, Width, Height);
            temp2.Invalidate();
            AllezaImageExt.IO.Png.PngEncoder encoder = new AllezaImageExt.IO.Png.PngEncoder();
            ExtendedImage temp = temp2.ToImage();
            encoder.IsWritingUncompressed = !UsePNGCompression;
            encoder.Encode(temp, stream);


        }

        public void SaveBySizeBmp(Stream stream, WriteableBitmap bitmap, int Width, int Height)
        {
            // Same as SaveBySizePng with the BMP encoder.
            WriteableBitmap temp2 = ChangeImageSize(bitmap, Width, Height);
            temp2.Invalidate();
            AllezaImageExt.IO.Bmp.BmpEncoder encoder = new AllezaImageExt.IO.Bmp.BmpEncoder();
            ExtendedImage temp = temp2.ToImage();
            encoder.Encode(temp, stream);


        }

        public void SaveBySizeJpeg(Stream stream, WriteableBitmap bitmap, int Width, int Height)
        {
            // Same as SaveBySizePng with the JPEG encoder at JPEGQuality.
            WriteableBitmap temp2 = ChangeImageSize(bitmap, Width, Height);
            temp2.Invalidate();
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            encoder.Quality = JPEGQuality;
            ExtendedImage temp = temp2.ToImage();
            encoder.Encode(temp, stream);

        }

        public void SaveBySizeTiff(ImageCompression imageCompression, WriteableBitmap bitmap, int Width, int Height)
        {
            // Shows the save dialog, then writes bitmap resized to Width x Height as a single RGB
            // page, or hands CCITTFAX3 to the fax writer. Cancelling the dialog writes nothing.
            if (CheckifImageSelected())
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Tif Files(*.tif)|*.tif";
                saveFileDialog.DefaultExt = ".tif";
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    switch (imageCompression)
                    {
                        case ImageCompression.None:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    // The return value is dropped here. The resized copy is read
                                    // back from _currentBySizeImage, which ChangeImageSize sets.
                                    ChangeImageSize(bitmap, Width, Height);
                                    byte[] pixels = WriteableBitmapToByteArray(_currentBySizeImage);
                                    outImage.SetField(TiffTag.IMAGEWIDTH, _currentBySizeImage.PixelWidth);
                                    outImage.SetField(TiffTag.IMAGELENGTH, _currentBySizeImage.PixelHeight);
                                    // Picks the COMPRESSION tag from imageCompression; inside this
                                    // case it is None.
                                    if (imageCompression == ImageCompression.None)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                    }
                                    else if (imageCompression == ImageCompression.LZW)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                    }
                                    else if (imageCompression == ImageCompression.JPEG)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                    }
                                    // RGB with four 8-bit samples per pixel in one contiguous
                                    // plane matches the R, G, B, A bytes ConvertSamples leaves.
                                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                    outImage.SetField(TiffTag.ROWSPERSTRIP, _currentBySizeImage.PixelHeight);
                                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                    // The row length is taken before the swap. ConvertSamples only
                                    // reorders bytes and never changes the length.
                                    int scanlineLength = pixels.Length / _currentBySizeImage.PixelHeight;
                                    ConvertSamples(pixels, _currentBySizeImage.PixelWidth, _currentBySizeImage.PixelHeight);
                                    int offsetToRow = 0;
                                    for (int i = 0; i < _currentBySizeImage.PixelHeight; i++)
                                    {
                                        // Rows are written top to bottom, one scanline per pixel
                                        // row, all into the single strip.
                                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                        offsetToRow += scanlineLength;
                                    }
                                    // Closes the page's directory before the Tiff is disposed at
                                    // the end of the using block.
                                    outImage.WriteDirectory();
                                }
                                fileStream.Close();
                                break;
                            }
                        // Same steps as the None case, with the LZW tag.
                        case ImageCompression.LZW:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    ChangeImageSize(bitmap, Width, Height);
                                    byte[] pixels = WriteableBitmapToByteArray(_currentBySizeImage);
                                    outImage.SetField(TiffTag.IMAGEWIDTH, _currentBySizeImage.PixelWidth);
                                    outImage.SetField(TiffTag.IMAGELENGTH, _currentBySizeImage.PixelHeight);
                                    if (imageCompression == ImageCompression.None)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                    }
                                    else if (imageCompression == ImageCompression.LZW)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                    }
                                    else if (imageCompression == ImageCompression.JPEG)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                    }
                                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                    outImage.SetField(TiffTag.ROWSPERSTRIP, _currentBySizeImage.PixelHeight);
                                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                    int scanlineLength = pixels.Length / _currentBySizeImage.PixelHeight;
                                    ConvertSamples(pixels, _currentBySizeImage.PixelWidth, _currentBySizeImage.PixelHeight);
                                    int offsetToRow = 0;
                                    for (int i = 0; i < _currentBySizeImage.PixelHeight; i++)
                                    {
                                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                        offsetToRow += scanlineLength;
                                    }
                                    outImage.WriteDirectory();
                                }
                                fileStream.Close();
                                break;
                            }
                        // Same steps as the None case, with the JPEG tag.
                        case ImageCompression.JPEG:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    ChangeImageSize(bitmap, Width, Height);
                                    byte[] pixels = WriteableBitmapToByteArray(_currentBySizeImage);
                                    outImage.SetField(TiffTag.IMAGEWIDTH, _currentBySizeImage.PixelWidth);
                                    outImage.SetField(TiffTag.IMAGELENGTH, _currentBySizeImage.PixelHeight);
                                    if (imageCompression == ImageCompression.None)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                    }
                                    else if (imageCompression == ImageCompression.LZW)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                    }
                                    else if (imageCompression == ImageCompression.JPEG)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                    }
                                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                    outImage.SetField(TiffTag.ROWSPERSTRIP, _currentBySizeImage.PixelHeight);
                                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                    int scanlineLength = pixels.Length / _currentBySizeImage.PixelHeight;
                                    ConvertSamples(pixels, _currentBySizeImage.PixelWidth, _currentBySizeImage.PixelHeight);
                                    int offsetToRow = 0;
                                    for (int i = 0; i < _currentBySizeImage.PixelHeight; i++)
                                    {
                                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                        offsetToRow += scanlineLength;
                                    }
                                    outImage.WriteDirectory();
                                }
                                fileStream.Close();
                                break;
                            }

                        case ImageCompression.CCITTFAX3:
                            {
                                SavetoTiffCCITTFAX3Compression(saveFileDialog);
                                break;
                            }

                    }




                }

            }
        }
        public void SavetoMultiPageTiff(ImageCompression imageCompression)
        {
            // JPEG goes to SavetoMultiPageTiffByCompression, which shows its own dialog and writes
            // through the per-page helper. The other values are handled in the switch below.
            if (imageCompression == ImageCompression.JPEG)
            {
                SavetoMultiPageTiffByCompression(imageCompression);
                return;
            }

            if (CheckifImageSelected())
            {

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Tif Files(*.tif)|*.tif";
                saveFileDialog.DefaultExt = ".tif";
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    switch (imageCompression)
                    {
                        case ImageCompression.None:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    // Writes each page at its own size and ignores the resize and
                                    // crop flags. Each page gets its own directory, but none of
                                    // them gets the PAGENUMBER or SUBFILETYPE tags that the helper
                                    // writers add.
                                    for (int i = 0; i < _images.Count(); i++)
                                    {
                                        // ConvertSamples below swaps bytes in this fresh array, so
                                        // the page bitmap keeps its own byte order.
                                        byte[] pixels = WriteableBitmapToByteArray(_images[i].ImageSource);

                                        outImage.SetField(TiffTag.IMAGEWIDTH, _images[i].ImageSource.PixelWidth);
                                        outImage.SetField(TiffTag.IMAGELENGTH, _images[i].ImageSource.PixelHeight);
                                        if (imageCompression == ImageCompression.None)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                        }
                                        else if (imageCompression == ImageCompression.LZW)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                        }
                                        else if (imageCompression == ImageCompression.JPEG)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                        }
                                        outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                        outImage.SetField(TiffTag.ROWSPERSTRIP, _images[i].ImageSource.PixelHeight);
                                        outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                        outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                        outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                        int scanlineLength = pixels.Length / _images[i].ImageSource.PixelHeight;
                                        ConvertSamples(pixels, _images[i].ImageSource.PixelWidth, _images[i].ImageSource.PixelHeight);
                                        int offsetToRow = 0;
                                        for (int j = 0; j < _images[i].ImageSource.PixelHeight; j++)
                                        {
                                            outImage.WriteScanline(pixels, offsetToRow, j, 0);
                                            offsetToRow += scanlineLength;
                                        }
                                        outImage.WriteDirectory();
                                    }
                                }
                                fileStream.Close();
                                break;
                            }
                        // Same loop as the None case, with the LZW tag.
                        case ImageCompression.LZW:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    for (int i = 0; i < _images.Count(); i++)
                                    {
                                        byte[] pixels = WriteableBitmapToByteArray(_images[i].ImageSource);

                                        outImage.SetField(TiffTag.IMAGEWIDTH, _images[i].ImageSource.PixelWidth);
                                        outImage.SetField(TiffTag.IMAGELENGTH, _images[i].ImageSource.PixelHeight);
                                        if (imageCompression == ImageCompression.None)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                        }
                                        else if (imageCompression == ImageCompression.LZW)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                        }
                                        else if (imageCompression == ImageCompression.JPEG)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                        }
                                        outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                        outImage.SetField(TiffTag.ROWSPERSTRIP, _images[i].ImageSource.PixelHeight);
                                        outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                        outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                        outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                        int scanlineLength = pixels.Length / _images[i].ImageSource.PixelHeight;
                                        ConvertSamples(pixels, _images[i].ImageSource.PixelWidth, _images[i].ImageSource.PixelHeight);
                                        int offsetToRow = 0;
                                        for (int j = 0; j < _images[i].ImageSource.PixelHeight; j++)
                                        {
                                            outImage.WriteScanline(pixels, offsetToRow, j, 0);
                                            offsetToRow += scanlineLength;
                                        }
                                        outImage.WriteDirectory();
                                    }
                                }
                                fileStream.Close();
                                break;
                            }
                        case ImageCompression.JPEG:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    for (int i = 0; i < _images.Count(); i++)
                                    {
                                        byte[] pixels = WriteableBitmapToByteArray(_images[i].ImageSource);

                                        outImage.SetField(TiffTag.IMAGEWIDTH, _images[i].ImageSource.PixelWidth);
                                        outImage.SetField(TiffTag.IMAGELENGTH, _images[i].ImageSource.PixelHeight);
                                        if (imageCompression == ImageCompression.None)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                        }
                                        else if (imageCompression == ImageCompression.LZW)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                        }
                                        else if (imageCompression == ImageCompression.JPEG)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                        }
                                        outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                        outImage.SetField(TiffTag.ROWSPERSTRIP, _images[i].ImageSource.PixelHeight);
                                        outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                        outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                        outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                        int scanlineLength = pixels.Length / _images[i].ImageSource.PixelHeight;
                                        ConvertSamples(pixels, _images[i].ImageSource.PixelWidth, _images[i].ImageSource.PixelHeight);
                                        int offsetToRow = 0;
                                        for (int j = 0; j < _images[i].ImageSource.PixelHeight; j++)
                                        {
                                            outImage.WriteScanline(pixels, offsetToRow, j, 0);
                                            offsetToRow += scanlineLength;
                                        }
                                        outImage.WriteDirectory();
                                    }
                                }
                                fileStream.Close();
                                break;
                            }
                        case ImageCompression.CCITTFAX3:
                            {
                                // The fax helper reads the resize and crop flags, but neither is
                                // set on this path, so pages keep their own size.
                                SavetoMultiPageTiffCCITTFAX3Compression(saveFileDialog);
                                break;
                            }
                    }
                }
            }
        }
        private void SavetoMultiPageTiffByCompression(ImageCompression imageCompression)
        {
            // Shows the dialog and passes it to one helper per compression. The mode flags stay
            // clear on this path, so every page is written at its own size.
            if (CheckifImageSelected())
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Tif Files(*.tif)|*.tif";
                saveFileDialog.DefaultExt = ".tif";
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    if (imageCompression == ImageCompression.None)
                    {
                        SavetoMultiPageTiffNOCompression(saveFileDialog);
                    }
                    else if (imageCompression == ImageCompression.LZW)
                    {
                        SavetoMultiPageTiffLZWCompression(saveFileDialog);
                    }
                    else if (imageCompression == ImageCompression.JPEG)
                    {
                        SavetoMultiPageTiffJPEGCompression(saveFileDialog);
                    }
                    else if (imageCompression == ImageCompression.CCITTFAX3)
                    {
                        SavetoMultiPageTiffCCITTFAX3Compression(saveFileDialog);
                    }
                }
            }

        }
        private void SavetoMultiPageTiffNOCompression(SaveFileDialog saveFileDialog)
        {
            // Writes each page as an uncompressed RGB directory, resized or cut out according to
            // the flags. Each page is tagged SUBFILETYPE PAGE with PAGENUMBER set to the index
            // plus one and the page count.
            Stream fileStream = saveFileDialog.OpenFile();
            TiffStream tstif = new TiffStream();
            using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
            {
                for (int l = 0; l < _images.Count(); l++)
                {
                    WriteableBitmap ImageSource = null;
                    // Resizing wins over cropping when both flags are set.
                    if (m_bSaveMultiPageTiffBySize)
                    {
                        ImageSource = ChangeImageSize(_images[l].ImageSource, m_iSaveMultiPageBySizeWidth, m_iSaveMultiPageBySizeHeight);
                    }
                    else if (m_bCropToMultiPageTiff)
                    {
                        ImageSource = GetSelectRectWriteableBitmap(_images[l].ImageSource);
                    }
                    else
                    {
                        ImageSource = _images[l].ImageSource;
                    }

                    // Stops the whole save at the first missing or empty page, leaving the flags
                    // for the caller to clear.
                    if (ImageSource == null || ImageSource.PixelHeight <= 0 || ImageSource.PixelWidth <= 0)
                    {
                        return;
                    }
                    byte[] pixels = WriteableBitmapToByteArray(ImageSource);
                    outImage.SetField(TiffTag.IMAGEWIDTH, ImageSource.PixelWidth);
                    outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    outImage.SetField(TiffTag.ROWSPERSTRIP, ImageSource.PixelHeight);
                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    outImage.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    outImage.SetField(TiffTag.PAGENUMBER, l + 1, _images.Count());

                    int scanlineLength = pixels.Length / ImageSource.PixelHeight;
                    // The swap to R, G, B, A runs on the byte copy after the row length is taken.
                    ConvertSamples(pixels, ImageSource.PixelWidth, ImageSource.PixelHeight);
                    int offsetToRow = 0;
                    for (int i = 0; i < ImageSource.PixelHeight; i++)
                    {
                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                        offsetToRow += scanlineLength;
                    }
                    outImage.WriteDirectory();
                }
            }
            fileStream.Close();

            m_bSaveMultiPageTiffBySize = false;
            m_bCropToMultiPageTiff = false;
        }

        private void SavetoMultiPageTiffLZWCompression(SaveFileDialog saveFileDialog)
        {
            // Same flow as the uncompressed helper, with the LZW tag.
            Stream fileStream = saveFileDialog.OpenFile();
            TiffStream tstif = new TiffStream();
            using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
            {
                for (int l = 0; l < _images.Count(); l++)
                {
                    WriteableBitmap ImageSource = null;
                    if (m_bSaveMultiPageTiffBySize)
                    {
                        ImageSource = ChangeImageSize(_images[l].ImageSource, m_iSaveMultiPageBySizeWidth, m_iSaveMultiPageBySizeHeight);
                    }
                    else if (m_bCropToMultiPageTiff)
                    {
                        ImageSource = GetSelectRectWriteableBitmap(_images[l].ImageSource);
                    }
                    else
                    {
                        ImageSource = _images[l].ImageSource;
                    }

                    if (ImageSource == null || ImageSource.PixelHeight <= 0 || ImageSource.PixelWidth <= 0)
                    {
                        return;
                    }

                    byte[] pixels = WriteableBitmapToByteArray(ImageSource);
                    outImage.SetField(TiffTag.IMAGEWIDTH, ImageSource.PixelWidth);
                    outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    outImage.SetField(TiffTag.ROWSPERSTRIP, ImageSource.PixelHeight);
                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    outImage.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    outImage.SetField(TiffTag.PAGENUMBER, l + 1, _images.Count());

                    int scanlineLength = pixels.Length / ImageSource.PixelHeight;
                    ConvertSamples(pixels, ImageSource.PixelWidth, ImageSource.PixelHeight);
                    int offsetToRow = 0;
                    for (int i = 0; i < ImageSource.PixelHeight; i++)
                    {
                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                        offsetToRow += scanlineLength;
                    }
                    outImage.WriteDirectory();
                }
            }
            fileStream.Close();

            m_bSaveMultiPageTiffBySize = false;
            m_bCropToMultiPageTiff = false;
        }

        private void SavetoMultiPageTiffJPEGCompression(SaveFileDialog saveFileDialog)
        {
            // Same flow as the uncompressed helper, with the JPEG tag. This helper also sets
            // IMAGELENGTH, but it sets no page tags.
            Stream fileStream = saveFileDialog.OpenFile();
            TiffStream tstif = new TiffStream();
            using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
            {
                for (int l = 0; l < _images.Count(); l++)
                {
                    WriteableBitmap ImageSource = null;
                    if (m_bSaveMultiPageTiffBySize)
                    {
                        ImageSource = ChangeImageSize(_images[l].ImageSource, m_iSaveMultiPageBySizeWidth, m_iSaveMultiPageBySizeHeight);
                    }
                    else if (m_bCropToMultiPageTiff)
                    {
                        ImageSource = GetSelectRectWriteableBitmap(_images[l].ImageSource);
                    }
                    else
                    {
                        ImageSource = _images[l].ImageSource;
                    }

                    if (ImageSource == null || ImageSource.PixelHeight <= 0 || ImageSource.PixelWidth <= 0)
                    {
                        return;
                    }
                    byte[] pixels = WriteableBitmapToByteArray(ImageSource);
                    outImage.SetField(TiffTag.IMAGEWIDTH, ImageSource.PixelWidth);
                    outImage.SetField(TiffTag.IMAGELENGTH, ImageSource.PixelHeight);
                    outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    outImage.SetField(TiffTag.ROWSPERSTRIP, ImageSource.PixelHeight);
                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                    int scanlineLength = pixels.Length / ImageSource.PixelHeight;
                    ConvertSamples(pixels, ImageSource.PixelWidth, ImageSource.PixelHeight);
                    int offsetToRow = 0;
                    for (int i = 0; i < ImageSource.PixelHeight; i++)
                    {
                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                        offsetToRow += scanlineLength;
                    }
                    outImage.WriteDirectory();
                }
            }
            fileStream.Close();
            m_bSaveMultiPageTiffBySize = false;
            m_bCropToMultiPageTiff = false;
        }
        private WriteableBitmap ChangeImageSize(WriteableBitmap bitmap, int Width, int Height)
        {
            // Renders an Image of the requested size into a new Width x Height bitmap. The result
            // is also stored in _currentBySizeImage, which SaveBySizeTiff reads instead of the
            // return value, so every call replaces what that field held.
            Image image = new Image();
            image.Source = bitmap;
            image.Width = Width;
            image.Height = Height;


            _currentBySizeImage = new WriteableBitmap(Width, Height);
          
            // A null transform draws the element at the origin. Invalidate makes the rendered
            // pixels current before anyone reads them.
            _currentBySizeImage.Render(image, null);
            _currentBySizeImage.Invalidate();
            return _currentBySizeImage;
        }

        private void LoadBitmap(Stream stream)
        {
            // Decodes BMP through the extension library, shows it, and makes it the only page in
            // both page lists.
            ExtendedImage image = new ExtendedImage();
            BmpDecoder decoder = new BmpDecoder();
            decoder.Decode(image, stream);
            // ToBitmap is called twice: one result is shown, and the other is wrapped in a new
            // WriteableBitmap for the page lists.
            imgCurrentImage.Source = image.ToBitmap();
            _currentImage = new WriteableBitmap(image.ToBitmap());
            _images.Clear();
            wbOriginalBitmapList.Clear();
            _images.Add(new ImageBO() { Id = Guid.NewGuid(), ImageSource = _currentImage });
            wbOriginalBitmapList.Add(_currentImage);
        }

        private void LoadGif(Stream stream)
        {
            // Decodes GIF, turns the decoded image back into a stream with ToStream for
            // BitmapImage to read, then stores a WriteableBitmap of it as the only page.
            ExtendedImage image = new ExtendedImage();
            GifDecoder decoder = new GifDecoder();
            decoder.Decode(image, stream);
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.SetSource(image.ToStream());
            imgCurrentImage.Source = bitmapImage;
            _currentImage = new WriteableBitmap(bitmapImage);
            _images.Clear();
            wbOriginalBitmapList.Clear();
            _images.Add(new ImageBO() { Id = Guid.NewGuid(), ImageSource = _currentImage });
            wbOriginalBitmapList.Add(_currentImage);
        }

        public int BarcodeReaderFullImage()
        {
            // Returns 0 without a page. Otherwise a new reader scans the whole current page and is
            // kept, so the getters can return each result's type, value and score by index.
            if (_currentImage == null)
            {
                return 0;
            }

            _BarcodeReader = new BarcodeReader.BarcodeReader();
            _BarcodeReader.SetKey(5553);
            // Passes 0, 0, the height, the width and a fifth of the height. A 600-pixel-tall page
            // gives 120 as the last argument.
            int iReadCount = _BarcodeReader.ReadImage(_currentImage, 0, 0, _currentImage.PixelHeight, _currentImage.PixelWidth, _currentImage.PixelHeight / 5);

           
            
            return iReadCount;
        }

        public int BarcodeReaderByZone()
        {
            // Needs a drawn rectangle and a cut-out. Only the wbSelectBitmap pixels are scanned,
            // so the getters' indexes then refer to results inside that area.
            if (!IsDrawSelectionRect)
            {
                return 0;
            }

            if (wbSelectBitmap == null)
            {
                return 0;
            }

            int iReadCount = 0;
            if (wbSelectBitmap != null)
            {
                _BarcodeReader = new BarcodeReader.BarcodeReader();
                _BarcodeReader.SetKey(5553);
                iReadCount = _BarcodeReader.ReadImage(wbSelectBitmap, 0, 0, wbSelectBitmap.PixelHeight, wbSelectBitmap.PixelWidth, wbSelectBitmap.PixelHeight / 5);
            }
            else
            {
                return 0;
            }

            return iReadCount;
        }

        public string BarcodeReaderGetBarCodeType(int iIndex)
        {
            // Index into the last read's results. Before any read the getters return an empty
            // string or 0 instead of touching a reader.
            if (_BarcodeReader == null)
            {
                return "";
            }
            return _BarcodeReader.GetBarCodeType(iIndex);
        }
        public string BarcodeReaderGetBarCodeValue(int iIndex)
        {
            if (_BarcodeReader == null)
            {
                return "";
            }
            return _BarcodeReader.GetBarCodeValue(iIndex);
        }

        public int BarcodeReaderGetBarCodeScore(int iIndex)
        {
            if (_BarcodeReader == null)
            {
                return 0;
            }
            return _BarcodeReader.GetBarCodeScore(iIndex);
        }

        /// <summary>
        /// 从本地打开图像文件
        /// </summary>
        public void LoadImage()
        {
            // Shows an open dialog and loads the chosen file into the page list according to its
            // extension, then resets selection, view, undo and effects for the first page. With
            // thumbnails off, the list is hidden and its offset zeroed first, so the selection
            // rectangle is not shifted.
            if (this.ThumbnailAlignment == ThumbnailListAlignment.None)
            {
                this.ThumbnailRegion.Visibility = Visibility.Collapsed;
                ListBoxWidth = 0;
                m_bIsListSelRight = false;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Jpg files(*.jpg)|*.jpg|Jpeg Files(*.jpeg)|*.jpeg|PNG Files(*.png)|*.png|Tif Files(*.tif)|*.tif|Bmp Files(*.bmp)|*.bmp|Gif Files(*.gif)|*.gif";

            // Cancelling the dialog leaves every field as it was.
            if (openFileDialog.ShowDialog() == true)
            {
                // Page indexes and the turn count restart at the first page.
                iSelImageIndex = 0;
                wbOriginalBitmapListSel = 0;
                _currentRotationAngle = 0;
                // From here on the timer may show the demo message.
                m_bIsLoadImage = true;
                FileInfo file = openFileDialog.File;

                // Extension tests are case-insensitive. .tiff is accepted here even though the
                // dialog filter lists only *.tif.
                if (file.Extension.ToLower() == ".tif" || file.Extension.ToLower() == ".tiff")
                {
                    Stream inputstream = file.OpenRead();
                    // The whole file is copied into memory and rewound before the TIFF reader
                    // opens it, so the file stream can be closed right away.
                    MemoryStream ms = new MemoryStream();
                    inputstream.CopyTo(ms);
                    inputstream.Close();
                    ms.Position = 0;
                    Tiff image = Tiff.ClientOpen("someArbitraryName", "r", ms, new TiffStream());
                    // Each bitmap the utility yields becomes one page in both lists, in the order
                    // yielded.
                    IEnumerable<WriteableBitmap> bitmaps = TiffUtility.ConvertToWriteableBitmaps(image);
                    _images.Clear();
                    wbOriginalBitmapList.Clear();
                    foreach (WriteableBitmap src in bitmaps)
                    {
                        _images.Add(new ImageBO() { Id = Guid.NewGuid(), ImageSource = src });
                        wbOriginalBitmapList.Add(src);
                    }
                    // FirstOrDefault gives null when the utility yields no bitmaps.
                    _currentImage = bitmaps.FirstOrDefault();
                    imgCurrentImage.Source = _currentImage;
                }
                else if (file.Extension.ToLower() == ".jpg" || file.Extension.ToLower() == ".jpeg" || file.Extension.ToLower() == ".png")
                {
                    // BitmapImage decodes JPEG and PNG itself. The WriteableBitmap copy is what
                    // edits and saves work on.
                    Stream stream = file.OpenRead();

                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.SetSource(stream);
                    _currentImage = new WriteableBitmap(bitmapImage);
                    _images.Clear();
                    wbOriginalBitmapList.Clear();
                    _images.Add(new ImageBO() { Id = Guid.NewGuid(), ImageSource = _currentImage });
                    imgCurrentImage.Source = _currentImage;
                    wbOriginalBitmapList.Add(_currentImage);
                    stream.Close();
                }
                else if (file.Extension.ToLower() == ".bmp")
                {
                    Stream bmpStream = file.OpenRead();
                    LoadBitmap(bmpStream);
                    bmpStream.Close();
                }
                else if (file.Extension.ToLower() == ".gif")
                {
                    Stream gifStream = file.OpenRead();
                    LoadGif(gifStream);
                    gifStream.Close();
                }

                // An extension that matches no branch leaves the previous pages in place, and
                // these steps still run. RectangleHide drops any old rectangle and cut-out before
                // the list is rebound.
                RectangleHide();

                // ItemsSource is set to null before the same list is assigned again, because a
                // List raises no change notices and the ListBox would otherwise keep its old
                // items.
                this.lstBoxImages.ItemsSource = null;
                this.lstBoxImages.ItemsSource = _images;
                this.imgCurrentImage.Stretch = Stretch.Uniform;
                this.ResetScrollViewer();
                this.ResetZoom();
                this.SetSlider();

                // The undo list restarts with the loaded page as its only snapshot. Clearing
                // bIsAddEffect after the push keeps the first Undo from discarding that snapshot.
                this.wbUndoList.Clear();
                this.UndoBitmapSel = -1;
                AddUndoBitmap(_currentImage);
                bIsAddEffect = false;
                // LoadImageEffect builds the effects object for the first page and sets isShow,
                // which enables the effect methods.
                LoadImageEffect();
            }
        }



        public void LoadStream(Stream stream, string strExtension)
        {
            // Builds today's date as an eight-digit yyyyMMdd number, padding month and day to two
            // digits so the number orders like the calendar. Past the fixed cutoff the method
            // returns before changing anything.
            DateTime dt1 = DateTime.Today;
            string year = dt1.Year.ToString();
            string month = dt1.Month.ToString();
            string day = dt1.Day.ToString();

            if (month.Length == 1)
            {
                month = "0" + month;
            }
            if (day.Length == 1)
            {
                day = "0" + day;
            }

            string str = year + month + day;
            Int32 int1 = System.Convert.ToInt32(str);

            if (int1 > 20140330)
            {
                return;
            }
            m_bIsLoadImage = true;
            wbOriginalBitmapListSel = 0;
            _currentRotationAngle = 0;
            if (this.ThumbnailAlignment == ThumbnailListAlignment.None)
            {
                this.ThumbnailRegion.Visibility = Visibility.Collapsed;
                ListBoxWidth = 0;
                m_bIsListSelRight = false;
            }
            // The extension comes without a dot and in any case. Otherwise the steps follow
            // LoadImage, reading from the caller's stream without closing it.
            strExtension = strExtension.ToLower();
            if (strExtension == "jpg" || strExtension == "jpeg" || strExtension == "png")
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.SetSource(stream);
                _currentImage = new WriteableBitmap(bitmapImage);
                _images.Clear();
                wbOriginalBitmapList.Clear();
                _images.Add(new ImageBO() { Id = Guid.NewGuid(), ImageSource = _currentImage });
                this.imgCurrentImage.Source = _currentImage;
                wbOriginalBitmapList.Add(_currentImage);
            }
            else if (strExtension == "tiff" || strExtension == "tif")
            {
                // LoadTif copies the stream into memory and makes each converted bitmap a page.
                LoadTif(stream);
            }
            else if (strExtension == "bmp")
            {
                LoadBitmap(stream);
            }
            else if (strExtension == "gif")
            {
                LoadGif(stream);
            }

            RectangleHide();
            this.lstBoxImages.ItemsSource = null;
            this.lstBoxImages.ItemsSource = _images;
            this.imgCurrentImage.Stretch = Stretch.Uniform;
            this.ResetScrollViewer();
            this.ResetZoom();
            this.SetSlider();

            // As in LoadImage, the undo list restarts with the loaded page as its only snapshot.
            this.wbUndoList.Clear();
            this.UndoBitmapSel = -1;
            AddUndoBitmap(_currentImage);
            bIsAddEffect = false;
            LoadImageEffect();
        }

        private void LoadTif(Stream stream)
        {
            // Copies from the stream's current position into memory and rewinds the copy, so the
            // reader starts at the first byte copied. The caller's stream is not closed here.
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;

            Tiff image = Tiff.ClientOpen("someArbitraryName", "r", ms, new TiffStream());
            IEnumerable<WriteableBitmap> bitmaps = TiffUtility.ConvertToWriteableBitmaps(image);
            _images.Clear();
            wbOriginalBitmapList.Clear();
            foreach (WriteableBitmap src in bitmaps)
            {
                _images.Add(new ImageBO() { Id = Guid.NewGuid(), ImageSource = src });
                wbOriginalBitmapList.Add(src);
            }
            _currentImage = bitmaps.FirstOrDefault();
            imgCurrentImage.Source = _currentImage;
        }

        public void RotateImage()
        {
            // Turns the shown page a quarter turn clockwise and stores the result back into the
            // page list. _currentRotationAngle counts 90, 180, 270, then 0. When it reaches 90,
            // the turn starts from the page's stored original; at 180, 270 and 0 it turns the
            // already turned image again. After a load, four turns bring the page back upright,
            // and the fifth restarts from the original.
            if (CheckifImageSelected())
            {
                // Any selection is dropped because its coordinates refer to the layout before the
                // turn.
                RectangleHide();
                m_IsDrawSelectionRect = false;
                this.ResetZoom();
                this.ResetScrollViewer();
                if (this._currentRotationAngle >= 270)
                {
                    this._currentRotationAngle = 0;
                }
                else
                {
                    this._currentRotationAngle += 90;
                }
                this.imgCurrentImage.Source = null;
                if (_currentRotationAngle == 90)
                {
                    _currentImage = wbOriginalBitmapList[wbOriginalBitmapListSel];
                }
                this._currentImage = this.Rotate(this._currentImage, this._currentRotationAngle);
                // The index is checked before writing because LoadStream does not reset it.
                if (iSelImageIndex >= 0 && iSelImageIndex < _images.Count())
                {
                    _images[iSelImageIndex].ImageSource = _currentImage;
                }
                this.imgCurrentImage.Source = this._currentImage;
                this.lstBoxImages.ItemsSource = null;
                this.lstBoxImages.ItemsSource = this._images;
                this.SetSlider();
                // Each turn is pushed as an undo snapshot.
                AddUndoBitmap(_currentImage);
            }
        }

        /// <summary>
        /// Resize the image based on width. It will be using width as ratio.
        /// </summary>
        public void ImageFitToWidth()
        {
            // Disabling the horizontal bar limits the image to the viewport width, and an
            // automatic vertical bar lets a tall result scroll.
            if (CheckifImageSelected())
            {
                RectangleHide();
                m_IsDrawSelectionRect = false;
                this.ResetZoom();
                this.svrCurrentImage.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                this.svrCurrentImage.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.imgCurrentImage.Stretch = Stretch.Uniform;
                this.SetSlider();
            }
        }
        /// <summary>
        /// Resize the image based on height, It will be using Height as ratio.
        /// </summary>
        public void ImageFitToHeight()
        {
            // The mirror of fitting to width: the vertical bar is disabled and the horizontal one
            // scrolls a wide result.
            if (CheckifImageSelected())
            {
                RectangleHide();
                m_IsDrawSelectionRect = false;
                this.ResetZoom();
                this.svrCurrentImage.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                this.svrCurrentImage.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.imgCurrentImage.Stretch = Stretch.Uniform;
                this.SetSlider();
            }
        }

        /// <summary>
        /// Resize to the actual size.
        /// </summary>
        public void ImageActualSize()
        {
            // Stretch.None draws one layout unit per pixel, and both bars scroll. Unlike the fit
            // commands, the selection rectangle is kept.
            if (CheckifImageSelected())
            {
                this.ResetZoom();
                this.svrCurrentImage.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.svrCurrentImage.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.imgCurrentImage.Stretch = Stretch.None;
                this.SetSlider();
            }
        }

        /// <summary>
        /// Zoom in and zoom out method. based on the percentage value
        /// </summary>
        /// <param name="zoomValue"></param>
        public void ImageZoomInOut(double zoomValue)
        {
            // Zoom is a percentage of pixel size, so 150 on a 1000 x 800 page sets the element to
            // 1500 x 1200. The locals shadow the fields of the same name, and the fields change
            // only when SizeChanged reports the new size.
            if (CheckifImageSelected())
            {
                RectangleHide();
                m_IsDrawSelectionRect = false;
                this.svrCurrentImage.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.svrCurrentImage.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.imgCurrentImage.Stretch = Stretch.Uniform;

                double imgNewWidth = _currentImage.PixelWidth * zoomValue / 100;
                double imgNewHeight = _currentImage.PixelHeight * zoomValue / 100;

                this.imgCurrentImage.Width = imgNewWidth;
                this.imgCurrentImage.Height = imgNewHeight;
            }
        }

        /// <summary>
        /// Save the current image as Tiff file
        /// </summary>
        /// <param name="imageCompression"></param>
        public void SavetoTiff(ImageCompression imageCompression)
        {
            // Writes the current page alone through the save dialog: None, LZW and JPEG as
            // four-sample RGB, and CCITTFAX3 through the fax writer.
            if (CheckifImageSelected())
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Tif Files(*.tif)|*.tif";
                saveFileDialog.DefaultExt = ".tif";
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    switch (imageCompression)
                    {
                        case ImageCompression.None:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    // A fresh byte copy is swapped to R, G, B, A below, so the
                                    // page bitmap keeps its own byte order.
                                    byte[] pixels = WriteableBitmapToByteArray(this._currentImage);
                                    outImage.SetField(TiffTag.IMAGEWIDTH, _currentImage.PixelWidth);
                                    outImage.SetField(TiffTag.IMAGELENGTH, _currentImage.PixelHeight);
                                    if (imageCompression == ImageCompression.None)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                    }
                                    else if (imageCompression == ImageCompression.LZW)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                    }
                                    else if (imageCompression == ImageCompression.JPEG)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                    }
                                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                    outImage.SetField(TiffTag.ROWSPERSTRIP, _currentImage.PixelHeight);
                                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                    int scanlineLength = pixels.Length / _currentImage.PixelHeight;
                                    ConvertSamples(pixels, _currentImage.PixelWidth, _currentImage.PixelHeight);
                                    int offsetToRow = 0;
                                    for (int i = 0; i < _currentImage.PixelHeight; i++)
                                    {
                                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                        offsetToRow += scanlineLength;
                                    }
                                    outImage.WriteDirectory();
                                }
                                fileStream.Close();
                                break;
                            }
                        // Same steps as the None case, with the LZW tag.
                        case ImageCompression.LZW:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    byte[] pixels = WriteableBitmapToByteArray(this._currentImage);
                                    outImage.SetField(TiffTag.IMAGEWIDTH, _currentImage.PixelWidth);
                                    outImage.SetField(TiffTag.IMAGELENGTH, _currentImage.PixelHeight);
                                    if (imageCompression == ImageCompression.None)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                    }
                                    else if (imageCompression == ImageCompression.LZW)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                    }
                                    else if (imageCompression == ImageCompression.JPEG)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                    }
                                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                    outImage.SetField(TiffTag.ROWSPERSTRIP, _currentImage.PixelHeight);
                                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                    int scanlineLength = pixels.Length / _currentImage.PixelHeight;
                                    ConvertSamples(pixels, _currentImage.PixelWidth, _currentImage.PixelHeight);
                                    int offsetToRow = 0;
                                    for (int i = 0; i < _currentImage.PixelHeight; i++)
                                    {
                                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                        offsetToRow += scanlineLength;
                                    }
                                    outImage.WriteDirectory();
                                }
                                fileStream.Close();
                                break;
                            }
                        // Same steps as the None case, with the JPEG tag.
                        case ImageCompression.JPEG:
                            {
                                Stream fileStream = saveFileDialog.OpenFile();

                                TiffStream tstif = new TiffStream();
                                using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                {
                                    byte[] pixels = WriteableBitmapToByteArray(this._currentImage);
                                    outImage.SetField(TiffTag.IMAGEWIDTH, _currentImage.PixelWidth);
                                    outImage.SetField(TiffTag.IMAGELENGTH, _currentImage.PixelHeight);
                                    if (imageCompression == ImageCompression.None)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                    }
                                    else if (imageCompression == ImageCompression.LZW)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                    }
                                    else if (imageCompression == ImageCompression.JPEG)
                                    {
                                        outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                    }
                                    outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                    outImage.SetField(TiffTag.ROWSPERSTRIP, _currentImage.PixelHeight);
                                    outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                    outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                    outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                    int scanlineLength = pixels.Length / _currentImage.PixelHeight;
                                    ConvertSamples(pixels, _currentImage.PixelWidth, _currentImage.PixelHeight);
                                    int offsetToRow = 0;
                                    for (int i = 0; i < _currentImage.PixelHeight; i++)
                                    {
                                        outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                        offsetToRow += scanlineLength;
                                    }
                                    outImage.WriteDirectory();
                                }
                                fileStream.Close();
                                break;
                            }

                        case ImageCompression.CCITTFAX3:
                            {
                                SavetoTiffCCITTFAX3Compression(saveFileDialog);
                                break;
                            }

                    }




                }
            }
        }

        #region  Pdf Solutions

        /// <summary>
        /// These metadata properties are copied into PdfSource.Info on each save, just before the
        /// page check.
        /// </summary>
        public string PdfTitle
        {
            get { return (string)GetValue(PdfTitleProperty); }
            set { SetValue(PdfTitleProperty, value); }
        }
        public static readonly DependencyProperty PdfTitleProperty =
    DependencyProperty.Register(
        "PdfTitle",
        typeof(string),
        typeof(ImageViewerControl),
        null);

        public string PdfSubject
        {
            get { return (string)GetValue(PdfSubjectProperty); }
            set { SetValue(PdfSubjectProperty, value); }
        }
        public static readonly DependencyProperty PdfSubjectProperty =
    DependencyProperty.Register(
        "PdfSubject",
        typeof(string),
        typeof(ImageViewerControl),
        null);

        public string PdfAuthor
        {
            get { return (string)GetValue(PdfAuthorProperty); }
            set { SetValue(PdfAuthorProperty, value); }
        }
        public static readonly DependencyProperty PdfAuthorProperty =
    DependencyProperty.Register(
        "PdfAuthor",
        typeof(string),
        typeof(ImageViewerControl),
        null);

        public string PdfKeywords
        {
            get { return (string)GetValue(PdfKeywordsProperty); }
            set { SetValue(PdfKeywordsProperty, value); }
        }
        public static readonly DependencyProperty PdfKeywordsProperty =
    DependencyProperty.Register(
        "PdfKeywords",
        typeof(string),
        typeof(ImageViewerControl),
        null);

        public string PdfProducer
        {
            get { return (string)GetValue(PdfProducerProperty); }
            set { SetValue(PdfProducerProperty, value); }
        }
        public static readonly DependencyProperty PdfProducerProperty =
    DependencyProperty.Register(
        "PdfProducer",
        typeof(string),
        typeof(ImageViewerControl),
        null);

        public string PdfCreator
        {
            get { return (string)GetValue(PdfCreatorProperty); }
            set { SetValue(PdfCreatorProperty, value); }
        }
        public static readonly DependencyProperty PdfCreatorProperty =
    DependencyProperty.Register(
        "PdfCreator",
        typeof(string),
        typeof(ImageViewerControl),
        null);

        public DateTime PdfCreationDate
        {
            get { return (DateTime)GetValue(PdfCreationDateProperty); }
            set { SetValue(PdfCreationDateProperty, value); }
        }
        public static readonly DependencyProperty PdfCreationDateProperty =
    DependencyProperty.Register(
        "PdfCreationDate",
        typeof(DateTime),
        typeof(ImageViewerControl),
        null);

        public void EffectForFullImage()
        {
            // Rebuilds the effects object over the whole page, which ends any region choice.
            // Without a page it does nothing.
            if (_currentImage == null)
            {
                return;
            }
            LoadImageEffect();
        }
        private void LoadImageEffect()
        {
            // Builds the effects object for _currentImage, records the page's pixel size for
            // buttonUp's scaling, clears any region and enables the effect methods. _currentImage
            // must not be null here.
            imageEffects = new ImageEffects(_currentImage);
            imageEffects.SetKey(7755);
            imageEffects.SetChoose(_currentImage, 0, 0);
            imgSourceWidth = _currentImage.PixelWidth;
            imgSourceHeight = _currentImage.PixelHeight;
            isChoose = false;
            isShow = true;
        }

        public void SavetoPdf(Stream stream)
        {
            // Adds the current page as a JPEG-encoded PDF page, then writes the whole document to
            // the stream. Pages added earlier by the other PDF methods are written with it.
            if (_currentImage == null)
            {
                return;
            }
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            // The encoder returns Base64 text, which is decoded back into the JPEG bytes the PDF
            // image reader takes.
            string strBase64Data = encoder.EncodeToString(_currentImage);
            byte[] buffer = Convert.FromBase64String(strBase64Data);

            SavetoPdfFromBitmap(PdfSource, buffer);

            CreatePdf(stream);
        }

        private void SavetoPdfFromBitmap(PdfDocument document, byte[] b)
        {


            // Appends a page whose width and height equal the image's pixel size in Presentation
            // units, and draws the image at the top-left corner. A 640 x 480 image gives a 640 x
            // 480 page.
            MemoryStream ms = new MemoryStream(b);

            PdfPage page = document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);
            XImage img = XImage.FromStream(ms);
            XUnit width = new XUnit(img.PixelWidth, XGraphicsUnit.Presentation);
            XUnit height = new XUnit(img.PixelHeight, XGraphicsUnit.Presentation);
            page.Width = width;
            page.Height = height;
            System.Windows.Point point = new System.Windows.Point(0, 0);
            gfx.DrawImage(img, point);
            ms.Close();
        }

        public void SavetoMultiPagePdfEx()
        {
            // Appends every page to PdfSource without saving. A later save writes these pages
            // together with any others added before it.
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            for (int i = 0; i < this._images.Count(); i++)
            {
                string strBase64Data = encoder.EncodeToString(_images[i].ImageSource);
                byte[] buffer = Convert.FromBase64String(strBase64Data);

                SavetoPdfFromBitmap(PdfSource, buffer);
            }
        }

        public void SavetoMultiPagePdf(Stream stream)
        {
            // Appends every page, then writes the document to the stream and starts a new one.
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            for (int i = 0; i < this._images.Count(); i++)
            {
                string strBase64Data = encoder.EncodeToString(_images[i].ImageSource);
                byte[] buffer = Convert.FromBase64String(strBase64Data);

                SavetoPdfFromBitmap(PdfSource, buffer);
            }
            CreatePdf(stream);
        }

        public void PDFAddText(string strText, FontFamily fontfamily, int iFontSize, Color BgColor, Color FontColor, System.Windows.Point TextPos, int PageWidth, int PageHeight)
        {
            // Appends a page filled with BgColor at PageWidth x PageHeight and writes strText on
            // it. The background is embedded as a JPEG image whose size sets the page size.
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            WriteableBitmap wb = SetBgColor(PageWidth, PageHeight, BgColor);
            string strBase64Data = encoder.EncodeToString(wb);
            byte[] buffer = Convert.FromBase64String(strBase64Data);
            MemoryStream ms = new MemoryStream(buffer);

            PdfPage page = PdfSource.AddPage();
            XImage img = XImage.FromStream(ms);
            AddPageToDocument(page, strText, TextPos, FontColor, fontfamily, iFontSize, img);

            ms.Close();
        }


        public void PDFAddImage(WriteableBitmap wbitmap, System.Windows.Point ImagePos, int iImageWidth, int iImageHeight, int iPageWidth, int iPageHeight)
        {
            // The page grows to hold the image: an 800 x 600 image on a requested 600 x 800 page
            // makes an 800 x 800 page. The image is scaled to the given size and drawn at
            // ImagePos. The page is only added, not saved.
            if (iImageWidth > iPageWidth)
            {
                iPageWidth = iImageWidth;
            }
            if (iImageHeight > iPageHeight)
            {
                iPageHeight = iImageHeight;
            }

            WriteableBitmap sizedBitmap = ChangeBitmapSize(wbitmap, iImageWidth, iImageHeight);

            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            string strBase64Data = encoder.EncodeToString(sizedBitmap);
            byte[] buffer = Convert.FromBase64String(strBase64Data);
            MemoryStream ms = new MemoryStream(buffer);

            PdfPage page = PdfSource.AddPage();
            XImage img = XImage.FromStream(ms);
            AddImagePageToDocument(page, ImagePos, img, iPageWidth, iPageHeight);

            ms.Close();
        }
        private void AddImagePageToDocument(PdfPage page, System.Windows.Point point, XImage img, int iPageWidth, int iPageHeight)
        {
            // Sizes the page to the given width and height and draws the image at point, with both
            // measured in Presentation units.
            XGraphics gfx = XGraphics.FromPdfPage(page);


            XUnit width = new XUnit(iPageWidth, XGraphicsUnit.Presentation);
            XUnit height = new XUnit(iPageHeight, XGraphicsUnit.Presentation);


            page.Width = width;
            page.Height = height;

            XUnit pointX = new XUnit(point.X, XGraphicsUnit.Presentation);
            XUnit pointY = new XUnit(point.Y, XGraphicsUnit.Presentation);
            XPoint point2 = new XPoint((double)pointX, (double)pointY);
            gfx.DrawImage(img, point2);

        }
        private void AddPageToDocument(PdfPage page, string strText, System.Windows.Point Point, Color FontColor, FontFamily fontfamily, int iFontSize, XImage img)
        {
            // Sizes the page to the background image and draws that image at the origin, then
            // splits strText on newline characters and draws each line in FontColor over it.
            XGraphics gfx = XGraphics.FromPdfPage(page);

            XUnit width = new XUnit(img.PixelWidth, XGraphicsUnit.Presentation);
            XUnit height = new XUnit(img.PixelHeight, XGraphicsUnit.Presentation);

            page.Width = width;
            page.Height = height;
            System.Windows.Point point = new System.Windows.Point(0, 0);
            gfx.DrawImage(img, point);

            XUnit pointX = new XUnit(Point.X, XGraphicsUnit.Presentation);
            // The first line is moved down by one font size, and each later line steps by the font
            // size plus 5. At size 12 with TextPos (10, 20), lines land at y 32, 49 and 66.
            XUnit pointY = new XUnit(Point.Y + iFontSize, XGraphicsUnit.Presentation);
            XPoint position = new XPoint((double)pointX, (double)pointY);
            XSolidBrush brush = new XSolidBrush(new XColor() { A = FontColor.A, B = FontColor.B, G = FontColor.G, R = FontColor.R });


            int len = strText.Length;
            string line = "";
            // strText needs at least one character, because the last character is read at index
            // len - 1. A trailing newline adds no empty last line, so "a\nb\n" and "a\nb" both
            // draw two lines. A carriage return before a newline stays in its line.
            string Ending = strText.Substring(len - 1, 1);
            for (int i = 0; i < len; i++)
            {
                string character = strText.Substring(i, 1);
                if (character == "\n")
                {
                    strTextList.Add(line);
                    line = "";
                    continue;
                }
                line = line + character;
            }
            if (Ending != "\n")
            {
                strTextList.Add(line);
            }

            int lineCount = strTextList.Count;

            for (int i = 0; i < lineCount; i++)
            {
                // A new XFont is built for each line from the family's ToString() and the size.
                gfx.DrawString(strTextList[i], new XFont(fontfamily.ToString(), iFontSize), brush, new XPoint(position.X, position.Y + (iFontSize + 5) * i));
            }
            // strTextList is a shared field, so it is emptied after drawing, ready for the next
            // call.
            strTextList.Clear();
        }

        private void AddPageToDocument(PdfPage page, System.Windows.Point point, XImage img, int iPageWidth, int iPageHeight)
        {
            // Image-only overload used by PdfInsertImage: it sizes the page to iPageWidth x
            // iPageHeight and draws img at point.
            XGraphics gfx = XGraphics.FromPdfPage(page);


            XUnit width = new XUnit(iPageWidth, XGraphicsUnit.Presentation);
            XUnit height = new XUnit(iPageHeight, XGraphicsUnit.Presentation);


            page.Width = width;
            page.Height = height;

            XUnit pointX = new XUnit(point.X, XGraphicsUnit.Presentation);
            XUnit pointY = new XUnit(point.Y, XGraphicsUnit.Presentation);
            XPoint point2 = new XPoint((double)pointX, (double)pointY);
            gfx.DrawImage(img, point2);
        }
        private WriteableBitmap SetBgColor(int PageWidth, int PageHeight, Color BgColor)
        {
            // Renders a filled Rectangle of the page size into a bitmap, which gives a solid
            // background image for the text pages.
            SolidColorBrush brush = new SolidColorBrush(BgColor);
            Rectangle rectangle = new Rectangle();
            rectangle.Width = PageWidth;
            rectangle.Height = PageHeight;
            rectangle.Fill = brush;
            WriteableBitmap background = new WriteableBitmap(rectangle, null);
            background.Invalidate();
            return background;
        }

        public void PDFCreateFile(Stream stream)
        {
            // Same yyyyMMdd cutoff check as LoadStream. Past it, the method returns and leaves the
            // document as it is.
            DateTime dt1 = DateTime.Today;
            string year = dt1.Year.ToString();
            string month = dt1.Month.ToString();
            string day = dt1.Day.ToString();

            if (month.Length == 1)
            {
                month = "0" + month;
            }
            if (day.Length == 1)
            {
                day = "0" + day;
            }

            string str = year + month + day;
            Int32 int1 = System.Convert.ToInt32(str);

            if (int1 > 20140330)
            {
                return;
            }


            PdfSource.Info.Title = PdfTitle;
            PdfSource.Info.Creator = PdfCreator;
            PdfSource.Info.Keywords = PdfKeywords;
            PdfSource.Info.Subject = PdfSubject;
            PdfSource.Info.Author = PdfAuthor;
            PdfSource.Info.Producer = PdfProducer;
            PdfSource.Info.CreationDate = PdfCreationDate;
            // Metadata is set before this check, so a document with no pages keeps it but nothing
            // is written, and the document is not replaced.
            if (PdfSource.PageCount <= 0)
            {
                return;
            }
            // After the save the document is closed and replaced, so the next PDF method starts a
            // new file.
            PdfSource.Key = 5991;
            PdfSource.Save(stream);
            PdfSource.Close();

            PdfSource = new PdfDocument();
            strTextList.Clear();
        }

        private void CreatePdf()
        {
            // Dialog-based variant of the save. The document is closed and replaced even when the
            // dialog is cancelled, so its pages are dropped in that case.
            PdfSource.Info.Title = PdfTitle;
            PdfSource.Info.Creator = PdfCreator;
            PdfSource.Info.Keywords = PdfKeywords;
            PdfSource.Info.Subject = PdfSubject;
            PdfSource.Info.Author = PdfAuthor;
            PdfSource.Info.Producer = PdfProducer;
            PdfSource.Info.CreationDate = PdfCreationDate;
            if (PdfSource.PageCount <= 0)
            {
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Pdf File(*.pdf)|*.pdf";
            if (saveFileDialog.ShowDialog() == true)
            {
                Stream stream = saveFileDialog.OpenFile();


                PdfSource.Key = 5991;
                PdfSource.Save(stream);
                stream.Close();
            }
            PdfSource.Close();

            PdfSource = new PdfDocument();
            strTextList.Clear();
        }

        public void PdfInsertText(int iPageNo, string strText, FontFamily fontfamily, int iFontSize, Color BgColor, Color FontColor, System.Windows.Point TextPos, int iPageWidth, int iPageHeight)
        {
            // Needs at least one page already. The new page goes in at index iPageNo, and values
            // from 0 up to PageCount pass the check.
            if (PdfSource.PageCount <= 0)
            {
                return;
            }

            if (iPageNo > PdfSource.PageCount || iPageNo < 0)
            {
                return;
            }

            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            WriteableBitmap wb = SetBgColor(iPageWidth, iPageHeight, BgColor);
            string strBase64Data = encoder.EncodeToString(wb);
            byte[] buffer = Convert.FromBase64String(strBase64Data);
            MemoryStream ms = new MemoryStream(buffer);

            PdfPage page = PdfSource.InsertPage(iPageNo);
            XImage img = XImage.FromStream(ms);
            AddPageToDocument(page, strText, TextPos, FontColor, fontfamily, iFontSize, img);

            ms.Close();
        }

        public void PdfInsertImage(int iPageNo, WriteableBitmap wbitmap, System.Windows.Point ImagePos, int iImageWidth, int iImageHeight, int iPageWidth, int iPageHeight)
        {
            // Unlike PDFAddImage, the page is not enlarged to fit the image; iPageWidth x
            // iPageHeight is used as given.
            if (PdfSource.PageCount <= 0)
            {
                return;
            }

            if (iPageNo > PdfSource.PageCount || iPageNo < 0)
            {
                return;
            }

            WriteableBitmap sizedBitmap = ChangeBitmapSize(wbitmap, iImageWidth, iImageHeight);

            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            string strBase64Data = encoder.EncodeToString(sizedBitmap);
            byte[] buffer = Convert.FromBase64String(strBase64Data);
            MemoryStream ms = new MemoryStream(buffer);

            PdfPage page = PdfSource.InsertPage(iPageNo);
            XImage img = XImage.FromStream(ms);
            AddPageToDocument(page, ImagePos, img, iPageWidth, iPageHeight);

            ms.Close();
        }

        public void SaveBySizeMultiPagePdf(Stream stream, int iPageWidth, int iPageHeight)
        {
            // Every page is scaled to exactly iPageWidth x iPageHeight before encoding, so all PDF
            // pages share that size. ChangeImageSize also leaves the last one in
            // _currentBySizeImage.
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            for (int i = 0; i < this._images.Count(); i++)
            {
                WriteableBitmap sizedBitmap = ChangeImageSize(_images[i].ImageSource, iPageWidth, iPageHeight);
                string strBase64Data = encoder.EncodeToString(sizedBitmap);
                byte[] buffer = Convert.FromBase64String(strBase64Data);

                SavetoPdfFromBitmap(PdfSource, buffer);
            }
            CreatePdf(stream);
        }

        public void CropToPdf(Stream stream)
        {
            // Uses wbSelectBitmap, which must be set. A copy of it also replaces _currentImage
            // before it is written as a PDF page.
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();


            _currentImage = new WriteableBitmap(wbSelectBitmap);
            _currentImage.Invalidate();

            string strBase64Data = encoder.EncodeToString(_currentImage);
            byte[] buffer = Convert.FromBase64String(strBase64Data);

            SavetoPdfFromBitmap(PdfSource, buffer);

            CreatePdf(stream);
        }

        public void CropToMultiPagePdf(Stream stream)
        {
            // Cuts the same shown-space region out of every page, scaled to each page's size, and
            // writes each cut as a PDF page.
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            for (int i = 0; i < this._images.Count(); i++)
            {
                WriteableBitmap sizedBitmap = GetSelectRectWriteableBitmap(_images[i].ImageSource);
                string strBase64Data = encoder.EncodeToString(sizedBitmap);
                byte[] buffer = Convert.FromBase64String(strBase64Data);

                SavetoPdfFromBitmap(PdfSource, buffer);
            }
            CreatePdf(stream);

        }

        public void SaveBySizePdf(Stream stream, int iPageWidth, int iPageHeight)
        {
            // Scales the current page to the given size, writes it as one PDF page and saves the
            // document.
            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            WriteableBitmap sizedBitmap = ChangeImageSize(_currentImage, iPageWidth, iPageHeight);
            string strBase64Data = encoder.EncodeToString(sizedBitmap);
            byte[] buffer = Convert.FromBase64String(strBase64Data);

            SavetoPdfFromBitmap(PdfSource, buffer);

            CreatePdf(stream);
        }

        private void CreatePdf(Stream stream)
        {
            // Shared tail of the stream-based PDF saves: set metadata, then save, close and start
            // a new document. With no pages it returns without writing.
            PdfSource.Info.Title = PdfTitle;
            PdfSource.Info.Creator = PdfCreator;
            PdfSource.Info.Keywords = PdfKeywords;
            PdfSource.Info.Subject = PdfSubject;
            PdfSource.Info.Author = PdfAuthor;
            PdfSource.Info.Producer = PdfProducer;
            PdfSource.Info.CreationDate = PdfCreationDate;
            if (PdfSource.PageCount <= 0)
            {
                return;
            }

            PdfSource.Key = 5991;
            PdfSource.Save(stream);
            PdfSource.Close();
            PdfSource = new PdfDocument();
            strTextList.Clear();
        }

        private WriteableBitmap ChangeBitmapSize(WriteableBitmap bitmap, int Width, int Height)
        {
            // Same rendering as ChangeImageSize, but _currentBySizeImage is left alone. The PDF
            // image methods use this one.
            Image image = new Image();
            image.Source = bitmap;
            image.Width = Width;
            image.Height = Height;

            WriteableBitmap sizedBitmap = new WriteableBitmap(Width, Height);

            sizedBitmap.Render(image, null);

            sizedBitmap.Invalidate();

            return sizedBitmap;
        }

        private void AddPageToDocumentEx(XGraphics gfx, string strText, System.Windows.Point Point, Color FontColor, FontFamily fontfamily, int iFontSize, XImage img)
        {
            // Text part of the combined image-and-text pages. It draws on an existing XGraphics
            // instead of sizing a page, with the same line layout and one-character minimum as
            // AddPageToDocument.
            XUnit pointX = new XUnit(Point.X, XGraphicsUnit.Presentation);
            XUnit pointY = new XUnit(Point.Y + iFontSize, XGraphicsUnit.Presentation);
            XPoint position = new XPoint((double)pointX, (double)pointY);
            XSolidBrush brush = new XSolidBrush(new XColor() { A = FontColor.A, B = FontColor.B, G = FontColor.G, R = FontColor.R });

            int len = strText.Length;
            string line = "";
            string Ending = strText.Substring(len - 1, 1);
            for (int i = 0; i < len; i++)
            {
                string character = strText.Substring(i, 1);
                if (character == "\n")
                {
                    strTextList.Add(line);
                    line = "";
                    continue;
                }
                line = line + character;
            }
            if (Ending != "\n")
            {
                strTextList.Add(line);
            }

            int lineCount = strTextList.Count;

            for (int i = 0; i < lineCount; i++)
            {
                gfx.DrawString(strTextList[i], new XFont(fontfamily.ToString(), iFontSize), brush, new XPoint(position.X, position.Y + (iFontSize + 5) * i));
            }
            strTextList.Clear();
        }

        private void AddImagePageToDocumentEx(XGraphics gfx, System.Windows.Point point, XImage img)
        {
            // Draws the image at the given point on an existing XGraphics, leaving the page size
            // to the caller.
            XUnit pointX = new XUnit(point.X, XGraphicsUnit.Presentation);
            XUnit pointY = new XUnit(point.Y, XGraphicsUnit.Presentation);
            XPoint point2 = new XPoint((double)pointX, (double)pointY);
            gfx.DrawImage(img, point2);
        }

        public void PDFAddImageAndText(WriteableBitmap wbitmap, System.Windows.Point ImagePos, int iImageWidth, int iImageHeight, string strText, FontFamily fontfamily, int iFontSize, Color FontColor, System.Windows.Point TextPos, int iPageWidth, int iPageHeight)
        {
            // Adds a page large enough for the image, then draws the image first and the text
            // after it on the same XGraphics, so the text lies over the image.
            if (iImageWidth > iPageWidth)
            {
                iPageWidth = iImageWidth;
            }
            if (iImageHeight > iPageHeight)
            {
                iPageHeight = iImageHeight;
            }

            WriteableBitmap sizedBitmap = ChangeBitmapSize(wbitmap, iImageWidth, iImageHeight);

            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            string strBase64Data = encoder.EncodeToString(sizedBitmap);
            byte[] buffer = Convert.FromBase64String(strBase64Data);
            MemoryStream ms = new MemoryStream(buffer);

            PdfPage page = PdfSource.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);
            XImage img = XImage.FromStream(ms);
            XUnit width = new XUnit(iPageWidth, XGraphicsUnit.Presentation);
            XUnit height = new XUnit(iPageHeight, XGraphicsUnit.Presentation);
            page.Width = width;
            page.Height = height;
            AddImagePageToDocumentEx(gfx, ImagePos, img);
            AddPageToDocumentEx(gfx, strText, TextPos, FontColor, fontfamily, iFontSize, img);

            ms.Close();
        }

        public void PDFInsertImageAndText(int iPageNo, WriteableBitmap wbitmap, System.Windows.Point ImagePos, int iImageWidth, int iImageHeight, string strText, FontFamily fontfamily, int iFontSize, Color FontColor, System.Windows.Point TextPos, int iPageWidth, int iPageHeight)
        {
            // Same as PDFAddImageAndText, but the page is inserted at iPageNo. It needs at least
            // one existing page and an index from 0 to PageCount.
            if (PdfSource.PageCount <= 0 || iPageNo > PdfSource.PageCount || iPageNo < 0)
            {
                return;
            }
            if (iImageWidth > iPageWidth)
            {
                iPageWidth = iImageWidth;
            }
            if (iImageHeight > iPageHeight)
            {
                iPageHeight = iImageHeight;
            }

            WriteableBitmap sizedBitmap = ChangeBitmapSize(wbitmap, iImageWidth, iImageHeight);

            AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
            string strBase64Data = encoder.EncodeToString(sizedBitmap);
            byte[] buffer = Convert.FromBase64String(strBase64Data);
            MemoryStream ms = new MemoryStream(buffer);

            PdfPage page = PdfSource.InsertPage(iPageNo);
            XGraphics gfx = XGraphics.FromPdfPage(page);
            XImage img = XImage.FromStream(ms);
            XUnit width = new XUnit(iPageWidth, XGraphicsUnit.Presentation);
            XUnit height = new XUnit(iPageHeight, XGraphicsUnit.Presentation);
            page.Width = width;
            page.Height = height;
            AddImagePageToDocumentEx(gfx, ImagePos, img);
            AddPageToDocumentEx(gfx, strText, TextPos, FontColor, fontfamily, iFontSize, img);

            ms.Close();
        }

        #endregion


        public void SaveBySizeMultiPageTiff(ImageCompression imageCompression, int Width, int Height)
        {
            // Sets the resize flag and size around the helper call so every page is scaled to
            // Width x Height. The flag is cleared afterwards, even if the helper returned early.
            if (CheckifImageSelected())
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Tif Files(*.tif)|*.tif";
                saveFileDialog.DefaultExt = ".tif";
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    m_bSaveMultiPageTiffBySize = true;
                    m_iSaveMultiPageBySizeWidth = Width;
                    m_iSaveMultiPageBySizeHeight = Height;
                    switch (imageCompression)
                    {
                        case ImageCompression.None:
                            {
                                SavetoMultiPageTiffNOCompression(saveFileDialog);
                                break;
                            }
                        case ImageCompression.LZW:
                            {
                                SavetoMultiPageTiffLZWCompression(saveFileDialog);
                                break;
                            }
                        case ImageCompression.JPEG:
                            {
                                SavetoMultiPageTiffJPEGCompression(saveFileDialog);
                                break;
                            }
                        case ImageCompression.CCITTFAX3:
                            {
                                SavetoMultiPageTiffCCITTFAX3Compression(saveFileDialog);
                                break;
                            }
                    }
                    m_bSaveMultiPageTiffBySize = false;
                }
            }

        }
        public void CropToMultiPageTiff(ImageCompression imageCompression)
        {
            // Sets the crop flag around the helper call so every page is cut to the selection. The
            // flag is cleared afterwards, even if the helper returned early.
            if (CheckifImageSelected())
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Tif Files(*.tif)|*.tif";
                saveFileDialog.DefaultExt = ".tif";
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    m_bCropToMultiPageTiff = true;
                    switch (imageCompression)
                    {
                        case ImageCompression.None:
                            {
                                SavetoMultiPageTiffNOCompression(saveFileDialog);
                                break;
                            }
                        case ImageCompression.LZW:
                            {
                                SavetoMultiPageTiffLZWCompression(saveFileDialog);
                                break;
                            }
                        case ImageCompression.JPEG:
                            {
                                SavetoMultiPageTiffJPEGCompression(saveFileDialog);
                                break;
                            }
                        case ImageCompression.CCITTFAX3:
                            {
                                SavetoMultiPageTiffCCITTFAX3Compression(saveFileDialog);
                                break;
                            }
                    }
                    m_bCropToMultiPageTiff = false;
                }
            }
        }

        private void imgCurrentImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a rectangle at the press point, kept in two frames: LayoutRoot coordinates to
            // place rectSelection, and image coordinates to cut pixels. buttonDown runs even when
            // selection is off or the pointer has left mid-drag.
            if (UseSelRectangle && m_bEnterImageRect)
            {
                ImageLeftDownX = e.GetPosition(LayoutRoot).X;
                ImageLeftDownY = e.GetPosition(LayoutRoot).Y;

                bImageLeftDown = true;
                // A new press starts a new rectangle, so a click without a drag has none.
                rectSelection.Width = 0;
                rectSelection.Height = 0;
                RectCapLeft = e.GetPosition(imgCurrentImage).X;
                RectCapTop = e.GetPosition(imgCurrentImage).Y;

                m_dOriginalBLeftDownPointX = e.GetPosition(imgCurrentImage).X;
                m_dOriginalBLeftDownPointY = e.GetPosition(imgCurrentImage).Y;
                // Arms the release handlers to cut wbSelectBitmap.
                bLeftup = true;
                rectSelection.Visibility = Visibility.Visible;
            }
            buttonDown(e);
        }

        private void imgCurrentImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Cuts the selection if a drag was armed and ends the drag. The cut happens before
            // buttonUp, which then picks the effects region from the same rectangle.
            if (UseSelRectangle)
            {
                if (bLeftup)
                {
                    GetSelectRectWriteBitmap();
                }

                bImageLeftDown = false;
                bLeftup = false;
            }

            if (!m_bEnterImageRect)
            {
                m_bEnterImageRect = true;
            }
            buttonUp();
        }
        private void imgCurrentImage_MouseMove(object sender, MouseEventArgs e)
        {
            // Resizes the rectangle only between a press on the image and a release.
            if (UseSelRectangle)
            {
                if (bImageLeftDown)
                {
                    CaptureSelectRect(e);
                }
            }
        }
        private void CaptureSelectRect(MouseEventArgs e)
        {
            // Resizes rectSelection from the press point to the pointer in any direction. Its
            // margin holds the top-left corner and its size the absolute differences. Dragging in
            // layout coordinates from (300, 200) to (250, 260) gives a corner at (250 -
            // ListBoxWidth, 200) and a 50 x 60 rectangle.
            if (UseSelRectangle)
            {
                double MouseMoveX;
                MouseMoveX = e.GetPosition(LayoutRoot).X;

                double MouseMoveY;
                MouseMoveY = e.GetPosition(LayoutRoot).Y;

                double MouseMoveImageX = e.GetPosition(imgCurrentImage).X;
                double MouseMoveImageY=  e.GetPosition(imgCurrentImage).Y;

                if (MouseMoveX >= ImageLeftDownX)
                {
                    double width = Math.Abs(MouseMoveX - ImageLeftDownX);
                    double height = 0;
                    if (MouseMoveY >= ImageLeftDownY)
                    {
                        rectSelection.Margin = new Thickness(ImageLeftDownX - ListBoxWidth, ImageLeftDownY, 0, 0);
                        height = Math.Abs(MouseMoveY - ImageLeftDownY);
                    }
                    else
                    {
                        rectSelection.Margin = new Thickness(ImageLeftDownX - ListBoxWidth, MouseMoveY, 0, 0);
                        height = Math.Abs(ImageLeftDownY - MouseMoveY);
                    }
                    rectSelection.Width = width;
                    rectSelection.Height = height;
                }
                else
                {
                    double width = Math.Abs(ImageLeftDownX - MouseMoveX);
                    double height = 0;
                    if (MouseMoveY >= ImageLeftDownY)
                    {
                        rectSelection.Margin = new Thickness(MouseMoveX - ListBoxWidth, ImageLeftDownY, 0, 0);
                        height = Math.Abs(MouseMoveY - ImageLeftDownY);
                    }
                    else
                    {
                        rectSelection.Margin = new Thickness(MouseMoveX - ListBoxWidth, MouseMoveY, 0, 0);
                        height = Math.Abs(ImageLeftDownY - MouseMoveY);
                    }
                    rectSelection.Width = width;
                    rectSelection.Height = height;

                }
                // Kept in fields so the cut-out methods can scale the size after the drag ends.
                RectWidth = rectSelection.Width;
                RectHeight = rectSelection.Height;
                // The image-space corner: with the pointer left of and below the press, the press
                // Y is kept; with the pointer left of and above, both pointer values are taken.
                if (MouseMoveImageX <= m_dOriginalBLeftDownPointX && MouseMoveImageY >= m_dOriginalBLeftDownPointY)
                {
                    RectCapLeft = MouseMoveImageX;
                    RectCapTop = m_dOriginalBLeftDownPointY;
                }
                else if (MouseMoveImageX < m_dOriginalBLeftDownPointX && MouseMoveImageY < m_dOriginalBLeftDownPointY)
                {
                    RectCapLeft = MouseMoveImageX;
                    RectCapTop = MouseMoveImageY;
                }
                else
                {
                    // In the remaining directions each edge is the nearer of the press point and
                    // the pointer, so it never moves right or down past the press point.
                    RectCapLeft = Math.Min(m_dOriginalBLeftDownPointX, MouseMoveImageX);
                    RectCapTop = Math.Min(m_dOriginalBLeftDownPointY, MouseMoveImageY);
                }
            }
        }

        private void rectSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release over the rectangle itself arrives here and does the same work as the
            // image's release handler.
            if (UseSelRectangle)
            {
                if (bLeftup)
                {
                    GetSelectRectWriteBitmap();
                }
                bImageLeftDown = false;
                bLeftup = false;
            }

            if (!m_bEnterImageRect)
            {
                m_bEnterImageRect = true;
            }
            buttonUp();
        }

        private void LayoutRoot_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release elsewhere in the layout finishes the cut-out but does not call buttonUp,
            // so no effects region is chosen.
            if (UseSelRectangle)
            {
                if (bLeftup)
                {
                    GetSelectRectWriteBitmap();
                }
                bImageLeftDown = false;
                bLeftup = false;
            }
        }

        /// <summary>
        /// 获取图像选择区
        /// </summary>
        private void GetSelectRectWriteBitmap()
        {
            if (UseSelRectangle)
            {
                if (bLeftup)
                {
                    // With no layout size there is no scale, so nothing is cut and the previous
                    // wbSelectBitmap stays.
                    if (ImageWidth <= 0 || ImageHeight <= 0)
                    {
                        return;
                    }
                    // Scale is pixel size over shown size. Convert.ToInt32 rounds to nearest, with
                    // ties to even. A 1000-pixel page shown at 400 scales by 2.5, so a 30-unit
                    // width becomes 75 and a corner at 5 becomes 12.5, rounded to 12.
                    double scaleX = _currentImage.PixelWidth / ImageWidth;
                    double scaleY = _currentImage.PixelHeight / ImageHeight;

                    int newWidth = Convert.ToInt32(RectWidth * scaleX);
                    int newHeight = Convert.ToInt32(RectHeight * scaleY);
                    int nx = Convert.ToInt32(RectCapLeft * scaleX);
                    int ny = Convert.ToInt32(RectCapTop * scaleY);

                    // A region that reaches or runs past the right or bottom edge is cut at it. The
                    // bitmap is allocated before the bounds check, so a corner left of or above
                    // the image leaves an empty bitmap in wbSelectBitmap.
                    newWidth = Math.Min(newWidth, _currentImage.PixelWidth - nx);
                    newHeight = Math.Min(newHeight, _currentImage.PixelHeight - ny);
                    wbSelectBitmap = new WriteableBitmap(newWidth, newHeight);

                    int sourceWidth = _currentImage.PixelWidth;
                    int sourceHeight = _currentImage.PixelHeight;


                    if (nx < 0 || ny < 0 || newHeight + ny > sourceHeight || newWidth + nx > sourceWidth)
                    {
                        return;
                    }

                    // Pixels is a row-major int array, so source pixel (x, y) sits at y * width +
                    // x and lands at (x - nx, y - ny) in the cut-out.
                    for (int i = ny; i < newHeight + ny; i++)
                    {
                        for (int j = nx; j < newWidth + nx; j++)
                        {
                            wbSelectBitmap.Pixels[((i - ny) * newWidth) + (j - nx)] = _currentImage.Pixels[(i * sourceWidth) + j];
                        }
                    }
                    wbSelectBitmap.Invalidate();
                }
            }
        }

        /// <summary>
        /// Cuts the same display-space region out of any page, scaled by that page's own size
        /// against the shown size. Pages of other sizes get the matching share of their area, cut
        /// at the page's right and bottom edges; it returns null only when no layout size is known.
        /// </summary>
        private WriteableBitmap GetSelectRectWriteableBitmap(WriteableBitmap bitmap)
        {
            if (ImageWidth <= 0 || ImageHeight <= 0)
            {
                return null;
            }
            // Each page is scaled by its own pixel size against the shown size. With the view 500
            // wide, a 2000-pixel page scales by 4 and a 1000-pixel page by 2.
            double scaleX = bitmap.PixelWidth / ImageWidth;
            double scaleY = bitmap.PixelHeight / ImageHeight;

            int newWidth = Convert.ToInt32(RectWidth * scaleX);
            int newHeight = Convert.ToInt32(RectHeight * scaleY);
            int nx = Convert.ToInt32(RectCapLeft * scaleX);
            int ny = Convert.ToInt32(RectCapTop * scaleY);
            // A region that reaches or runs past the page's right or bottom edge is cut at it.
            newWidth = Math.Min(newWidth, bitmap.PixelWidth - nx);
            newHeight = Math.Min(newHeight, bitmap.PixelHeight - ny);

            WriteableBitmap selection = new WriteableBitmap(newWidth, newHeight);

            int sourceWidth = bitmap.PixelWidth;

            for (int i = ny; i < newHeight + ny; i++)
            {
                for (int j = nx; j < newWidth + nx; j++)
                {
                    selection.Pixels[((i - ny) * newWidth) + (j - nx)] = bitmap.Pixels[(i * sourceWidth) + j];
                }
            }
            selection.Invalidate();

            return selection;
        }
        private void imgCurrentImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Records the shown size for selection scaling, then sizeChanged rebuilds the effects
            // object for the new size.
            ImageWidth = e.NewSize.Width;
            ImageHeight = e.NewSize.Height;
            sizeChanged(e);
        }

        private void ImageRegion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press anywhere in the ImageRegion element arms the release handlers, even outside
            // the image itself.
            if (UseSelRectangle)
            {
                bLeftup = true;
            }

        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void svrCurrentImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the press X relative to the scroll viewer in the same field the image press
            // writes.
            ImageLeftDownX = e.GetPosition(svrCurrentImage).X;
        }
        private void ShowCaptureRect(double Width, double Height, double offsetX, double offsetY)
        {

        }

        private void rectSelection_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void lstBoxImages_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Records the list width as both the selection offset and the width to restore later.
            // It is ignored while the list is on the right.
            if (m_bIsListSelRight)
            {
                return;
            }
            ListBoxWidth = e.NewSize.Width;
            ListBoxOriWidth = ListBoxWidth;
            ListBoxHeight = e.NewSize.Height;
        }

        private void rectSelection_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves over the rectangle keep resizing it while a drag is running.
            if (UseSelRectangle)
            {
                if (bImageLeftDown)
                {
                    CaptureSelectRect(e);
                }
            }
        }

        public void CropToBmp(Stream stream)
        {
            // Writes the cut-out as BMP to the caller's stream. It needs a drawn rectangle and a
            // cut-out, and ends the drag afterwards so a later release does not cut again.
            if (!IsDrawSelectionRect)
            {
                return;
            }
            if (wbSelectBitmap != null)
            {
                AllezaImageExt.IO.Bmp.BmpEncoder encoder = new AllezaImageExt.IO.Bmp.BmpEncoder();
                ExtendedImage temp = wbSelectBitmap.ToImage();
                encoder.Encode(temp, stream);
                EndSelectionDrag();
            }
        }
        public void CropToJpeg(Stream stream)
        {
            // Same as CropToBmp with the JPEG encoder at JPEGQuality.
            if (!IsDrawSelectionRect)
            {
                return;
            }
            if (wbSelectBitmap != null)
            {
                AllezaImageExt.IO.Jpeg.JpegEncoder encoder = new AllezaImageExt.IO.Jpeg.JpegEncoder();
                encoder.Quality = JPEGQuality;
                ExtendedImage temp = wbSelectBitmap.ToImage();
                encoder.Encode(temp, stream);
                EndSelectionDrag();
            }
        }

        public void CropToPng(Stream stream)
        {
            // Same as CropToBmp with the PNG encoder, which honours UsePNGCompression.
            if (!IsDrawSelectionRect)
            {
                return;
            }
            if (wbSelectBitmap != null)
            {


                AllezaImageExt.IO.Png.PngEncoder encoder = new AllezaImageExt.IO.Png.PngEncoder();
                ExtendedImage temp = wbSelectBitmap.ToImage();
                encoder.IsWritingUncompressed = !UsePNGCompression;
                encoder.Encode(temp, stream);
                EndSelectionDrag();
            }
        }
        public void CropToTiff(ImageCompression imageCompression)
        {
            // Writes the cut-out alone to a TIFF chosen in a dialog: four-sample RGB for None, LZW
            // and JPEG, or the fax writer for CCITTFAX3.
            if (!IsDrawSelectionRect)
            {
                return;
            }
            if (wbSelectBitmap != null)
            {
                if (CheckifImageSelected())
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "Tif Files(*.tif)|*.tif";
                    saveFileDialog.DefaultExt = ".tif";
                    bool? result = saveFileDialog.ShowDialog();
                    if (result == true)
                    {
                        // Set only for the fax writer, which reads and clears it; the other
                        // branches use wbSelectBitmap directly.
                        m_bIsCropToTiff = imageCompression == ImageCompression.CCITTFAX3;
                        switch (imageCompression)
                        {
                            case ImageCompression.None:
                                {
                                    Stream fileStream = saveFileDialog.OpenFile();

                                    TiffStream tstif = new TiffStream();
                                    using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                    {
                                        // Converted from a byte copy, so the cut-out bitmap keeps
                                        // its own byte order for later crops.
                                        byte[] pixels = WriteableBitmapToByteArray(this.wbSelectBitmap);
                                        outImage.SetField(TiffTag.IMAGEWIDTH, wbSelectBitmap.PixelWidth);
                                        outImage.SetField(TiffTag.IMAGELENGTH, wbSelectBitmap.PixelHeight);
                                        if (imageCompression == ImageCompression.None)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                        }
                                        else if (imageCompression == ImageCompression.LZW)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                        }
                                        else if (imageCompression == ImageCompression.JPEG)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                        }
                                        outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                        outImage.SetField(TiffTag.ROWSPERSTRIP, wbSelectBitmap.PixelHeight);
                                        outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                        outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                        outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                        int scanlineLength = pixels.Length / wbSelectBitmap.PixelHeight;
                                        ConvertSamples(pixels, wbSelectBitmap.PixelWidth, wbSelectBitmap.PixelHeight);
                                        int offsetToRow = 0;
                                        for (int i = 0; i < wbSelectBitmap.PixelHeight; i++)
                                        {
                                            outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                            offsetToRow += scanlineLength;
                                        }
                                        outImage.WriteDirectory();
                                    }
                                    fileStream.Close();
                                    break;
                                }
                            case ImageCompression.LZW:
                                {
                                    Stream fileStream = saveFileDialog.OpenFile();

                                    TiffStream tstif = new TiffStream();
                                    using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                    {
                                        byte[] pixels = WriteableBitmapToByteArray(this.wbSelectBitmap);
                                        outImage.SetField(TiffTag.IMAGEWIDTH, wbSelectBitmap.PixelWidth);
                                        outImage.SetField(TiffTag.IMAGELENGTH, wbSelectBitmap.PixelHeight);
                                        if (imageCompression == ImageCompression.None)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                        }
                                        else if (imageCompression == ImageCompression.LZW)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                        }
                                        else if (imageCompression == ImageCompression.JPEG)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                        }
                                        outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                        outImage.SetField(TiffTag.ROWSPERSTRIP, wbSelectBitmap.PixelHeight);
                                        outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                        outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                        outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                        int scanlineLength = pixels.Length / wbSelectBitmap.PixelHeight;
                                        ConvertSamples(pixels, wbSelectBitmap.PixelWidth, wbSelectBitmap.PixelHeight);
                                        int offsetToRow = 0;
                                        for (int i = 0; i < wbSelectBitmap.PixelHeight; i++)
                                        {
                                            outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                            offsetToRow += scanlineLength;
                                        }
                                        outImage.WriteDirectory();
                                    }
                                    fileStream.Close();
                                    break;
                                }
                            case ImageCompression.JPEG:
                                {
                                    Stream fileStream = saveFileDialog.OpenFile();

                                    TiffStream tstif = new TiffStream();
                                    using (Tiff outImage = Tiff.ClientOpen(saveFileDialog.SafeFileName, "w", fileStream, tstif))
                                    {
                                        byte[] pixels = WriteableBitmapToByteArray(this.wbSelectBitmap);
                                        outImage.SetField(TiffTag.IMAGEWIDTH, wbSelectBitmap.PixelWidth);
                                        outImage.SetField(TiffTag.IMAGELENGTH, wbSelectBitmap.PixelHeight);
                                        if (imageCompression == ImageCompression.None)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.NONE);
                                        }
                                        else if (imageCompression == ImageCompression.LZW)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.LZW);
                                        }
                                        else if (imageCompression == ImageCompression.JPEG)
                                        {
                                            outImage.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                                        }
                                        outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                                        outImage.SetField(TiffTag.ROWSPERSTRIP, wbSelectBitmap.PixelHeight);
                                        outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
                                        outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                                        outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

                                        int scanlineLength = pixels.Length / wbSelectBitmap.PixelHeight;
                                        ConvertSamples(pixels, wbSelectBitmap.PixelWidth, wbSelectBitmap.PixelHeight);
                                        int offsetToRow = 0;
                                        for (int i = 0; i < wbSelectBitmap.PixelHeight; i++)
                                        {
                                            outImage.WriteScanline(pixels, offsetToRow, i, 0);
                                            offsetToRow += scanlineLength;
                                        }
                                        outImage.WriteDirectory();
                                    }
                                    fileStream.Close();
                                    break;
                                }

                            case ImageCompression.CCITTFAX3:
                                {
                                    SavetoTiffCCITTFAX3Compression(saveFileDialog);
                                    break;
                                }

                        }




                    }

                }
                // Runs whether or not the dialog was confirmed.
                EndSelectionDrag();
            }
        }

        private void EndSelectionDrag()
        {
            // Disarms the release handlers so the next release does not cut a new wbSelectBitmap.
            bLeftup = false;
        }
        public void Crop()
        {
            // Replaces the shown page with the cut-out in the view, the page list and the stored
            // original, so later turns restart from the cropped page. Then it hides the rectangle
            // and drops the cut-out. No undo snapshot is pushed.
            if (wbSelectBitmap == null)
            {
                return;
            }
            _currentImage = new WriteableBitmap(wbSelectBitmap);
            _currentImage.Invalidate();
            // The page list is written at wbOriginalBitmapListSel here and again at iSelImageIndex
            // below.
            _images[wbOriginalBitmapListSel].ImageSource = _currentImage;

            lstBoxImages.ItemsSource = null;
            lstBoxImages.ItemsSource = _images;

            wbOriginalBitmapList[wbOriginalBitmapListSel] = new WriteableBitmap(wbSelectBitmap);
            wbOriginalBitmapList[wbOriginalBitmapListSel].Invalidate();

            this.imgCurrentImage.Source = _currentImage;
            if (iSelImageIndex >= 0 && iSelImageIndex < _images.Count())
            {
                _images[iSelImageIndex].ImageSource = _currentImage;
            }
            RectangleHide();
            bLeftup = false;
        }
        private void RectangleHide()
        {
            // Zero size makes rectSelection_SizeChanged drop IsDrawSelectionRect. Clearing
            // wbSelectBitmap makes the crop methods return until a new drag.
            rectSelection.Width = 0;
            rectSelection.Height = 0;
            wbSelectBitmap = null;
            rectSelection.Visibility = Visibility.Collapsed;
        }

        private void rectSelection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // IsDrawSelectionRect follows the rectangle's laid-out size and is true only while
            // both sides are positive.
            if (e.NewSize.Width <= 0 || e.NewSize.Height <= 0)
            {
                m_IsDrawSelectionRect = false;
            }
            else
            {
                m_IsDrawSelectionRect = true;
            }
        }

        private void imgCurrentImage_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the image mid-drag blocks new rectangles on the image until the next release
            // there.
            if (bLeftup)
            {
                m_bEnterImageRect = false;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        public WriteableBitmap GetCurrentImage()
        {
            // Returns the working bitmap itself, not a copy.
            return _currentImage;
        }


        #region Undo
        public void Undo()
        {
            // The index is -1 only before any load. After a load the list always holds at least
            // one snapshot.
            if (UndoBitmapSel >= 0)
            {
                // Worked trace after a load and two effects: list [L, E1, E2], index 2, flag set.
                // This Undo removes E2, shows E1 and removes it too, leaving [L] at index 0. The
                // next Undo shows L, empties the list and pushes L back, so one snapshot always
                // remains.
                if (bIsAddEffect)
                {
                    wbUndoList.RemoveAt(UndoBitmapSelMax);
                    UndoBitmapSel--;
                    bIsAddEffect = false;
                }
                // Pulls the index back to the last entry if it points past the end of the list.
                if (UndoBitmapSel > wbUndoList.Count && UndoBitmapSel != 0)
                {
                    UndoBitmapSel = wbUndoList.Count - 1;
                }
                if (UndoBitmapSel < 0)
                {
                    UndoBitmapSel = 0;
                }

                imgCurrentImage.Source = wbUndoList[UndoBitmapSel];
                _images[wbOriginalBitmapListSel].ImageSource = wbUndoList[UndoBitmapSel];
                lstBoxImages.ItemsSource = null;
                lstBoxImages.ItemsSource = _images;

                wbOriginalBitmapList[wbOriginalBitmapListSel] = new WriteableBitmap(wbUndoList[UndoBitmapSel]);
                wbOriginalBitmapList[wbOriginalBitmapListSel].Invalidate();

                _currentImage = wbUndoList[UndoBitmapSel];
                _currentImage.Invalidate();

                // The effects object is rebuilt from the restored bitmap, so later effects start
                // from it.
                imageEffects = new ImageEffects(wbUndoList[UndoBitmapSel]);
                imageEffects.SetKey(7755);

                // The shown snapshot leaves the list, so the next Undo goes one step further back.
                wbUndoList.RemoveAt(UndoBitmapSel);

                UndoBitmapSel--;

                if (wbUndoList.Count == 0)
                {
                    AddUndoBitmap(_currentImage);
                    bIsAddEffect = false;
                }
            }
        }

        private void AddUndoBitmap(WriteableBitmap bitmap)
        {
            // Pushes a new bitmap built from the given one. Beyond eleven entries the oldest is
            // dropped, with the index held at 10. Ten effects after a load can still be undone
            // back to the load; an eleventh pushes the load's snapshot out.
            UndoBitmapSel++;
            if (UndoBitmapSel > 10)
            {
                UndoBitmapSel = 10;

                Undobitmap = new WriteableBitmap(bitmap);
                Undobitmap.Invalidate();
                wbUndoList.Add(Undobitmap);
                wbUndoList.RemoveAt(0);
            }
            else
            {
                Undobitmap = new WriteableBitmap(bitmap);
                Undobitmap.Invalidate();
                wbUndoList.Add(Undobitmap);
            }
            // Remembers where this push landed so Undo can remove exactly it when bIsAddEffect is
            // set.
            UndoBitmapSelMax = UndoBitmapSel;
            bIsAddEffect = true;
        }
        #endregion
    }
}
