/*
 * Connects the page's buttons, text boxes, combo boxes and zoom slider to the ucImageViewer
 * control, which does all image work. Each effect button parses its text box and calls one viewer
 * method; if parsing fails it returns without any message. Some effects also take a combo box's
 * SelectedIndex, so the order in which the constructor adds items sets the meaning of each index.
 * The zoom slider and the viewer's scroll event update each other, and _checkValueChange keeps
 * that from looping. Each save handler asks for a file, passes the opened stream and the current
 * bitmap to the viewer, and then closes the stream.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Media.Imaging;
using Visco = Alleza.Silverlight;
using System.Windows.Browser;

namespace ImageEffects
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Stays true except while ucImageViewer_ImageScrollChanged sets the slider. Clearing it
        /// there stops the resulting ValueChanged from sending the same zoom back to the viewer.
        /// </summary>
        bool _checkValueChange = true;

        #region Construction

        public MainPage()
        {
            InitializeComponent();

            // The order of these items sets the index passed to Emboss: 0 is North, 1 is
            // North-East, and so on to 7, North-West. Reordering them changes which direction each
            // index picks.
            cboEmboss.Items.Add("North");
            cboEmboss.Items.Add("North-East");
            cboEmboss.Items.Add("East");
            cboEmboss.Items.Add("South-East");
            cboEmboss.Items.Add("South");
            cboEmboss.Items.Add("South-West");
            cboEmboss.Items.Add("West");
            cboEmboss.Items.Add("North-West");
            // Starting each combo box at index 0 means the effect methods get 0, not -1, if the
            // user never makes a choice.
            cboEmboss.SelectedIndex = 0;

            // Mosaic receives index 0 for "normal" and 1 for "soft".
            cboMosaic.Items.Add("normal");
            cboMosaic.Items.Add("soft");
            cboMosaic.SelectedIndex = 0;

            // Noise receives index 0 for grayscale noise and 1 for color noise.
            cboNoise.Items.Add("grayscale noise");
            cboNoise.Items.Add("color noise");
            cboNoise.SelectedIndex = 0;
        }
        #endregion

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // Install runs only from NotInstalled. Any other state, including Installing or
            // InstallFailed, goes to the message box.
            if (Application.Current.InstallState == InstallState.NotInstalled)
            {
                Application.Current.Install();
            }
            else
            {
                MessageBox.Show("Application is already installed");
            }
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
            // The label is updated on every change, even one made by the viewer, and shows two
            // decimals: 1.5 is shown as "1.50".
            txtSlidervalue.Text = e.NewValue.ToString("F2");

            // Only slider moves made by the user reach the viewer; a value written from
            // ImageScrollChanged is only displayed.
            if (_checkValueChange)
                ucImageViewer.ImageZoomInOut(e.NewValue);
        }

        private void btnBmpSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Bmp File(*.bmp)|*.bmp";

            // ShowDialog returns bool?. Comparing with true treats both cancel (false) and null as
            // "do nothing".
            if (saveFileDialog.ShowDialog() == true)
            {
                // The stream is opened before the bitmap is fetched and closed only after SaveBmp
                // returns. The JPEG and PNG handlers below follow the same order.
                Stream stream = saveFileDialog.OpenFile();
                WriteableBitmap bitmap = ucImageViewer.GetCurrentImage();

                ucImageViewer.SaveBmp(stream, bitmap);
                stream.Close();
            }
        }

        private void btnJpegSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Jpeg File(*.jpg)|*.jpg";

            if (saveFileDialog.ShowDialog() == true)
            {
                Stream stream = saveFileDialog.OpenFile();
                WriteableBitmap bitmap = ucImageViewer.GetCurrentImage();

                ucImageViewer.SaveJpeg(stream, bitmap);
                stream.Close();
            }
        }

        private void btnPngSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Png File(*.png)|*.png";

            if (saveFileDialog.ShowDialog() == true)
            {
                Stream stream = saveFileDialog.OpenFile();
                WriteableBitmap bitmap = ucImageViewer.GetCurrentImage();

                ucImageViewer.SavePng(stream, bitmap);
                stream.Close();
            }
        }

        private void ucImageViewer_ImageScrollChanged(object sender, Visco.Helpers.CustomEventArgs<double> e)
        {
            // Lowered before the slider is set so that sliderImageZoom_ValueChanged skips
            // ImageZoomInOut, and raised again at the end.
            _checkValueChange = false;

            double checkValue = e.Value;

            // Accepts the value only if its string form starts with a digit. For example, 1.25
            // gives '1' and passes, while -0.5 gives '-' and is rejected, so negative values never
            // reach the slider. Both tests read the same number.
            if (Convert.ToChar(checkValue.ToString().Substring(0, 1)) <= '9'
                && Convert.ToChar(e.Value.ToString().Substring(0, 1)) >= '0')
            {
                sliderImageZoom.Value = e.Value;
            }

            _checkValueChange = true;
        }

        private void btnAntiNoise_Click(object sender, RoutedEventArgs e)
        {
            int radius = 0;

            // A non-integer entry such as "abc" or "2.5" ends the handler silently. Nothing here
            // checks the range, so "-3" reaches AntiNoise as -3. The other integer handlers below
            // work the same way.
            if (!int.TryParse(txtAntiNoise.Text, out radius))
                return;

            ucImageViewer.AntiNoise(radius);
        }

        private void btnBlur_Click(object sender, RoutedEventArgs e)
        {
            int radius = 0;

            if (!int.TryParse(txtBlur.Text, out radius))
                return;

            ucImageViewer.Blur(radius);
        }

        private void btnDiffuse_Click(object sender, RoutedEventArgs e)
        {
            int radius = 0;

            if (!int.TryParse(txtDiffuse.Text, out radius))
                return;

            ucImageViewer.Diffuse(radius);
        }

        private void btnMosaic_Click(object sender, RoutedEventArgs e)
        {
            int blockSize = 0;

            if (!int.TryParse(txtMosaic.Text, out blockSize))
                return;

            // The block size comes from the text box and the style from cboMosaic's index (0
            // normal, 1 soft).
            ucImageViewer.Mosaic(blockSize, cboMosaic.SelectedIndex);
        }

        private void btnEmboss_Click(object sender, RoutedEventArgs e)
        {
            int amount = 0;

            if (!int.TryParse(txtEmboss.Text, out amount))
                return;

            // The amount is parsed from text and the direction comes from cboEmboss's index, 0 to
            // 7.
            ucImageViewer.Emboss(amount, cboEmboss.SelectedIndex);
        }

        private void btnFocalBW_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.FocalBW();
        }

        private void btnMonochrome_Click(object sender, RoutedEventArgs e)
        {
            int depth = 0;

            if (!int.TryParse(txtMonochrome.Text, out depth))
                return;

            ucImageViewer.Monochrome(depth);
        }

        private void btnNoise_Click(object sender, RoutedEventArgs e)
        {
            int limit = 0;

            if (!int.TryParse(txtNoise.Text, out limit))
                return;

            // The limit is parsed from text and the noise type comes from cboNoise's index.
            ucImageViewer.Noise(limit, cboNoise.SelectedIndex);
        }

        private void btnSharpen_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.Sharpen();
        }

        private void btnSharpenEdge_Click(object sender, RoutedEventArgs e)
        {
            int count = 0;

            if (!int.TryParse(txtSharpenEdge.Text, out count))
                return;

            ucImageViewer.SharpenEdge(count);
        }

        private void btnTwirl_Click(object sender, RoutedEventArgs e)
        {
            int count = 0;

            if (!int.TryParse(txtTwirl.Text, out count))
                return;

            ucImageViewer.Twirl(count);
        }

        private void btnBrightness_Click(object sender, RoutedEventArgs e)
        {
            int value = 0;

            if (!int.TryParse(txtBrightness.Text, out value))
                return;

            ucImageViewer.Brightness(value);
        }

        private void btnContrast_Click(object sender, RoutedEventArgs e)
        {
            double value = 0;

            // double.TryParse uses the current culture, so whether "1.5" or "1,5" is accepted
            // depends on the user's locale. The same applies to Gamma.
            if (!double.TryParse(txtContrast.Text, out value))
                return;

            ucImageViewer.Contrast(value);
        }

        private void btnGamma_Click(object sender, RoutedEventArgs e)
        {
            double value = 0;

            if (!double.TryParse(txtGamma.Text, out value))
                return;

            ucImageViewer.Gamma(value);
        }

        private void btnRed_Click(object sender, RoutedEventArgs e)
        {
            int value = 0;

            if (!int.TryParse(txtRed.Text, out value))
                return;

            ucImageViewer.Red(value);
        }

        private void btnGreen_Click(object sender, RoutedEventArgs e)
        {
            int value = 0;

            if (!int.TryParse(txtGreen.Text, out value))
                return;

            ucImageViewer.Green(value);
        }

        private void btnBlue_Click(object sender, RoutedEventArgs e)
        {
            int value = 0;

            if (!int.TryParse(txtBlue.Text, out value))
                return;

            ucImageViewer.Blue(value);
        }

        private void btnHue_Click(object sender, RoutedEventArgs e)
        {
            int value1 = 0;
            int value2 = 0;
            int value3 = 0;

            // All three hue values must parse; the first one that fails ends the handler before
            // Hue is called.
            if (!int.TryParse(txtHue1.Text, out value1))
                return;

            if (!int.TryParse(txtHue2.Text, out value2))
                return;

            if (!int.TryParse(txtHue3.Text, out value3))
                return;

            ucImageViewer.Hue(value1, value2, value3);
        }

        private void btnDesaturate_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.Desaturate();
        }

        private void btnInvert_Click(object sender, RoutedEventArgs e)
        {
            ucImageViewer.Invert();
        }

        private void btnLightness_Click(object sender, RoutedEventArgs e)
        {
            int value = 0;

            if (!int.TryParse(txtLightness.Text, out value))
                return;

            ucImageViewer.Lightness(value);
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            // After undo, full-image mode is applied again when the box is checked, so the
            // restored image keeps the same effect scope as before.
            ucImageViewer.Undo();

            if (chkEffectFull.IsChecked == true)
                ucImageViewer.EffectForFullImage();
        }

        private void chkEffectFull_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void chkEffectFull_Click(object sender, RoutedEventArgs e)
        {
            // This handler runs on Click, so it fires on both checking and unchecking, but it acts
            // only when the box ends up checked. Unchecking does not call back into the viewer.
            if (chkEffectFull.IsChecked == true)
                ucImageViewer.EffectForFullImage();
        }
    }
}
