/*
 * Drives the ucImageViewer control from a set of buttons to export images as PDF, and loads a
 * bundled JPEG into a writable bitmap at construction for use as sample page content. The
 * direct-save handlers share one pattern: show a SaveFileDialog filtered to .pdf, open the chosen
 * stream only when the dialog returns true, pass that stream to a viewer method, then close it.
 * The page-building handlers set document metadata on the viewer, queue pages with PDFAdd or
 * PDFInsert calls, and end with PDFCreateFile on the opened stream, so every queuing call comes
 * before that final call. The crop and current-image handlers check the viewer's state first and
 * show a message instead of saving when that check fails.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Alleza.Silverlight;
namespace PDFEncoder
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Holds the bundled sample image. btnAddImage, btnCurrentImageWithAddedPage and
        /// btnInsertImageAndText pass this field as page content, while btnAddImageAndText shadows
        /// it with its own local copy.
        /// </summary>
        public WriteableBitmap wbitmap;
        public MainPage()
        {
            InitializeComponent();
            // The relative URI resolves against the application package through
            // App.GetResourceStream, and the image is decoded once here for the handlers to reuse.
            Uri uri = new Uri("Tulipstest.jpg", UriKind.Relative);
            BitmapImage bitmap = new BitmapImage();
            StreamResourceInfo info = App.GetResourceStream(uri);
            bitmap.SetSource(info.Stream);
            // Wrapping the decoded BitmapImage in a WriteableBitmap produces the type that the
            // viewer's PDFAddImage family of calls accepts.
            wbitmap = new WriteableBitmap(bitmap);
        }


        private void btnLoadImage_Click(object sender, RoutedEventArgs e)
        {
            // Picking and showing the image happen inside the viewer control, not on this page.
            ucImageViewer.LoadImage();
        }

        private void btnImageRotate_Click(object sender, RoutedEventArgs e)
        {

            ucImageViewer.RotateImage();
        }

        private void btnSavePdf_Click(object sender, RoutedEventArgs e)
        {

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";

            Stream stream;
            // ShowDialog returns a bool?, so comparing it with true treats both false and null as
            // a cancel, and no stream is opened in either case.
            if (dialog.ShowDialog() == true)
            {
                stream = dialog.OpenFile();
                ucImageViewer.SavetoPdf(stream);
                // The stream is closed as soon as SavetoPdf returns, so all of the viewer's
                // writing has to happen inside that call.
                stream.Close();
            }
          
        }

        private void btnSaveMultiPagePdf_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
          
            Stream stream;
            if(dialog.ShowDialog()==true)
            {
            stream=dialog.OpenFile();
              ucImageViewer.SavetoMultiPagePdf(stream);
              stream.Close();
            }
            
            
        }

        private void btnSaveBySizePdf_Click(object sender, RoutedEventArgs e)
        {

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
            Stream stream;
            if (dialog.ShowDialog() == true)
            {
                stream = dialog.OpenFile();
                // A fixed 640 by 480 size goes to the viewer, and SaveBySizePdf decides how those
                // two numbers are used.
                ucImageViewer.SaveBySizePdf(stream, 640, 480);
                stream.Close();
            }
        }

        private void btnSaveBySizeMultiPagePdf_Click(object sender, RoutedEventArgs e)
        {
            
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
            Stream stream;
            if (dialog.ShowDialog() == true)
            {
                stream = dialog.OpenFile();
                ucImageViewer.SaveBySizeMultiPagePdf(stream, 640, 480);
                stream.Close();
            }
        }

        private void btnCropToPdf_Click(object sender, RoutedEventArgs e)
        {
            // Without a drawn selection rectangle there is no region to crop, so the user is
            // prompted and no dialog is shown.
            if (ucImageViewer.IsDrawSelectionRect == true)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Pdf File(*.pdf)|*.pdf";
                Stream stream;
                if (dialog.ShowDialog() == true)
                {
                    stream = dialog.OpenFile();
                    ucImageViewer.CropToPdf(stream);
                    stream.Close();
                }
            }
            else
            {
                MessageBox.Show("Please draw selection rectangle first!");

            }
           
        }

        private void btnCropToMultiPagePdf_Click(object sender, RoutedEventArgs e)
        {
            if (ucImageViewer.IsDrawSelectionRect == true)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Pdf File(*.pdf)|*.pdf";
                Stream stream;
                if (dialog.ShowDialog() == true)
                {
                    stream = dialog.OpenFile();
                    ucImageViewer.CropToMultiPagePdf(stream);
                    stream.Close();
                }
            }
            else
            {
                MessageBox.Show("Please draw selection rectangle first!");
            }
        }

        private void btnAddImageAndText_Click(object sender, RoutedEventArgs e)
        {
         
            // Reloads the bundled resource into a local wbitmap that shadows the field, so this
            // handler's pages are built from a freshly decoded bitmap.
            Uri uri = new Uri("Tulipstest.jpg", UriKind.Relative);
            StreamResourceInfo info = App.GetResourceStream(uri);
            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(info.Stream);
            WriteableBitmap wbitmap = new WriteableBitmap(bitmap);

            Color clrF = new Color(), clrB = new Color();
            

            clrF.A = 255;
            clrF.R = 255;
            clrF.G = 255;
            clrF.B = 255;

            // clrB is opaque black (A=255, R=G=B=0), and it is the colour argument passed to both
            // PDFAddImageAndText calls below.
            clrB.A = 255;
            clrB.R = 0x0;
            clrB.G = 0x0;
            clrB.B = 0x0;
            // The metadata properties are assigned on the viewer before any page is queued or the
            // file is created.
            ucImageViewer.PdfAuthor = "My Author";//For Author
            ucImageViewer.PdfProducer = "My Producer"; //For Producer
            ucImageViewer.PdfTitle = "My Title"; //For Title
            ucImageViewer.PdfSubject = "My Subject"; //For Subject
            ucImageViewer.PdfKeywords = "My Keywords"; //For Keywords
            ucImageViewer.PdfCreationDate = DateTime.Now.ToLocalTime(); //For CreationDate

            // The file is chosen before any page is added, so a cancelled dialog leaves no pages
            // pending for the next save.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // First page: the image is placed at the origin with width 320 and height 240 on a
            // 1024x700 page, and Arial size 10 text with a \n between its two lines starts at
            // (30,30).
            ucImageViewer.PDFAddImageAndText(wbitmap, new Point(0, 0), 320, 240, "This is sample text 1\nThis is sample text 2", new FontFamily("Arial"), 10, clrB, new Point(30, 30), 1024, 700); //Add the first page



            int PaperWidth = 1024; //The paper width for the second page
            int PaperHeight = 700;//The paper height for the second page
            int ImageWidth = 320; //The image width for the second page, it will be located on the middle of the page
            int ImageHeight = 240;//The image height for the second page, it will be located on the middle of the page

            // Centring uses integer division: (1024/2 - 320/2, 700/2 - 240/2) = (512-160, 350-120)
            // = (352, 230). That top-left corner puts the middle of the 320x240 image at the page
            // centre (512, 350).
            ucImageViewer.PDFAddImageAndText(wbitmap, new Point((PaperWidth / 2 - ImageWidth / 2), (PaperHeight / 2 - ImageHeight / 2)), ImageWidth, ImageHeight, "Hello 123456789", new FontFamily("Arial"), 40, clrB, new Point(30, 30), PaperWidth, PaperHeight);//Add the second pages


            clrF.A = 255;
            clrF.R = 0;
            clrF.G = 0;
            clrF.B = 255;

            // PDFCreateFile receives the stream only after both pages are queued, and the stream
            // is closed once that call returns.
            Stream stream = dialog.OpenFile();
            ucImageViewer.PDFCreateFile(stream);
            stream.Close();

        }

        private void btnAddText_Click(object sender, RoutedEventArgs e)
        {
            Color clrF = new Color(), clrB = new Color();

           

            clrF.A = 255;
            clrF.R = 255;
            clrF.G = 255;
            clrF.B = 255;

            clrB.A = 255;
            clrB.R = 0;
            clrB.G = 0;
            clrB.B = 0;

            // The file is chosen before any page is added, so a cancelled dialog leaves no pages
            // pending for the next save.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // First text page: the colour arguments are opaque white and then opaque black, and
            // size 10 text starts at (30,30) on a 640x480 page.
            ucImageViewer.PDFAddText("testing1\ntesting2\ntesting3", new FontFamily("Arial"), 10, clrF, clrB, new Point(30, 30), 640, 480);

            clrF.A = 255;
            clrF.R = 0;
            clrF.G = 0;
            clrF.B = 255;

            // The colours are rebuilt for the second page: clrF becomes opaque blue (0,0,255) and
            // clrB becomes dark red (200,0,0) before the next PDFAddText.
            clrB.A = 255;
            clrB.R = 200;
            clrB.G = 0;
            clrB.B = 0;
            // Metadata here is set between the two page additions, which still comes before
            // PDFCreateFile.
            ucImageViewer.PdfAuthor = "My Author";
            ucImageViewer.PdfProducer = "My Producer";
            ucImageViewer.PdfTitle = "My Title";
            ucImageViewer.PdfSubject = "My Subject";
            ucImageViewer.PdfKeywords = "My Keywords";
            ucImageViewer.PdfCreationDate = DateTime.Now.ToLocalTime(); //For CreationDate
            // The second page is wider (1000x480) and its size 20 text starts at x=500, so pages
            // queued for one file can have different sizes.
            ucImageViewer.PDFAddText("testing4\ntesting5\ntesting6", new FontFamily("Arial"), 20, clrF, clrB, new Point(500, 30), 1000, 480);
           

            Stream stream = dialog.OpenFile();
            ucImageViewer.PDFCreateFile(stream);
            stream.Close();
        }

        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.PdfAuthor = "My Author";
            ucImageViewer.PdfProducer = "My Producer";
            ucImageViewer.PdfTitle = "My Title";
            ucImageViewer.PdfSubject = "My Subject";
            ucImageViewer.PdfKeywords = "My Keywords";
            ucImageViewer.PdfCreationDate = DateTime.Now.ToLocalTime(); //For CreationDate

            // The file is chosen before any page is added, so a cancelled dialog leaves no pages
            // pending for the next save.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Both pages use 1024x768 paper. The first draws the image at 320x240 from the origin,
            // and the second draws it at the full 1024x768.
            ucImageViewer.PDFAddImage(wbitmap, new Point(0, 0), 320, 240,1024,768);//Add first page 


            ucImageViewer.PDFAddImage(wbitmap, new Point(0, 0), 1024, 768, 1024,768);//Add second page 

            Stream stream = dialog.OpenFile();
            ucImageViewer.PDFCreateFile(stream);
            stream.Close();
        }

        private void btnCurrentImageWithAddedPage_Click(object sender, RoutedEventArgs e)
        {
            // A null result stops the handler with a prompt before any colour, metadata or dialog
            // work is done.
            WriteableBitmap wBitmap = ucImageViewer.GetCurrentImage();
            if (wBitmap == null)
            {
                MessageBox.Show("Please load the image first");
                return;
            }
            
          
            
            Color clrF = new Color();
            Color clrB = new Color();

           
            clrF.A = 255;
            clrF.R = 255;
            clrF.G = 255;
            clrF.B = 255;

            
            clrB.A = 255;
            clrB.R = 0;
            clrB.G = 0;
            clrB.B = 0;

            // This second set of assignments overwrites the first one, so clrB is opaque (200,0,0)
            // when it is passed to PDFAddImageAndText.
            clrF.A = 255;
            clrF.R = 0;
            clrF.G = 0;
            clrF.B = 255;

           
            clrB.A = 255;
            clrB.R = 200;
            clrB.G = 0;
            clrB.B = 0;

            ucImageViewer.PdfAuthor = "My Author";
            ucImageViewer.PdfProducer = "My Producer";
            ucImageViewer.PdfTitle = "My Title";
            ucImageViewer.PdfSubject = "My Subject";
            ucImageViewer.PdfKeywords = "My Keywords";
            ucImageViewer.PdfCreationDate = DateTime.Now.ToLocalTime(); //For CreationDate

            
         
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
            Stream stream;
            if (dialog.ShowDialog() == true)
            {
                stream=dialog.OpenFile();

                // SavetoMultiPagePdfEx runs before the extra page is queued and before
                // PDFCreateFile, so whatever it sets up on the viewer is in place for both.
                ucImageViewer.SavetoMultiPagePdfEx();
                // The image passed is the wbitmap field, which holds the bundled resource, and it
                // is added on a 1024x700 page with size 10 text at (30,30).
                ucImageViewer.PDFAddImageAndText(wbitmap, new Point(0, 0), 320, 240, "This is sample text 1\nThis is sample text 2", new FontFamily("Arial"), 10, clrB, new Point(30, 30), 1024, 700);

                ucImageViewer.PDFCreateFile(stream);


                stream.Close();
            }


        }

        private void btnInsertImageAndText_Click(object sender, RoutedEventArgs e)
        {
            // A null current image ends the handler with a prompt before any metadata is set or a
            // dialog is shown.
            WriteableBitmap wBitmap = ucImageViewer.GetCurrentImage();
            if (wBitmap == null)
            {
                MessageBox.Show("Please load the image first");
                return;
            }

           
            ucImageViewer.PdfAuthor = "My Author";
            ucImageViewer.PdfProducer = "My Producer";
            ucImageViewer.PdfTitle = "My Title";
            ucImageViewer.PdfSubject = "My Subject";
            ucImageViewer.PdfKeywords = "My Keywords";
            ucImageViewer.PdfCreationDate = DateTime.Now.ToLocalTime(); //For CreationDate

            Color clrF = new Color();
            Color clrB = new Color();

            
            clrF.A = 255;
            clrF.R = 255;
            clrF.G = 255;
            clrF.B = 255;

           
            clrB.A = 255;
            clrB.R = 0;
            clrB.G = 0;
            clrB.B = 0;

            clrF.A = 255;
            clrF.R = 0;
            clrF.G = 0;
            clrF.B = 255;

           
            clrB.A = 255;
            clrB.R = 200;
            clrB.G = 0;
            clrB.B = 0;

          

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Pdf File(*.pdf)|*.pdf";
            Stream stream;
            if (dialog.ShowDialog() == true)
            {
                stream = dialog.OpenFile();

                // Runs before the two insert calls, which address pages by index with 0 as the
                // first page.
                ucImageViewer.SavetoMultiPagePdfEx();


                int PaperWidth = 1024; //The paper width for the second page
                int PaperHeight = 700;//The paper height for the second page
                int ImageWidth = 320; //The image width for the second page, it will be located on the middle of the page
                int ImageHeight = 240;//The image height for the second page, it will be located on the middle of the page


                // Centring matches btnAddImageAndText: (1024/2-320/2, 700/2-240/2) = (352, 230),
                // and the size-40 text starts at (30,30) on a 1024x700 page.
                ucImageViewer.PDFInsertImageAndText(0,wbitmap, new Point((PaperWidth/2-ImageWidth/2), (PaperHeight/2-ImageHeight/2)), ImageWidth, ImageHeight, "www.sample-site.example", new FontFamily("Arial"), 40, clrB, new Point(30, 30), PaperWidth, PaperHeight);
                //We insert image and text object on page 0 (first page)

                ucImageViewer.PdfInsertText(1,"Insert page 2", new FontFamily("Arial"), 30,Colors.Blue,Colors.Red, new Point(10, 10),1000,800);
                //We insert text to page 1 (second page)
                ucImageViewer.PDFCreateFile(stream);

                // The stream is closed only after PDFCreateFile returns. On a cancelled dialog no
                // stream is opened and nothing is written.
                stream.Close();
            }
        }

    }
}
