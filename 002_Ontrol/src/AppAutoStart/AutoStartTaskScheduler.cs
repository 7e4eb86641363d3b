/*
 * Manages a Windows Task Scheduler entry that relaunches the current executable with "-s" at boot
 * and at logon. Each method opens its own connection to the local service and works only in the
 * root task folder. CreateTaskScheduler deletes any same-named task found by IsExistsTask before
 * it registers a fresh definition, so repeated calls leave one entry.
 */
using System;

using System.Windows;
using System.Diagnostics;
using System.IO;
using TaskScheduler;

namespace AppAutoStart
{
    class AutoStartTaskScheduler
    {
        /// <summary>
        /// The main window passes this name to every check, create and delete call.
        /// </summary>
        public static String AppTaskName = "Ontrol_Startup";

        #region 工作排程器組態設定

        /// <summary>
        /// 取得工作排程器內的工作項目。
        /// </summary>
        public static IRegisteredTaskCollection GetAllTasks()
        {
            TaskSchedulerClass taskService = new TaskSchedulerClass();
            taskService.Connect(null, null, null, null);
            ITaskFolder taskFolder = taskService.GetFolder("\\");
            // TASK_ENUM_HIDDEN includes hidden tasks as well; subfolders are not searched.
            return taskFolder.GetTasks((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN);
        }

        /// <summary>
        /// 檢查是否已存在此工作項。
        /// </summary>
        /// <param name="taskName">工作名稱</param>
        /// <returns>回傳是否已存在</returns>
        public static bool IsExistsTask(string taskName)
        {
            bool bExists = false;
            IRegisteredTaskCollection taskCollection = GetAllTasks();
            // Task Scheduler COM collections are indexed from 1, and the name match is
            // case-sensitive.
            for (int i = 1; i <= taskCollection.Count; i++)
            {
                if (taskCollection[i].Name.Equals(taskName))
                {
                    bExists = true;
                    break;
                }
            }
            return bExists;
        }

        /// <summary>
        /// 刪除此工作項。
        /// </summary>
        /// <param name="taskName">工作名稱</param>
        public static void DeleteTask(string taskName)
        {
            ITaskService taskService = new TaskSchedulerClass();
            taskService.Connect(null, null, null, null);
            ITaskFolder taskFolder = taskService.GetFolder(@"\");
            // This call fails when no such task exists, so callers check IsExistsTask first.
            taskFolder.DeleteTask(taskName, 0);
        }

        /// <summary>
        /// 建立開機啟動的工作排程。
        /// </summary>
        /// <param name="taskName">工作名稱</param>
        public static void CreateTaskScheduler(string taskName)
        {
            try
            {
                // Deleting first replaces any older definition outright.
                if (IsExistsTask(taskName))
                {
                    DeleteTask(taskName);
                }

                // 通過 TaskScheduler 名稱空間下的 TaskSchedulerClass 類別的例項建立任務
                ITaskService taskService = new TaskSchedulerClass();
                taskService.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                ITaskDefinition taskDefinition = taskService.NewTask(0);

                // 任務建立人的資訊
                taskDefinition.RegistrationInfo.Author = "Ontrol";
                taskDefinition.RegistrationInfo.Description = "Start Ontrol with Windows";

                // 任務設定
                taskDefinition.Settings.Enabled = true;

                // 建立觸發器集合，啟動的觸發條件
                taskDefinition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT);
                // The task fires both at system boot and at each user logon.
                taskDefinition.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON);

                // 建立操作集合
                IExecAction taskAction = taskDefinition.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC) as IExecAction;

                // 建立任務啟動級別型別
                taskDefinition.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;

                // 開機自動啟動的程式
                taskAction.Path = Process.GetCurrentProcess().MainModule.FileName;
                // With "-s" the program starts hidden and shows only its tray icon.
                taskAction.Arguments = "-s";
                // The Parent of the executable path is its folder, e.g. C:\Tools\app.exe gives
                // C:\Tools.
                taskAction.WorkingDirectory = (new DirectoryInfo(Process.GetCurrentProcess().MainModule.FileName)).Parent.FullName;

                // 將任務定義註冊至工作計畫中
                ITaskFolder taskFolder = taskService.GetFolder("\\");

                // With no user name or password, the interactive token runs the task as the
                // logged-on user.
                taskFolder.RegisterTaskDefinition( // 工作計畫的建立作業
                    taskName, // 任務的名稱
                    taskDefinition, // 任務 ITaskDefinition 物件
                    (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, // 若工作名稱重複則取代
                    null, // 使用者名稱 
                    null, // 使用者密碼
                    _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN,
                    Type.Missing
                );

            }
            catch
            {
                // Any failure is reported in a message box and not rethrown.
                MessageBox.Show("error set auto start", "error");
            }
        }
        #endregion
    }
}
