/*
 * Loads interface text from plain-text files in the Language folder under the working directory.
 * GetLanguageFiles fills a menu with one item per file. Choosing one saves its file name in
 * application settings and runs the caller's close callback, leaving the new text for the next
 * LoadLanguage. LoadLanguage reads the saved file, falling back to DefaultLanguage.txt, and
 * assigns its lines by position to the static fields of the nested LanguageUI and LanguageText
 * groups.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Ontrol
{
    /// <summary>
    /// 语言管理器
    /// </summary>
    static class LanguageHelper
    {
        /// <summary>
        /// Callback run after a language is chosen, supplied by the caller.
        /// </summary>
        public delegate void CloseFunction();

        /// <summary>
        /// 获取语言文件夹下的语言
        /// </summary>
        public static void GetLanguageFiles(System.Windows.Controls.MenuItem LanguageItem, CloseFunction closeFunction)
        {
            // Every file in the folder counts, whatever its extension. The menu shows the name
            // without extension while the setting stores it with one, e.g. English.txt shows as
            // English.
            // A missing folder lists no files, so LoadLanguage still reaches its fallback check.
            var languageFolder = Path.Combine(Environment.CurrentDirectory, "Language");
            var LanguageFolders = Directory.Exists(languageFolder) ? Directory.GetFiles(languageFolder) : new string[0];
            LanguageItem.Items.Clear();
            foreach (var fileName in LanguageFolders)
            {
                var languageName = Path.GetFileNameWithoutExtension(fileName);
                var fileItem = new System.Windows.Controls.MenuItem()
                {
                    Header = languageName
                };
                // The handler captures this iteration's fileName, so each item saves its own file.
                fileItem.Click += (sender, e) =>
                {
                    // Stores the file name with extension, the form LoadLanguage combines with the
                    // folder path.
                    Ontrol.Properties.Settings.Default.Language = Path.GetFileName(fileName);
                    Ontrol.Properties.Settings.Default.Save();
                    MessageBox.Show(LanguageHelper.LanguageText.Info.reloadLanguage, "Reload language");
                    closeFunction.Invoke();
                };
                // Marks the item whose file name equals the saved setting.
                if (Path.GetFileName(fileName) == Ontrol.Properties.Settings.Default.Language)
                {
                    fileItem.IsChecked = true;
                }
                LanguageItem.Items.Add(fileItem);
            }
        }

        public static bool LoadLanguage(System.Windows.Controls.MenuItem LanguageItem, CloseFunction closeFunction)
        {
            // The menu is rebuilt before the file is checked, so it lists files even when loading
            // then fails.
            GetLanguageFiles(LanguageItem, closeFunction);
            var languagePath = Path.Combine(Environment.CurrentDirectory, "Language", Ontrol.Properties.Settings.Default.Language);

            // A missing selected file resets the setting to DefaultLanguage.txt and saves it; if
            // that file is missing too, nothing is loaded and false is returned.
            if (!File.Exists(languagePath))
            {
                languagePath = Path.Combine(Environment.CurrentDirectory, "Language", "DefaultLanguage.txt");
                Ontrol.Properties.Settings.Default.Language = "DefaultLanguage.txt";
                Ontrol.Properties.Settings.Default.Save();
                MessageBox.Show("Selected Language File is error.The app already set default language.", "Language File :");
                if (!File.Exists(languagePath))
                {
                    MessageBox.Show("Default Language File not exist.", "Language File :");
                    return false;
                }
            }
            Console.WriteLine(languagePath);
            if (File.Exists(languagePath))
            {
                try
                {
                    // Lines are used strictly by position, 37 in all: indices 0 to 2 menu, 3 and 4
                    // context menu, 5 language, 6 to 8 help, 9 to 17 main window, 18 to 22 control
                    // window, 23 to 35 messages and 36 the control window warning. Blank lines
                    // count and extra lines are ignored. A shorter file throws at the first
                    // missing index; that is caught and reported as false, while the fields
                    // already assigned keep their new text.
                    var lines = File.ReadAllLines(languagePath);
                    int i = 0;
                    LanguageUI.Menu.menu = lines[i];
                    LanguageUI.Menu.autoStart = lines[++i];
                    LanguageUI.Menu.hideNow = lines[++i];
                    LanguageUI.ContextMenu.show = lines[++i];
                    LanguageUI.ContextMenu.exit = lines[++i];
                    LanguageUI.Language.language = lines[++i];
                    LanguageUI.Help.help = lines[++i];
                    LanguageUI.Help.description = lines[++i];
                    LanguageUI.Help.about = lines[++i];
                    LanguageUI.UI.installedControl = lines[++i];
                    LanguageUI.UI.addControl = lines[++i];
                    LanguageUI.UI.removeControl = lines[++i];
                    LanguageUI.UI.enableControl = lines[++i];
                    LanguageUI.UI.unableControl = lines[++i];
                    LanguageUI.UI.selectedControlConfig = lines[++i];
                    LanguageUI.UI.argument = lines[++i];
                    LanguageUI.UI.saveConfig = lines[++i];
                    LanguageUI.UI.getDefaultArgument = lines[++i];

                    LanguageUI.UIControlWindow.ontrolControl = lines[++i];
                    LanguageUI.UIControlWindow.focusProgram = lines[++i];
                    LanguageUI.UIControlWindow.mainTitle = lines[++i];
                    LanguageUI.UIControlWindow.programName = lines[++i];
                    LanguageUI.UIControlWindow.selectYourControls = lines[++i];

                    LanguageText.Info.alreadyChange = lines[++i];
                    LanguageText.Info.SelectYourControl = lines[++i];
                    LanguageText.Info.AlreadyHasTheControl = lines[++i];
                    LanguageText.Info.AddFinish = lines[++i];
                    LanguageText.Info.errorAdd = lines[++i];
                    LanguageText.Info.errorRemove = lines[++i];
                    LanguageText.Info.ArgumentIsNull = lines[++i];
                    LanguageText.Info.SaveArgumentSuccess = lines[++i];
                    LanguageText.Info.ChangeLoadSuccess = lines[++i];
                    LanguageText.Info.GetDefaultInfo = lines[++i];
                    LanguageText.Info.NoDefaultArgument = lines[++i];
                    LanguageText.Info.DescriptionText = lines[++i];
                    LanguageText.Info.reloadLanguage = lines[++i];

                    LanguageText.InfoControlWindow.somethingCantRead = lines[++i];
                    return true;
                }
                catch (Exception)
                {
                    MessageBox.Show("language file is wrong.", "error");
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Not exist");
                return false;
            }
        }

        /// <summary>
        /// Static fields grouped by the window they label; they stay null until LoadLanguage
        /// assigns them.
        /// </summary>
        public static class LanguageUI
        {
            public struct Menu
            {
                public static string menu;
                public static string autoStart;
                public static string hideNow;
            }


            public struct ContextMenu
            {
                public static string show;
                public static string exit;
            }
            public struct Language
            {
                public static string language;
            }


            public struct Help
            {
                public static string help;
                public static string description;
                public static string about;
            }



            public struct UI
            {
                public static string installedControl;
                public static string addControl;
                public static string removeControl;
                public static string enableControl;
                public static string unableControl;
                public static string selectedControlConfig;
                public static string argument;
                public static string saveConfig;
                public static string getDefaultArgument;
            }

            public struct UIControlWindow
            {
                public static string ontrolControl;
                public static string focusProgram;
                public static string mainTitle;
                public static string programName;
                public static string selectYourControls;
            }
        }

        /// <summary>
        /// Message text for dialogs and tooltips, filled from the lines after the interface labels.
        /// </summary>
        public static class LanguageText
        {
            public struct Info
            {
                public static string alreadyChange;
                public static string SelectYourControl;
                public static string AlreadyHasTheControl;
                public static string AddFinish;
                public static string errorAdd;
                public static string errorRemove;
                public static string ArgumentIsNull;
                public static string SaveArgumentSuccess;
                public static string ChangeLoadSuccess;
                public static string GetDefaultInfo;
                public static string NoDefaultArgument;
                public static string DescriptionText;
                public static string reloadLanguage;
            }

            public struct InfoControlWindow
            {
                public static string somethingCantRead;
            }
        }
    }
}
