/*
 * Manages plugin folders kept under a Controls directory beside the working directory. Each folder
 * holds OnControl.dll, an optional icon and ControlConfig.xml. Callers must fill ControlNames
 * first. LoadControls then instantiates each folder's IControl type into controls and records
 * which names loaded; GetControlListExistInApp and the control window's list index both rely on
 * that record. GetControlList and GetControlListExistInApp turn folders into WPF list items, with
 * icons and with tooltips read from the XML info section. GetControlsConfigsName loads the shared
 * doc, and GetConfigArgument, GetConfigArgumentDefault and EditConfigArgument then read or write
 * that same document, so that call must come first for the same control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Ontrol
{
    /// <summary>
    /// Wraps one instantiated plugin; entries in controls keep the order of the loaded names in
    /// ControlNames.
    /// </summary>
    public class OnControl
    {
        public HelperControl.IControl Control;
        public string Name;
    }
    /// <summary>
    /// 控件管理器
    /// </summary>
    static class ControlManager
    {
        /// <summary>
        /// Picks which of the three info attributes GetControlsInfo returns.
        /// </summary>
        public enum controlInfo
        {
            description, author, version
        }

        /// <summary>
        /// Null until LoadControls runs; each call replaces it with a new list.
        /// </summary>
        public static List<OnControl> controls;

        /// <summary>
        /// Resolved once from the working directory when the class is first used, so a later
        /// directory change does not move it.
        /// </summary>
        public static string ControlFolder = Path.Combine(Environment.CurrentDirectory, "Controls");
        public static bool AlreadyChange = false;


        /// <summary>
        /// All controls in control folder
        /// </summary>
        public static List<string> ControlNames = new List<string>();
        /// <summary>
        /// Names whose plugin was instantiated by the latest LoadControls, which clears it first.
        /// </summary>
        private static List<string> ControlsExistInApp = new List<string>();


        /// <summary>
        /// Shared by the config methods and holds whichever ControlConfig.xml
        /// GetControlsConfigsName loaded last; GetControlsInfo uses its own local document instead.
        /// </summary>
        static XmlDocument doc = new XmlDocument();

        /// <summary>
        /// 将全部控件数据封装成list
        /// </summary>
        /// <returns></returns>
        public static List<ListBoxItem> GetControlList()
        {
            List<ListBoxItem> listBoxItems = new List<ListBoxItem>();
            // Builds one item per folder name whether or not it loaded: a load-state marker, the
            // icon, a name label and a three-part tooltip.
            foreach (var control in ControlNames)
            {
                string ControlIconPath = null;
                string pngPath = Path.Combine(ControlFolder, control, "Control.png");
                string icoPath = Path.Combine(ControlFolder, control, "Control.ico");
                string jpgPath = Path.Combine(ControlFolder, control, "Control.jpg");
                // Icons are tried in the order png, ico, jpg, and the first existing file wins;
                // with none, a bundled image is used below.
                if (File.Exists(pngPath))
                {
                    ControlIconPath = pngPath;
                }
                else if (File.Exists(icoPath))
                {
                    ControlIconPath = icoPath;
                }
                else if (File.Exists(jpgPath))
                {
                    ControlIconPath = jpgPath;
                }
                StackPanel panel_Control = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal
                };
                System.Windows.Controls.Image HaveControl = new System.Windows.Controls.Image
                {
                    Width = 25,
                    Height = 25,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                // The unableLoad.dat marker file is what makes GetControl skip a folder, so its
                // presence shows the disabled marker.
                if (File.Exists(Path.Combine(ControlFolder, control, "unableLoad.dat")))
                {
                    HaveControl.Source = new BitmapImage(new Uri("Resources/UnLoaded.png", UriKind.Relative));
                }
                else
                {
                    HaveControl.Source = new BitmapImage(new Uri("Resources/Loaded.png", UriKind.Relative));
                }
                System.Windows.Controls.Image image = new System.Windows.Controls.Image
                {
                    Width = 25,
                    Height = 25
                };

                //控件中不存在图片
                if (ControlIconPath == null)
                {
                    image.Source = new BitmapImage(new Uri(@"Resources/助手.png", UriKind.Relative));
                }
                else
                {
                    image.Source = ReadIcon(ControlIconPath);
                }
                panel_Control.Children.Add(HaveControl);
                panel_Control.Children.Add(image);
                panel_Control.Children.Add(new Label
                {
                    Content = control,
                });

                string toolTip = null;
                // toolTip starts null, and concatenating onto null yields the new text alone. Each
                // assignment is evaluated fully before it is stored. So if the author lookup
                // throws, toolTip keeps only the description part; if the description lookup
                // throws, it stays null and no tooltip is set.
                try
                {
                    toolTip += "Description :" + Environment.NewLine + GetControlsInfo(control, controlInfo.description) + Environment.NewLine;

                    toolTip += Environment.NewLine + "Author :" + Environment.NewLine + GetControlsInfo(control, controlInfo.author) + Environment.NewLine;

                    toolTip += Environment.NewLine + "Version :" + Environment.NewLine + GetControlsInfo(control, controlInfo.version) + Environment.NewLine;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "error");
                }
                var item = new ListBoxItem()
                {
                    Content = panel_Control,
                };
                if (toolTip != null)
                {
                    item.ToolTip = toolTip;
                }

                listBoxItems.Add(item);
            }
            return listBoxItems;
        }

        /// <summary>
        /// 获取可以使用的控件
        /// </summary>
        /// <returns></returns>
        public static List<ListBoxItem> GetControlListExistInApp()
        {
            List<ListBoxItem> listBoxItems = new List<ListBoxItem>();
            // Same layout as GetControlList, but only for names LoadControls instantiated, without
            // the load marker and with only the description. It walks ControlNames in the same
            // order LoadControls did, so item i here is controls[i].
            foreach (var control in ControlNames)
            {
                if (ExistInApp(control))
                {
                    string ControlIconPath = null;
                    string pngPath = Path.Combine(ControlFolder, control, "Control.png");
                    string icoPath = Path.Combine(ControlFolder, control, "Control.ico");
                    string jpgPath = Path.Combine(ControlFolder, control, "Control.jpg");
                    if (File.Exists(pngPath))
                    {
                        ControlIconPath = pngPath;
                    }
                    else if (File.Exists(icoPath))
                    {
                        ControlIconPath = icoPath;
                    }
                    else if (File.Exists(jpgPath))
                    {
                        ControlIconPath = jpgPath;
                    }
                    StackPanel panel_Control = new StackPanel
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal
                    };
                    System.Windows.Controls.Image image = new System.Windows.Controls.Image
                    {
                        Width = 25,
                        Height = 25
                    };
                    //控件中不存在图片
                    if (ControlIconPath == null)
                    {
                        image.Source = new BitmapImage(new Uri(@"Resources/助手.png", UriKind.Relative));
                    }
                    else
                    {
                        image.Source = ReadIcon(ControlIconPath);
                    }
                    panel_Control.Children.Add(image);
                    panel_Control.Children.Add(new Label
                    {
                        Content = control,
                    });

                    string toolTip = null;
                    try
                    {
                        // On failure toolTip stays null, so the item gets no tooltip.
                        toolTip += "Description :" + Environment.NewLine + GetControlsInfo(control, controlInfo.description);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "error:");
                    }

                    var item = new ListBoxItem()
                    {
                        Content = panel_Control,
                    };
                    if (toolTip != null)
                    {
                        item.ToolTip = toolTip;
                    }
                    listBoxItems.Add(item);
                }
            }
            return listBoxItems;
        }

        /// <summary>
        /// 将控件文件夹下的文件复制到程序控件路径
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destPath"></param>
        static void CopyDirectory(string sourcePath, string destPath)
        {
            // Recreates the source folder by name inside destPath and copies into it recursively,
            // overwriting same-named files; e.g. copying D:\x\Foo into Controls yields
            // Controls\Foo with the same subtree.
            string directoryName = Path.GetFileName(sourcePath);
            DirectoryInfo destDir = Directory.CreateDirectory(Path.Combine(destPath, directoryName));
            foreach (string item in Directory.GetFileSystemEntries(sourcePath))
            {
                if (Directory.Exists(item))
                {
                    //复制文件夹中的文件
                    CopyDirectory(item, destDir.FullName);
                }
                else
                {
                    //直接复制文件到控件文件夹中
                    File.Copy(item, Path.Combine(destDir.FullName, Path.GetFileName(item)), true);
                }
            }
        }


        /// <summary>
        /// Returns true only for the exact, case-sensitive names explorer and idle, lowercased as
        /// HelperActive passes them.
        /// </summary>
        public static bool UnFocusProcessName(string processName)
        {
            List<string> ignoreProcessName = new List<string>();
            ignoreProcessName.Add("explorer");
            ignoreProcessName.Add("idle");
            foreach (var item in ignoreProcessName)
            {
                if (processName == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 载入所有控件并实例化
        /// </summary>
        public static void LoadControls()
        {
            // Each loaded plugin is appended in ControlNames order; folders that fail or carry
            // unableLoad.dat are left out of both lists.
            controls = new List<OnControl>();
            ControlsExistInApp.Clear();
            foreach (var item in ControlNames)
            {
                HelperControl.IControl iControl = GetControl(item);
                if (iControl != null)
                {
                    ControlsExistInApp.Add(item);
                    OnControl onControl = new OnControl
                    {
                        Control = iControl,
                        Name = item,
                    };
                    controls.Add(onControl);
                }
            }
        }

        /// <summary>
        /// 尝试获取控件的类
        /// </summary>
        /// <param name="controlName">控件名</param>
        /// <returns></returns>
        static HelperControl.IControl GetControl(string controlName)
        {
            try
            {
                string files_DLL = Path.Combine(ControlFolder, controlName, "OnControl.dll");
                string ignoreFilePath = Path.Combine(ControlFolder, controlName, "unableLoad.dat");
                // A folder with unableLoad.dat is not loaded and yields null.
                if (!File.Exists(ignoreFilePath))
                {
                    Assembly assembly = Assembly.LoadFile(files_DLL);
                    foreach (Type type in assembly.GetTypes())
                    {
                        // Matches by the interface's simple name; the first such type in the
                        // assembly's type order is created through its parameterless constructor.
                        if (type.GetInterface("IControl") != null)
                        {
                            return (HelperControl.IControl)Activator.CreateInstance(type);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing library, a type that fails to load, no
                // parameterless constructor or a failed cast, shows this message and falls through
                // to return null.
                MessageBox.Show("cant read control", "error");
            }
            return null;
        }


        /// <summary>
        /// 将已有控件添加到程序目录中
        /// </summary>
        /// <param name="controlFolderPath">需要添加的控件的文件夹路径</param>
        /// <param name="controlName">控件名字</param>
        /// <returns>是否添加成功</returns>
        public static bool AddControl(string controlFolderPath, out string controlName)
        {
            string dllPath = Path.Combine(controlFolderPath, "OnControl.dll");
            string iControlDllPath = Path.Combine(controlFolderPath, "IControl.dll");
            // A folder is accepted only if it holds both OnControl.dll and IControl.dll;
            // controlName is set to the folder's name in either case so callers can report it.
            if (!File.Exists(dllPath) || !File.Exists(iControlDllPath))
            {
                controlName = new DirectoryInfo(controlFolderPath).Name;
                return false;
            }
            controlName = new DirectoryInfo(controlFolderPath).Name;
            // If a folder of the same name already exists under ControlFolder, its files are
            // overwritten; copy errors are not caught here.
            CopyDirectory(controlFolderPath, ControlFolder);
            return true;
        }

        /// <summary>
        /// 指定控件是否存在于被应用的控件
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        static bool ExistInApp(string name)
        {
            foreach (var item in ControlsExistInApp)
            {
                if (name == item)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 根据已有的controlnames中的控件删除控件
        /// </summary>
        /// <param name="index">删除的应用区中的控件索引</param>
        public static bool RemoveControl(int index)
        {
            // Only names that were not instantiated may be deleted; an index outside ControlNames
            // throws here, outside the try.
            if (!ExistInApp(ControlNames[index]))
            {
                try
                {
                    // Deletes by position in Directory.GetDirectories, so this expects that
                    // listing and ControlNames to share the same order; any delete error gives
                    // false.
                    Directory.Delete(Directory.GetDirectories(ControlFolder)[index], true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取控件配置名
        /// </summary>
        /// <param name="controlName">控件名</param>
        /// <returns></returns>
        public static List<string> GetControlsConfigsName(string controlName)
        {
            // Loads into the shared doc and returns each child of root's configs element by its
            // Name attribute, in document order. A position in this list is the ConfigIndex the
            // argument methods expect. Returns null when the file is missing.
            string xmlPath = Path.Combine(ControlFolder, controlName, "ControlConfig.xml");
            if (File.Exists(xmlPath))
            {
                doc.Load(xmlPath);
                XmlNodeList xmlNodes = doc.SelectSingleNode("root//configs").ChildNodes;
                List<string> ConfigNames = new List<string>();
                for (int i = 0; i < xmlNodes.Count; i++)
                {
                    // A child without a Name attribute makes GetNamedItem return null, and this
                    // line throws.
                    ConfigNames.Add(xmlNodes[i].Attributes.GetNamedItem("Name").InnerText);
                }
                return ConfigNames;
            }
            return null;
        }

        /// <summary>
        /// 获取控件介绍
        /// </summary>
        /// <param name="controlName"></param>
        /// <returns></returns>
        public static string GetControlsInfo(string controlName, controlInfo controlInfo)
        {
            string xmlPath = Path.Combine(ControlFolder, controlName, "ControlConfig.xml");
            if (File.Exists(xmlPath))
            {
                // All three info attributes are read on every call, so a missing description,
                // author or version node throws whichever field is requested, and callers catch
                // it.
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlPath);
                string description = doc.SelectSingleNode("root//info//description").Attributes.GetNamedItem("Result").InnerText;
                string author = doc.SelectSingleNode("root//info//author").Attributes.GetNamedItem("Result").InnerText;
                string version = doc.SelectSingleNode("root//info//version").Attributes.GetNamedItem("Result").InnerText;
                switch (controlInfo)
                {
                    case controlInfo.description:
                        return description;
                    case controlInfo.author:
                        return author;
                    case controlInfo.version:
                        return version;
                    default:
                        break;
                }
                return null;
            }
            return null;
        }

        public static BitmapImage ReadIcon(string IconPath)
        {
            if (System.IO.File.Exists(IconPath))
            {
                // The whole file is read into memory and the image decodes from a MemoryStream, so
                // the file handle is released when the using block ends. Returns null when the
                // path does not exist.
                using (BinaryReader binaryReader = new BinaryReader(System.IO.File.Open(IconPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    FileInfo fileInfo = new FileInfo(IconPath);
                    byte[] readBytes = binaryReader.ReadBytes((int)fileInfo.Length);
                    binaryReader.Close();
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = new System.IO.MemoryStream(readBytes);
                    bi.EndInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    return bi;
                }
            }
            else
            {
                return null;
            }
        }

        public static string GetConfigArgument(int index)
        {
            // Reads the config at position index from the document loaded by the latest
            // GetControlsConfigsName; a missing Argument attribute throws to the caller.
            return doc.SelectSingleNode("root//configs").ChildNodes[index].Attributes.GetNamedItem("Argument").InnerText;
        }

        public static string GetConfigArgumentDefault(int index)
        {
            try
            {
                // A missing DefaultArgument attribute makes GetNamedItem return null, which throws
                // and becomes the message box and a null result.
                return doc.SelectSingleNode("root//configs").ChildNodes[index].Attributes.GetNamedItem("DefaultArgument").InnerText;
            }
            catch (Exception)
            {
                MessageBox.Show(LanguageHelper.LanguageText.Info.NoDefaultArgument, "No default argument");
                return null;
            }
        }


        /// <summary>
        /// 编辑控件参数
        /// </summary>
        /// <param name="ControlName">控件名</param>
        /// <param name="ConfigIndex">配置索引</param>
        /// <param name="argument">参数</param>
        public static void EditConfigArgument(string ControlName, int ConfigIndex, string argument)
        {
            // Changes the shared doc in memory and writes the whole document to ControlName's
            // file, so doc must have been loaded from that same control's config.
            doc.SelectSingleNode("root//configs").ChildNodes[ConfigIndex].Attributes.GetNamedItem("Argument").InnerText = argument;
            SaveDoc(ControlName);
        }

        /// <summary>
        /// 保存Doc
        /// </summary>
        static void SaveDoc(string controlName)
        {
            // Overwrites the control's ControlConfig.xml with the current shared document.
            string xmlPath = Path.Combine(ControlFolder, controlName, "ControlConfig.xml");
            doc.Save(xmlPath);
        }
    }
}
