/*
 * Kills the focused process and, after a Yes/No prompt, any running launcher process configured
 * for it. InitialControl must run before ControlFunction, because it stores the folder and fills
 * the launcher table. ChangeArgument rebuilds that table from the same folder. Loading first
 * creates a default ControlConfig.xml or reads the existing one. It then gathers each config's
 * Argument, splits the first Argument into brace groups and parses each group into a
 * program-to-launcher pair in launchers, which ControlFunction reads.
 */
namespace KillApp
{
    using HelperControl;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml;

    public class ProcessKiller : IControl
    {
        //變數名稱
        private string ControlFolder;

        private XmlDocument xmlDocument = new XmlDocument();
        private List<string> Arguments = new List<string>();
        private string filePath = "ControlConfig.xml";
        /// <summary>
        /// Maps a focus program's process name to the process name of its launcher. Each key can
        /// appear only once.
        /// </summary>
        private Dictionary<string, string> launchers = new Dictionary<string, string>();

        //**主功能**
        public void ControlFunction(ProcessInfo processInfo)
        {
            foreach (var process in Process.GetProcesses()) //遍歷 進程
            {
                if (process.Id == processInfo.ProcessID) //如果 進程ID 等於 焦點程式的進程ID
                {
                    process.Kill(); //殺死進程
                }

                // Every running process is checked against every pair. Both names must match
                // exactly, so one process can be offered for killing once per matching pair.
                foreach (KeyValuePair<string, string> pair in launchers)
                {
                    if (processInfo.ProcessName == pair.Key && process.ProcessName == pair.Value)
                    {
                        // The prompt defaults to No, so dismissing it leaves the launcher running.
                        if (MessageBox.Show($"Found the launcher name {pair.Value} for focus program name {pair.Key}", "Kill Process", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                        {
                            process.Kill();
                        }
                    }
                }
            }

        }

        public void InitialControl(string controlFolder)
        {
            ControlFolder = controlFolder;
            LoadAllData(ControlFolder);
        }

        public void ChangeArgument()
        {
            // Re-reads the XML from the folder saved by InitialControl, so this has no folder to
            // use until InitialControl has run.
            LoadAllData(ControlFolder);

        }

        private void LoadAllData(string controlFolder)
        {
            CheckFiles(controlFolder);
            LoadArgument();
            LoadLauncher(LoadLauncherFunction(0));
        }

        private void CheckFiles(string controlFolder) //--检查设置xml文件
        {
            // GetFileName strips the folder left by an earlier call, so repeated loads keep
            // pointing at controlFolder\ControlConfig.xml rather than nesting paths.
            filePath = Path.Combine(controlFolder, Path.GetFileName(filePath));
            // Both collections are rebuilt from scratch on every load. Without clearing, a reload
            // would duplicate arguments, and launchers.Add would throw on keys that already exist.
            launchers.Clear();
            Arguments.Clear();
            if (!File.Exists(filePath)) //如果 ControlConfig.xml(filePath) 文件不存在
            {
                new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite).Close(); //创建 ControlConfig.xml(filePath) 类型 ReadWrite
                // The same XmlDocument instance is reused, so whatever an earlier load left in it
                // is cleared before the new root is appended.
                xmlDocument.RemoveAll();
                XmlNode root = xmlDocument.AppendChild(xmlDocument.CreateElement("root")); //添加根节点及下级节点
                XmlNode configs = root.AppendChild(xmlDocument.CreateElement("configs"));
                var config = xmlDocument.CreateElement("config");
                config.SetAttribute("Name", "AppLauncher"); //创建进程内 Name = 内容
                // The default argument shows the format the parsers expect: brace groups, each
                // holding a bracketed program name followed by a bracketed launcher name.
                string startArgument = "{[processName][LauncherName]}{[processName2][LauncherName2]}";
                config.SetAttribute("Argument", startArgument);   //创建进程内 Argument = 内容
                config.SetAttribute("DefaultArgument", startArgument);    //创建进程内 DefaultArgument = 内容
                configs.AppendChild(config);
                XmlNode info = root.AppendChild(xmlDocument.CreateElement("info"));
                var description = xmlDocument.CreateElement("description");
                description.SetAttribute("Result", "Kill the active app.\nYou can set the launcher for app to kill together.\nArgument first is processName for match the launcher name.\nThe argument can set more."); //创建内部 Result = 内容
                var author = xmlDocument.CreateElement("author");
                author.SetAttribute("Result", "Sample Author");
                var version = xmlDocument.CreateElement("version");
                version.SetAttribute("Result", "v1.1");
                info.AppendChild(description);  //添加进程下级内容
                info.AppendChild(author);
                info.AppendChild(version);
                xmlDocument.Save(filePath); //保存 filePath
            }
            else
            {
                xmlDocument.Load(filePath); //加载(读取) filePath;
            }
        }

        private void LoadArgument()
        {
            XmlNode configs = xmlDocument.SelectSingleNode("root//configs"); //找到 configs 下級节点
            for (int i = 0; i < configs.ChildNodes.Count; i++) //訪問 所有 下級節點
            {
                // Every child of configs must carry an Argument attribute, in document order. Only
                // the first one is later parsed for launchers.
                Arguments.Add(configs.ChildNodes[i].Attributes.GetNamedItem("Argument").InnerText); //添加 Argument 变量到 arguments 表尾
            }
        }

        private void LoadLauncher(List<string> LauncherArguments)
        {
            foreach (string entry in LauncherArguments)
            {
                string programName = null;
                string launcherName = null;
                bool readingProgramName = true;

                // Entries that do not start with '[' are skipped and add no launcher.
                if (entry.First() == '[') //如果 entry 中首個 為 '['
                {
                    for (int i = 0; i < entry.Length; i++) //訪問 所有 entry 的 i 索引
                    {
                        if (entry[i] != '[') //如果 entry的第 i 個索引 不是 '['
                        {
                            if (entry[i] != ']') //如果 entry的第 i 個索引 不是 ']'
                            {
                                if (readingProgramName == true)
                                {
                                    programName += entry[i].ToString(); //添加內容到 programName
                                }
                                else
                                {
                                    launcherName += entry[i].ToString(); //添加內容到 launcherName
                                } 
                            }
                            else
                            {
                                // The first ']' switches collection from programName to
                                // launcherName and the second ends the entry, so "[a][b]"
                                // gives programName = "a", launcherName = "b".
                                if (readingProgramName == false)
                                {
                                    break;
                                }
                                readingProgramName = false;
                            }
                        }
                    }
                    // Dictionary.Add throws if the same program name already has a launcher, so
                    // each program can list only one launcher.
                    launchers.Add(programName, launcherName); //添加到 launchers
                }

            }
        }

        /// <summary>
        /// Splits Arguments[0] into the texts between '{' and '}'. Parsing starts at index, and
        /// nothing is returned unless that character is '{'. For example, "{[a][b]}{[c][d]}" gives
        /// "[a][b]" and "[c][d]".
        /// </summary>
        private List<string> LoadLauncherFunction(int index)
        {
            List<string> result = new List<string>();
            string Argument = Arguments[0]; 
            if (Argument[index] == '{') //如果 Argument的第 index 個索引 為 '{'
            {
                string pairText = null;
                for (int i = index; i < Arguments[0].Length; i++)
                {
                    // Every '{' is dropped, while any other character outside a group is kept in
                    // pairText. Such text is prepended to the next group.
                    if (Argument[i] != '{') //如果 Argument[i] 不是 '{'
                    {
                        if (Argument[i] != '}') //如果 Argument[i] 不是 '}'
                        {
                            pairText += Argument[i].ToString();
                        }
                        else
                        {
                            result.Add(pairText); //添加 pairText 序列 到 result 列表
                            // Resetting to null starts the next group empty. A trailing group with
                            // no closing '}' is never added.
                            pairText = null;
                        }
                    }
                }
            }
            return result;
        }
    }
}
