/*
 * Code-behind for a page whose buttons and zoom slider drive the ucImageViewer control: installing
 * the app, loading, rotating, fitting and zooming the image, and saving it as BMP, JPEG or PNG in
 * full, at a fixed size, or cropped to a drawn selection. Every save handler gets a stream from a
 * SaveFileDialog and hands it to the matching viewer method. Slider and viewer update each other,
 * and the _checkValueChange flag stops a slider change made by the viewer from being sent back as
 * a zoom request.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Alleza.Silverlight.Helpers;
using System.Windows.Media.Imaging;

namespace Display
{
	public partial class MainPage : UserControl
	{
        /// <summary>
        /// When false, sliderImageZoom_ValueChanged only refreshes the text and skips
        /// ImageZoomInOut. It is cleared only for the length of ucImageViewer_ImageScrollChanged.
        /// </summary>
        private bool _checkValueChange = true;
		public MainPage()
		{
			InitializeComponent();
		}

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // Install is called only in the NotInstalled state. Any other state, including
            // Installing or InstallFailed, shows the "already installed" message.
            if (Application.Current.InstallState == InstallState.NotInstalled)
            {
                Application.Current.Install();
                return;
            }
            MessageBox.Show("Application is already installed");
        }

        private void btnLoadImage_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.LoadImage();
        }

        private void btnImageRotate_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.RotateImage();
        }

        private void btnImageFitWidth_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.ImageFitToWidth();
        }

        private void btnImageFitHeight_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.ImageFitToHeight();
        }

        private void btnImageActualSize_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.ImageActualSize();
        }

        private void sliderImageZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label updates even while _checkValueChange is false, so it follows viewer-driven
            // changes too. For example, 1.5 is shown as "1.50".
            txtSlidervalue.Text = e.NewValue.ToString("F2");
            if (_checkValueChange)
            {
                ucImageViewer.ImageZoomInOut(e.NewValue);
            }
        }

        private void btnBmpSave_Click(object sender, RoutedEventArgs e)
        {
            // Returns before any dialog opens when the viewer has no current image.
            if (ucImageViewer.GetCurrentImage() == null)
            {
                return;
            }
            var dialog = new SaveFileDialog();
            dialog.Filter = "Bmp File(*.bmp)|*.bmp";
            // ShowDialog returns bool?, so comparing with true treats both a cancel (false) and
            // null as no selection.
            if (dialog.ShowDialog() == true)
            {
                var stream = dialog.OpenFile();
                var img = ucImageViewer.GetCurrentImage();
                // The viewer writes into the stream that OpenFile returned, and this handler
                // closes that stream afterwards.
                ucImageViewer.SaveBmp(stream, img);
                stream.Close();
            }
        }

        private void btnJpegSave_Click(object sender, RoutedEventArgs e)
        {
            if (ucImageViewer.GetCurrentImage() == null)
            {
                return;
            }
            var dialog = new SaveFileDialog();
            dialog.Filter = "Jpeg File(*.jpg)|*.jpg";
            if (dialog.ShowDialog() == true)
            {
                var stream = dialog.OpenFile();
                var img = ucImageViewer.GetCurrentImage();
                ucImageViewer.SaveJpeg(stream, img);
                stream.Close();
            }
        }

        private void btnPngSave_Click(object sender, RoutedEventArgs e)
        {
            if (ucImageViewer.GetCurrentImage() == null)
            {
                return;
            }
            var dialog = new SaveFileDialog();
            dialog.Filter = "Png File(*.png)|*.png";
            if (dialog.ShowDialog() == true)
            {
                var stream = dialog.OpenFile();
                var img = ucImageViewer.GetCurrentImage();
                ucImageViewer.SavePng(stream, img);
                stream.Close();
            }
        }

        private void ucImageViewer_ImageScrollChanged(object sender, CustomEventArgs<double> e)
        {
            // The flag is cleared before the slider is set, so the ValueChanged event this raises
            // only updates the text instead of zooming again. It is restored once the update is
            // done.
            _checkValueChange = false;
            // The value is applied only when the first character of its default string is a digit
            // from '0' to '9'. For example, 1.25 gives '1' and is applied, while -0.5 gives '-'
            // and NaN gives 'N', so both leave the slider unchanged.
            if (Convert.ToChar(e.Value.ToString().Substring(0, 1)) <= '9')
            {
                if (Convert.ToChar(e.Value.ToString().Substring(0, 1)) >= '0')
                {
                    sliderImageZoom.Value = e.Value;
                }
            }
            _checkValueChange = true;
        }

        private void btnSaveBySizeBmp_Click(object sender, RoutedEventArgs e)
        {
            // No current-image check runs here; whatever GetCurrentImage returns goes straight to
            // SaveBySizeBmp.
            var dialog = new SaveFileDialog();
            dialog.Filter = "Bmp File(*.bmp)|*.bmp";
            if (dialog.ShowDialog() == true)
            {
                // The using block disposes the stream even if the save throws.
                using (var stream = dialog.OpenFile())
                {
                    var img = ucImageViewer.GetCurrentImage();
                    // The size arguments are fixed at 100 and 100, the same values the JPEG
                    // handler uses.
                    ucImageViewer.SaveBySizeBmp(stream, img, 100, 100);
                }
            }
        }

        private void btnSaveBySizeJpeg_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "Jpeg File(*.jpg)|*.jpg";
            if (dialog.ShowDialog() == true)
            {
                using (var stream = dialog.OpenFile())
                {
                    var img = ucImageViewer.GetCurrentImage();
                    ucImageViewer.SaveBySizeJpeg(stream, img, 100, 100);
                }
            }
        }

        private void btnSaveBySizePng_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "Png File(*.png)|*.png";
            if (dialog.ShowDialog() == true)
            {
                using (var stream = dialog.OpenFile())
                {
                    var img = ucImageViewer.GetCurrentImage();
                    // PNG passes 500 and 350, unlike the 100 and 100 used by the BMP and JPEG size
                    // handlers.
                    ucImageViewer.SaveBySizePng(stream, img, 500,350);
                }
            }
        }

        private void btnCropToBmp_Click(object sender, RoutedEventArgs e)
        {
            // Every crop action requires IsDrawSelectionRect to be set. Without it, no dialog
            // opens and a prompt is shown instead.
            if (ucImageViewer.IsDrawSelectionRect)
            {
                var dialog = new SaveFileDialog();
                dialog.Filter = "Bmp File(*.bmp)|*.bmp";
                if (dialog.ShowDialog() == true)
                {
                    var stream = dialog.OpenFile();
                    // CropToBmp receives only the stream, so the viewer supplies both the image
                    // and the selection itself.
                    ucImageViewer.CropToBmp(stream);
                    stream.Close();
                }
            }else{
                MessageBox.Show("Please draw selection rectangle first!");
            }
        }

        private void btnCropToJpeg_Click(object sender, RoutedEventArgs e)
        {
            if (ucImageViewer.IsDrawSelectionRect)
            {
                var dialog = new SaveFileDialog();
                dialog.Filter = "Jpeg File(*.jpg)|*.jpg";
                if (dialog.ShowDialog() == true)
                {
                    var stream = dialog.OpenFile();
                    ucImageViewer.CropToJpeg(stream);
                    stream.Close();
                }
            }else{
                MessageBox.Show("Please draw selection rectangle first!");
            }
        }

        private void btnCropToPng_Click(object sender, RoutedEventArgs e)
        {
            if (ucImageViewer.IsDrawSelectionRect)
            {
                var dialog = new SaveFileDialog();
                dialog.Filter = "Png File(*.png)|*.png";
                if (dialog.ShowDialog() == true)
                {
                    var stream = dialog.OpenFile();
                    ucImageViewer.CropToPng(stream);
                    stream.Close();
                }
            }else{
                MessageBox.Show("Please draw selection rectangle first!");
            }
        }

        private void btnCrop_Click(object sender, RoutedEventArgs e)
        {
            if (ucImageViewer.IsDrawSelectionRect)
            {
                // Crops inside the viewer without writing any file.
                ucImageViewer.Crop();
            }else{
                MessageBox.Show("Please draw selection rectangle first!");
            }
        }
    }
}
