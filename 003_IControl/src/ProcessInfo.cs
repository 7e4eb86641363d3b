using System;

namespace HelperControl
{
    /// <summary>
    /// The focused program as Ontrol read it when the control window opened.
    /// </summary>
    public class ProcessInfo
    {
        public IntPtr ProcessHandle;
        public uint ProcessID;
        public string ProcessName;
        public string ProcessFilePath;
        public string MainWindowTitle;
    }
}
