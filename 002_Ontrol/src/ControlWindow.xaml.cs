/*
 * Popup that describes a captured process from ProcessInfo and lists the plugins that loaded. The
 * constructor publishes CloseFunction through DataManager and fills the process fields and the
 * list. Loaded later applies the language text, so LanguageHelper must have loaded first.
 * Double-clicking a list entry runs that plugin's ControlFunction with the same ProcessInfo and
 * then closes the window.
 */
using HelperControl;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Ontrol.DataManager.ControlWindow;

namespace Ontrol
{
    /// <summary>
    /// ControlWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ControlWindow : Window
    {
        ProcessInfo ProcessInfo;
        /// <summary>
        /// Two states of the close button, swapped on hover; the pressed image also serves as the
        /// error icon.
        /// </summary>
        System.Windows.Media.Imaging.BitmapImage closeImage = new BitmapImage(new Uri("Resources/close.png", UriKind.Relative));
        System.Windows.Media.Imaging.BitmapImage closePresImage = new BitmapImage(new Uri("Resources/close_Pres.png", UriKind.Relative));
        /// <summary>
        /// Set when the path or the main window title came back as the read-failure text.
        /// </summary>
        bool hasError = false;
        public ControlWindow(ProcessInfo _processInfo)
        {
            InitializeComponent();
            // The static delegate now points at this window, replacing any earlier one.
            DataManager.ControlWindow.closeControlWindow = CloseFunction;
            InitialProcessInfo(_processInfo);
        }

        private void SetLanguage()
        {
            this.Title = LanguageHelper.LanguageUI.UIControlWindow.ontrolControl;
            TitleLabel.Content = LanguageHelper.LanguageUI.UIControlWindow.ontrolControl;
            focusInfoLabel.Content = LanguageHelper.LanguageUI.UIControlWindow.focusProgram;
            MainTitleLabel.Content = LanguageHelper.LanguageUI.UIControlWindow.mainTitle;
            programNameLabel.Content = LanguageHelper.LanguageUI.UIControlWindow.programName;
            selectControls.Content = LanguageHelper.LanguageUI.UIControlWindow.selectYourControls;
        }

        private void InitialProcessInfo(ProcessInfo _processInfo)
        {
            ProcessInfo = _processInfo;
            // The literal {{errorRead}} marks a field that could not be read. Only a real path is
            // used to extract the program's associated icon; otherwise the path is replaced with
            // readable text.
            if (ProcessInfo.ProcessFilePath != "{{errorRead}}")
            {
                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(ProcessInfo.ProcessFilePath))
                using (System.Drawing.Bitmap bitmap = icon.ToBitmap())
                {
                    iconProgram.Source = BitmapToBitmapImage(bitmap);
                }
            }
            else
            {
                hasError = true;
                ProcessInfo.ProcessFilePath = "Read failed";
            }

            if (ProcessInfo.MainWindowTitle == "{{errorRead}}")
            {
                hasError = true;
                ProcessInfo.MainWindowTitle = "Read failed";
            }
            FocusMainTitleLabel.Content = _processInfo.MainWindowTitle;
            FocusMainTitleLabel.ToolTip = _processInfo.MainWindowTitle;
            FocusProgramNameLabel.Content = _processInfo.ProcessName;
            FocusProgramNameLabel.ToolTip = _processInfo.ProcessName;

            // Any read failure swaps in the pressed close image and puts an explanatory tooltip on
            // the whole border.
            if (hasError)
            {
                iconProgram.Source = closePresImage;
                ontrolBorder.ToolTip = LanguageHelper.LanguageText.InfoControlWindow.somethingCantRead;
            }

            // Item positions match ControlManager.controls, which the double-click handler indexes
            // by SelectedIndex.
            controlListBox.ItemsSource = ControlManager.GetControlListExistInApp();
        }

        public static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Encodes to PNG in memory. OnLoad decodes during EndInit, so the stream can be
                // disposed on return, and Freeze lets the image be used from other threads.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);//注意，格式选择png 
                ms.Position = 0;
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = ms;
                bi.EndInit();
                bi.Freeze();
                return bi;
            }
        }

        private void controlListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int selectedControlIndex = controlListBox.SelectedIndex;
            // The window is hidden before the plugin runs and closed afterwards, whether the
            // plugin succeeded or threw. With nothing selected the index is -1, the lookup throws,
            // and the message box reports it.
            this.Hide();
            try
            {
                ControlManager.controls[selectedControlIndex].Control.ControlFunction(ProcessInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error for this control :");
            }
            this.Close();
        }

        private void CloseBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            CloseBtn.Source = closePresImage;
        }

        private void CloseBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseBtn.Source = closeImage;
        }

        private void CloseFunction()
        {
            this.Close();
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloseFunction();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetLanguage();
        }

        private void TitleLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window has no system title bar, so dragging the title label moves it.
            DragMove();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The border turns dark gray while the window is inactive and black again on
            // activation.
            ontrolBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Black);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            ontrolBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
        }
    }
}
