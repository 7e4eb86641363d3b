/*
 * Stand-in for the COM interop of Windows Task Scheduler (namespace TaskScheduler), which no
 * package registry serves. It holds only the members AppAutoStart.AutoStartTaskScheduler uses.
 * It runs nothing at boot or logon: a registered task is only listed, by name, in a small file
 * under the local application data folder, until it is deleted. Collections count from 1, as
 * COM's do.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TaskScheduler
{
    public enum _TASK_ENUM_FLAGS
    {
        TASK_ENUM_HIDDEN = 1
    }

    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_BOOT = 8,
        TASK_TRIGGER_LOGON = 9
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_HIGHEST = 1
    }

    public enum _TASK_CREATION
    {
        TASK_CREATE_OR_UPDATE = 6
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_INTERACTIVE_TOKEN = 3
    }

    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);
        ITaskFolder GetFolder(string path);
        ITaskDefinition NewTask(int flags);
    }

    public interface ITaskFolder
    {
        IRegisteredTaskCollection GetTasks(int flags);
        void DeleteTask(string name, int flags);
        void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
    }

    public interface IRegisteredTaskCollection
    {
        int Count { get; }
        RegisteredTask this[int index] { get; }
    }

    public interface ITaskDefinition
    {
        RegistrationInfo RegistrationInfo { get; }
        TaskSettings Settings { get; }
        TriggerCollection Triggers { get; }
        ActionCollection Actions { get; }
        Principal Principal { get; }
    }

    public interface IExecAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
    }

    public class TaskSchedulerClass : ITaskService
    {
        /// <summary>
        /// Ignores every argument and connects to nothing, whereas the real service connects to the
        /// Task Scheduler on the named or local computer.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        /// <summary>
        /// Ignores the path: every folder shares the one list file, whereas the real call opens the
        /// folder at that path.
        /// </summary>
        public ITaskFolder GetFolder(string path)
        {
            return new TaskFolder();
        }

        public ITaskDefinition NewTask(int flags)
        {
            return new TaskDefinition();
        }
    }

    public class RegisteredTask
    {
        public string Name { get; set; }
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public class TaskSettings
    {
        public bool Enabled { get; set; }
    }

    public class Principal
    {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    public class TriggerCollection
    {
        /// <summary>
        /// Records nothing and returns nothing. The real Create adds a trigger of that type to the
        /// definition and returns it.
        /// </summary>
        public void Create(_TASK_TRIGGER_TYPE2 type)
        {
        }
    }

    public class ActionCollection
    {
        public object Create(_TASK_ACTION_TYPE type)
        {
            return new ExecAction();
        }
    }

    class ExecAction : IExecAction
    {
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    class TaskDefinition : ITaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskSettings Settings { get; } = new TaskSettings();
        public TriggerCollection Triggers { get; } = new TriggerCollection();
        public ActionCollection Actions { get; } = new ActionCollection();
        public Principal Principal { get; } = new Principal();
    }

    class TaskFolder : ITaskFolder
    {
        static readonly string ListFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskSchedulerStandIn", "tasks.txt");

        static List<string> ReadNames()
        {
            return File.Exists(ListFile) ? new List<string>(File.ReadAllLines(ListFile)) : new List<string>();
        }

        static void WriteNames(List<string> names)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ListFile));
            File.WriteAllLines(ListFile, names);
        }

        public IRegisteredTaskCollection GetTasks(int flags)
        {
            return new RegisteredTaskCollection(ReadNames());
        }

        public void DeleteTask(string name, int flags)
        {
            List<string> names = ReadNames();
            if (!names.Remove(name))
            {
                throw new FileNotFoundException("The task does not exist.", name);
            }
            WriteNames(names);
        }

        /// <summary>
        /// Keeps only the path as a name. The definition, credentials and logon type are ignored
        /// and nothing is returned, while the real call stores the whole task and returns the
        /// registered task.
        /// </summary>
        public void RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            List<string> names = ReadNames();
            if (!names.Contains(path))
            {
                names.Add(path);
            }
            WriteNames(names);
        }
    }

    class RegisteredTaskCollection : IRegisteredTaskCollection
    {
        readonly List<string> names;

        public RegisteredTaskCollection(List<string> names)
        {
            this.names = names;
        }

        public int Count
        {
            get { return names.Count; }
        }

        public RegisteredTask this[int index]
        {
            get { return new RegisteredTask { Name = names[index - 1] }; }
        }
    }
}
