/*
 * Runs the program's main window, which covers a list of control plug-ins kept as subfolders of
 * ControlManager.ControlFolder, their configuration arguments, a tray icon and a global Alt+O
 * hotkey. The constructor makes sure the folder exists and reads its subfolder names.
 * Window_Loaded then applies the language, tray menu and auto-start state, loads the controls,
 * initializes each one with its folder and fills the list. Pressing the hotkey captures the
 * foreground process and can open a ControlWindow for it. The list handlers index
 * ControlManager.ControlNames by controlsListBox.SelectedIndex, so the two lists are treated as
 * aligned by position; add, remove and enable changes reread the folder.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Forms;
using System.IO;
using HelperControl;

namespace Ontrol
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Returns the handle of the window the user is working in, which HelperActive uses to find
        /// the process that owns it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Fills processId with the process that created the given window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        #region 圖片
        /// <summary>
        /// Normal and pressed images for the close button, swapped by the mouse enter and leave
        /// handlers.
        /// </summary>
        BitmapImage closeImage = new BitmapImage(new Uri("Resources/close.png", UriKind.Relative));
        BitmapImage closePresImage = new BitmapImage(new Uri("Resources/close_Pres.png", UriKind.Relative));
        #endregion

        #region global
        /// <summary>
        /// First command-line argument passed in by App; "-s" hides the window once loading
        /// finishes.
        /// </summary>
        String command = "";

        System.Windows.Forms.MenuItem showItem;

        /// <summary>
        /// The tray icon keeps the program reachable while the window is hidden, and it is made
        /// invisible on every close path.
        /// </summary>
        System.Windows.Forms.NotifyIcon notify = new System.Windows.Forms.NotifyIcon();

        #endregion

        /// <summary>
        /// Runs before the window loads, so ControlNames is already filled from disk when
        /// Window_Loaded uses it.
        /// </summary>
        public MainWindow(String _command)
        {
            InitializeComponent();

            command = _command;

            InitialFiles();
        }

        /// <summary>
        /// Applies the loaded language texts to every labelled element. If loading fails, it
        /// reports the error and closes the window.
        /// </summary>
        void SetLanguage()
        {
            if(!LanguageHelper.LoadLanguage(LanguageItem, CloseFunction))
            {
                System.Windows.MessageBox.Show("error set the language.", "error");
                CloseFunction();
                return;
            }

            Title = LanguageHelper.LanguageUI.ContextMenu.show;
            TitleLabel.Content = LanguageHelper.LanguageUI.ContextMenu.show;

            #region 語系設定
            menuItem.Header = LanguageHelper.LanguageUI.Menu.menu;
            AutoStartItem.Header = LanguageHelper.LanguageUI.Menu.autoStart;
            HideNowItem.Header = LanguageHelper.LanguageUI.Menu.hideNow;

            helpItem.Header = LanguageHelper.LanguageUI.Help.help;
            descriptionItem.Header = LanguageHelper.LanguageUI.Help.description;

            AppInfo.Description = LanguageHelper.LanguageText.Info.DescriptionText;
            aboutItem.Header = LanguageHelper.LanguageUI.Help.about;

            LanguageItem.Header = LanguageHelper.LanguageUI.Language.language;

            InstalledControlLabel.Content = LanguageHelper.LanguageUI.UI.installedControl;
            AddBtn.Content = LanguageHelper.LanguageUI.UI.addControl;
            RemoveBtn.Content = LanguageHelper.LanguageUI.UI.removeControl;
            UnableLoadBtn.Content = LanguageHelper.LanguageUI.UI.unableControl;
            selectedControlConfigLabel.Content = LanguageHelper.LanguageUI.UI.selectedControlConfig;
            argumentLabel.Content = LanguageHelper.LanguageUI.UI.argument;
            SaveArgumentBtn.Content = LanguageHelper.LanguageUI.UI.saveConfig;
            DefaultArgumentBtn.Content = LanguageHelper.LanguageUI.UI.getDefaultArgument;
            #endregion
        }

        /// <summary>
        /// Rereads the subfolder names and rebinds the control list.
        /// </summary>
        void InitialControl()
        {
            GetControlFromFolder();
            controlsListBox.ItemsSource = ControlManager.GetControlList();
        }

        /// <summary>
        /// Builds the tray menu from the language texts, so it must run after SetLanguage. Both the
        /// Show item and a double-click on the icon bring the window back.
        /// </summary>
        void NotifyIconShow()
        {
            showItem = new System.Windows.Forms.MenuItem(LanguageHelper.LanguageUI.ContextMenu.show);
            System.Windows.Forms.MenuItem exitItem = new System.Windows.Forms.MenuItem(LanguageHelper.LanguageUI.ContextMenu.exit);

            System.Windows.Forms.MenuItem[] menu = { showItem, exitItem };

            notify.Text = AppInfo.AppVersion;
            notify.ContextMenu = new System.Windows.Forms.ContextMenu(menu);
            notify.Icon = Ontrol.Properties.Resources.helper;

            showItem.Click += delegate (object sender, EventArgs e) { ShowHideApp(true); };
            exitItem.Click += new EventHandler(this.ExitItem_Click);

            notify.MouseDoubleClick += delegate (object sender, System.Windows.Forms.MouseEventArgs e) { ShowHideApp(true); };

            notify.Visible = true;
        }
        
        /// <summary>
        /// Hiding leaves the tray icon as the only way back. Showing also activates the window so
        /// that it comes to the front.
        /// </summary>
        void ShowHideApp(bool showIt)
        {
            if (showIt)
            {
                Visibility = Visibility.Visible;
                ShowInTaskbar = true;
                Show();
                this.Activate();
            }
            else
            {
                Visibility = Visibility.Hidden;
                ShowInTaskbar = false;
            }
        }

        void ExitItem_Click(object sender, EventArgs e)
        {
            CloseFunction();
        }

        #region 共用功能
        /// <summary>
        /// Hides the tray icon before closing so that no orphan icon is left in the notification
        /// area.
        /// </summary>
        void CloseFunction()
        {
            notify.Visible = false;
            this.Close();
        }
        #endregion

        #region 初始化設定檔案與文件
        /// <summary>
        /// Creates the control folder when it is absent, because Directory.GetDirectories throws
        /// DirectoryNotFoundException for a missing path.
        /// </summary>
        void InitialFiles()
        {
            if (!Directory.Exists(ControlManager.ControlFolder))
            {
                Directory.CreateDirectory(ControlManager.ControlFolder);
            }

            GetControlFromFolder();
        }
        #endregion

        #region 抓取外掛資料夾
        /// <summary>
        /// Rebuilds ControlNames from scratch with one entry per immediate subfolder, holding only
        /// the folder's name, e.g. ControlFolder\Clock gives "Clock". Plain files in the folder are
        /// ignored.
        /// </summary>
        static void GetControlFromFolder()
        {
            ControlManager.ControlNames.Clear();

            String[] folders = System.IO.Directory.GetDirectories(ControlManager.ControlFolder);
            foreach (String folder in folders)
            {
                String folderName = (new DirectoryInfo(folder)).Name;
                ControlManager.ControlNames.Add(folderName);
            }
        }
        #endregion

        #region 快捷鍵
        /// <summary>
        /// The hotkey is registered once the window's native handle exists, which is first true in
        /// OnSourceInitialized. Alt+O then calls HelperActive.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            SetHotkey.HotKeyWPF hotKeyWPF = new SetHotkey.HotKeyWPF(this, SetHotkey.HotKeyWPF.KeyFlags.Alt, Keys.O);
            hotKeyWPF.OnHotKey += HelperActive;
        }


        /// <summary>
        /// While AlreadyChange is set, the hotkey only shows a message instead of opening a control
        /// window.
        /// </summary>
        void HelperActive()
        {
            if (!ControlManager.AlreadyChange)
            {
                // Closes any control window still open from an earlier press, then clears the
                // delegate so it is not called twice.
                if (DataManager.ControlWindow.closeControlWindow != null)
                {
                    DataManager.ControlWindow.closeControlWindow();

                    DataManager.ControlWindow.closeControlWindow = null;
                }

                // Collects details of the foreground process: the ID comes from the window handle,
                // and Process.GetProcessById then supplies the name, path and title.
                ProcessInfo p = new ProcessInfo();

                // 獲得前台程式的控制碼
                p.ProcessHandle = GetForegroundWindow();

                // 從控制碼獲得 PID
                GetWindowThreadProcessId(p.ProcessHandle, out p.ProcessID);

                // 從 PID 獲得發起線程
                var process = System.Diagnostics.Process.GetProcessById((int)p.ProcessID);

                // 獲得該進程的名稱
                p.ProcessName = process.ProcessName;

                // 獲得程式檔案地址
                try
                {
                    // MainModule throws for processes this one cannot inspect, such as elevated or
                    // system ones, so "{{errorRead}}" marks the path as unreadable; the same
                    // fallback guards the title below.
                    p.ProcessFilePath = process.MainModule.FileName;
                }
                catch (Exception)
                {
                    p.ProcessFilePath = "{{errorRead}}";
                }

                // 獲得視窗名稱
                try
                {
                    p.MainWindowTitle = process.MainWindowTitle;
                }
                catch (Exception)
                {
                    p.MainWindowTitle = "{{errorRead}}";
                }

                // No window opens when ControlManager.UnFocusProcessName returns true for the
                // lower-cased process name.
                if (!ControlManager.UnFocusProcessName(p.ProcessName.ToLower()))
                {
                    // Topmost plus Activate on Loaded pulls focus away from the foreground
                    // program. ShowDialog blocks until the control window closes.
                    ControlWindow controlWindow = new ControlWindow(p) { Topmost = true };

                    // 強行獲取焦點
                    controlWindow.Loaded += delegate (object sender, RoutedEventArgs e) { controlWindow.Activate(); };
                    controlWindow.ShowDialog();
                }
            }
            else
            {
                System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.alreadyChange, "Already change");
            }
        }
        #endregion

        #region 右邊按鈕
        /// <summary>
        /// The chosen folder's name must not match an installed control. ControlManager.AddControl
        /// then receives the full path.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog addControlDialog = new FolderBrowserDialog();
            addControlDialog.Description = LanguageHelper.LanguageText.Info.SelectYourControl;
            addControlDialog.ShowNewFolderButton = false;

            if (addControlDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String newControlName = (new DirectoryInfo(addControlDialog.SelectedPath)).Name;

                // The match is by folder name only and is case-sensitive, so picking D:\x\Clock
                // when "Clock" is installed is refused.
                foreach (String controlName in ControlManager.ControlNames)
                {
                    if (controlName == newControlName)
                    {
                        System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.AlreadyHasTheControl,"Can't add");
                        return;
                    }
                }

                String errorFileName = null;

                // On success the list is reread and AlreadyChange is set, which HelperActive
                // checks on every hotkey press.
                if (ControlManager.AddControl(addControlDialog.SelectedPath,out errorFileName))
                {
                    InitialControl();

                    System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.AddFinish,"Add status");

                    ControlManager.AlreadyChange = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.errorAdd,"Add status");
                }
            }
        }

        /// <summary>
        /// Removal goes by list position, and the list is reread only when
        /// ControlManager.RemoveControl reports success.
        /// </summary>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!(controlsListBox.SelectedItem is null))
            {
                if (ControlManager.RemoveControl(controlsListBox.SelectedIndex))
                {
                    InitialControl();
                }
                else
                {
                    System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.errorRemove,"Remove status");
                }
            }
        }

        /// <summary>
        /// Requires a selected control, a selected config and non-blank text. The argument is
        /// written through ControlManager.EditConfigArgument, then the loaded control with the same
        /// name is told to reread it. The ?. skips that call when no loaded control has that name.
        /// </summary>
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!(controlsListBox.SelectedItem is null) && !(configListBox.SelectedItem is null))
            {
                if (String.IsNullOrWhiteSpace(argumentsTextBox.Text))
                {
                    System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.ArgumentIsNull, "Can't save config");
                }
                else
                {
                    int nowSelectIndex = controlsListBox.SelectedIndex;

                    ControlManager.EditConfigArgument(
                        ControlManager.ControlNames[nowSelectIndex],
                        configListBox.SelectedIndex,
                        argumentsTextBox.Text);

                    ControlManager.controls.Find(c => c.Name == ControlManager.ControlNames[nowSelectIndex])?.Control.ChangeArgument();

                    System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.SaveArgumentSuccess, "Save Success");
                }
            }
        }
        #endregion

        #region 最下面的區塊
        /// <summary>
        /// The menu item's checked state picks the direction: checked removes the scheduler task,
        /// and unchecked creates it.
        /// </summary>
        void ToggleAutoStart()
        {
            if (AutoStartItem.IsChecked == true)
            {
                // 移除開機自啟動
                if (AppAutoStart.AutoStartTaskScheduler.IsExistsTask(AppAutoStart.AutoStartTaskScheduler.AppTaskName))
                {
                    AppAutoStart.AutoStartTaskScheduler.DeleteTask(AppAutoStart.AutoStartTaskScheduler.AppTaskName);
                }
                AutoStartItem.IsChecked = false;
            }
            else
            {
                // 設定開機自啟動
                AppAutoStart.AutoStartTaskScheduler.CreateTaskScheduler(AppAutoStart.AutoStartTaskScheduler.AppTaskName);
                AutoStartItem.IsChecked = true;
            }
        }

        private void AutoStartItem_Click(object sender, RoutedEventArgs e)
        {
            ToggleAutoStart();
        }

        private void HideNowItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHideApp(false);
        }

        private void descriptionItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(AppInfo.Description, "Description");
        }

        private void aboutItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(AppInfo.AboutApp, AppInfo.AppVersion);
        }

        /// <summary>
        /// Hiding the tray icon here covers every way the window can close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            notify.Visible = false;
        }

        #endregion

        /// <summary>
        /// Only ever sets the check. When no task exists, the item keeps the state it has from
        /// markup.
        /// </summary>
        void InitialChecked()
        {
            if (AppAutoStart.AutoStartTaskScheduler.IsExistsTask(AppAutoStart.AutoStartTaskScheduler.AppTaskName))
            {
                AutoStartItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Order matters here: texts are applied before the tray menu is built, controls are loaded
        /// before each one is initialized, and the list is filled before the optional hide.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            SetLanguage();

            InitialChecked();
            NotifyIconShow();

            ControlManager.LoadControls();

            // Each control gets its own folder, which is ControlFolder combined with its Name. A
            // failure shows a message naming the index, e.g. "Initial no.2error :", and the loop
            // continues with the rest.
            for (int i = 0; i < ControlManager.controls.Count; i++)
            {
                try
                {
                    String controlFolder = System.IO.Path.Combine(ControlManager.ControlFolder, ControlManager.controls[i].Name);

                    ControlManager.controls[i].Control.InitialControl(controlFolder);
                }
                catch (Exception cException)
                {
                    System.Windows.MessageBox.Show("Initial no." + i.ToString() + "error :" + Environment.NewLine + cException.Message, "error initial");
                }
            }

            InitialControl();

            // When started with "-s", as the scheduler task does, the window hides to the tray
            // right after loading.
            if (command == "-s")
            {
                ShowHideApp(false);
            }
        }

        /// <summary>
        /// Shows the selected control's configs, or clears both the config list and the argument
        /// text when it has none. An "unableLoad.dat" file in the control's folder sets
        /// IsControlLoad to false and switches the button text to enableControl.
        /// </summary>
        private void controlsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(controlsListBox.SelectedItem is null))
            {
                List<String> configs = ControlManager.GetControlsConfigsName(ControlManager.ControlNames[controlsListBox.SelectedIndex]);

                if (configs != null)
                {
                    configListBox.ItemsSource = configs;
                }
                else
                {
                    configListBox.ItemsSource = null;
                    argumentsTextBox.Text = null;
                }

                if (System.IO.File.Exists(
                        System.IO.Path.Combine(ControlManager.ControlFolder,
                        ControlManager.ControlNames[controlsListBox.SelectedIndex],"unableLoad.dat")))
                {
                    IsControlLoad = false;
                    UnableLoadBtn.Content = LanguageHelper.LanguageUI.UI.enableControl;
                }
                else
                {
                    IsControlLoad = true;
                    UnableLoadBtn.Content = LanguageHelper.LanguageUI.UI.unableControl;
                }
            }
        }

        /// <summary>
        /// Deselecting a config clears the argument box.
        /// </summary>
        private void configListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(configListBox.SelectedItem is null))
            {
                argumentsTextBox.Text = ControlManager.GetConfigArgument(configListBox.SelectedIndex);
            }
            else
            {
                argumentsTextBox.Text = null;
            }
        }

        /// <summary>
        /// Set from the selected control's folder by controlsListBox_SelectionChanged, and true
        /// when no "unableLoad.dat" file is there.
        /// </summary>
        Boolean IsControlLoad = true;

        /// <summary>
        /// Creates or deletes the "unableLoad.dat" marker for the selected control depending on
        /// IsControlLoad. It then rereads the list, sets AlreadyChange and restores the selection
        /// from its saved index.
        /// </summary>
        private void UnableLoadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!(controlsListBox.SelectedItem is null))
            {
                int nowSelectControl = controlsListBox.SelectedIndex;

                #region 設定是否讀取
                String unableLoadPath =
                    System.IO.Path.Combine(ControlManager.ControlFolder,
                    ControlManager.ControlNames[nowSelectControl],"unableLoad.dat");
                // edit unableLoad

                if (IsControlLoad is false)
                {
                    File.Delete(unableLoadPath);
                    IsControlLoad = false;
                    UnableLoadBtn.Content = LanguageHelper.LanguageUI.UI.enableControl;
                }
                else if (IsControlLoad is true)
                {
                    FileStream fStream = new FileStream(unableLoadPath, FileMode.Create);
                    fStream.Close();

                    IsControlLoad = true;
                    UnableLoadBtn.Content = LanguageHelper.LanguageUI.UI.unableControl;
                }
                #endregion

                // reload the control from folder
                InitialControl();

                ControlManager.AlreadyChange = true;

                System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.ChangeLoadSuccess, "Restart the app");

                // select same control of list
                controlsListBox.SelectedIndex = nowSelectControl;

                // Keeps the reselected control visible after the list is rebound.
                controlsListBox.ScrollIntoView(controlsListBox.Items[nowSelectControl]);
            }
        }

        /// <summary>
        /// Only fills the text box with the default value; nothing is saved until SaveBtn_Click. A
        /// null default leaves the box unchanged.
        /// </summary>
        private void RestoreArgumentBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!(configListBox.SelectedItem is null))
            {
                String argument = ControlManager.GetConfigArgumentDefault(configListBox.SelectedIndex);

                if (!(argument is null))
                {
                    argumentsTextBox.Text = argument;
                    System.Windows.MessageBox.Show(LanguageHelper.LanguageText.Info.GetDefaultInfo, "default argument");
                }
            }
        }

        private void CloseBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseBtn.Source = closePresImage;
        }

        private void CloseBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseBtn.Source = closeImage;
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloseFunction();
        }

        /// <summary>
        /// DragMove requires the left mouse button to be down, which this MouseLeftButtonDown
        /// handler ensures.
        /// </summary>
        private void TitleLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The border turns black when the window is active and dark gray when it is inactive.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            ontrolBorder.BorderBrush = new SolidColorBrush(Colors.Black);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            ontrolBorder.BorderBrush = new SolidColorBrush(Colors.DarkGray);
        }
    }
}
