/*
 * Starts the tray application. Main first runs Check to deal with other copies of the process,
 * then makes sure a logon task exists (registered disabled), and then runs
 * MyCustomApplicationContext. That context's constructor checks AxActiveLock1, loads settings,
 * starts the HTTP listener, serial port and socket servers that are set to auto-start, and then
 * builds the tray icon. Each scheduled-task method opens its own TaskService and looks the task up
 * by the shared taskName, so they can be called in any order. Most failures are caught where they
 * happen, and the stack trace is shown only when a showError flag is set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Microsoft.Win32.TaskScheduler;

namespace WeightScale
{
    internal static class Program
    {
        /// <summary>
        /// Name under which the task is registered in the root folder; every task method here looks
        /// it up by this value.
        /// </summary>
        public static string taskName = "TaskScheduler";
        /// <summary>
        /// The task action runs ELLALIN.exe from the startup folder, whatever name the running
        /// executable has.
        /// </summary>
        public static string executablePath = Application.StartupPath + "\\" + "ELLALIN.exe";

        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        private static void Main()
        {
            try
            {
                // Check runs first, so other copies are ended before this one registers the task
                // or opens any ports.
                Check();
                try
                {
                    // CreateTask only registers a task when none exists, so an existing task keeps
                    // its enabled state; errors are silent here.
                    CreateTask(false);
                }
                catch
                {
                    //ignore  
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // The context sets no MainForm, so the message loop keeps running until something
                // calls Application.Exit or ExitThread.
                Application.Run(new MyCustomApplicationContext());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stops the task only when GetInstances reports at least one running instance; a missing
        /// task is not treated as an error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopScheduledTask(bool showError)
        {
            try
            {
                using (var ts = new TaskService())
                {
                    var task = ts.GetTask(taskName);
                    if (task != null)
                    {
                        if (task.GetInstances().Any())
                        {
                            task.Stop();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (showError)
                {
                    MessageBox.Show(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// RegisterChanges is called only when the flag actually changes, so a task that is already
        /// disabled or missing leaves the scheduler untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisableScheduledTask(bool showError)
        {
            try
            {
                using (var ts = new TaskService())
                {
                    var task = ts.GetTask(taskName);
                    if (task != null)
                    {
                        if (task.Definition.Settings.Enabled)
                        {
                            task.Definition.Settings.Enabled = false;
                            task.RegisterChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (showError)
                {
                    MessageBox.Show(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns false both for a missing task and for any scheduler error, so a false result
        /// does not tell which case happened.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckEnableScheduledTask()
        {
            try
            {
                using (var ts = new TaskService())
                {
                    var task = ts.GetTask(taskName);
                    if (task != null)
                    {
                        return task.Definition.Settings.Enabled;
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike DisableScheduledTask, a missing task is created here through
        /// CreateTaskWithEnable, which registers it already enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnableScheduledTask(bool showError)
        {
            try
            {
                using (var ts = new TaskService())
                {
                    var task = ts.GetTask(taskName);
                    if (task != null)
                    {
                        if (!task.Definition.Settings.Enabled)
                        {
                            task.Definition.Settings.Enabled = true;
                            task.RegisterChanges();
                        }
                    }
                    else
                    {
                        // This opens a second TaskService while the outer one is still open;
                        // CreateTaskWithEnable checks again that the name is free before
                        // registering.
                        CreateTaskWithEnable(showError);
                    }
                }
            }
            catch (Exception ex)
            {
                if (showError)
                {
                    MessageBox.Show(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Builds the same definition as CreateTask but with Enabled true; it does nothing when a
        /// task named taskName already exists, so an existing disabled task stays disabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateTaskWithEnable(bool showError)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    if (ts.GetTask(taskName) == null)
                    {
                        var td = ts.NewTask();
                        td.RegistrationInfo.Description = "";
                        td.Principal.RunLevel =
                        TaskRunLevel.Highest; // set the task to run with administrative privileges  
                        var trigger = new LogonTrigger();
                        td.Triggers.Add(trigger);
                        var action = new ExecAction(executablePath);
                        td.Actions.Add(action);
                        td.Settings.StartWhenAvailable = true;
                        td.Settings.AllowDemandStart = true;
                        td.Settings.StopIfGoingOnBatteries = false;
                        td.Settings.DisallowStartOnRemoteAppSession = false;
                        td.Settings.DisallowStartIfOnBatteries = false;
                        // TimeSpan.Zero removes the run time limit, so the scheduler does not stop
                        // the app after a fixed time; the battery settings above likewise keep it
                        // from being stopped or blocked on battery power.
                        td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                        td.Settings.Enabled = true;
                        // Registering under taskName in the root folder is what lets GetTask in
                        // the other methods find it.
                        ts.RootFolder.RegisterTaskDefinition(taskName, td);
                    }
                }
            }
            catch (Exception ex)
            {
                if (showError)
                {
                    MessageBox.Show(ex.StackTrace);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateTask(bool showError)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    if (ts.GetTask(taskName) == null)
                    {
                        var td = ts.NewTask();
                        td.RegistrationInfo.Description = "";
                        td.Principal.RunLevel =
                        TaskRunLevel.Highest; // set the task to run with administrative privileges  
                        var trigger = new LogonTrigger();
                        td.Triggers.Add(trigger);
                        var action = new ExecAction(executablePath);
                        td.Actions.Add(action);
                        td.Settings.StartWhenAvailable = true;
                        td.Settings.AllowDemandStart = true;
                        td.Settings.StopIfGoingOnBatteries = false;
                        td.Settings.DisallowStartOnRemoteAppSession = false;
                        td.Settings.DisallowStartIfOnBatteries = false;
                        td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                        // With Enabled false the task exists but does not start at logon until
                        // EnableScheduledTask turns it on.
                        td.Settings.Enabled = false;
                        ts.RootFolder.RegisterTaskDefinition(taskName, td);
                    }
                }
            }
            catch (Exception ex)
            {
                if (showError)
                {
                    MessageBox.Show(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// A single try surrounds each loop, so one failed Kill ends that loop at that process and
        /// startup carries on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Check()
        {
            try
            {
                var name = Process.GetCurrentProcess()
                    .ProcessName;
                // The name is compared up to its first dot against the localized ELLALIN entry.
                if (name.Split('.')[0] == GlobalStatic.Localization["ELLALIN"])
                {
                    var prog = Process.GetProcessesByName(name);
                    foreach (var p in prog)
                    {
                        // With two or more matches every other copy is killed, and this one goes
                        // on.
                        if (prog.Length > 1 && p.Id != Process.GetCurrentProcess().Id)
                        {
                            p.Kill();
                        }
                    }
                }
                else
                {
                    // GetProcessesByName(name) also returns this process, so when the name does
                    // not match, every process with that name is killed, this one included.
                    var prog = Process.GetProcessesByName(name);
                    foreach (var p in prog)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// All startup work runs in the constructor, before Application.Run starts the message
        /// loop.
        /// </summary>
        public class MyCustomApplicationContext : ApplicationContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public MyCustomApplicationContext()
            {
                try
                {
                    try
                    {
                        // FirstDialog is reused unless it is missing or disposed; its
                        // AxActiveLock1 member supplies the registration data read below.
                        if (GlobalStatic.FirstDialog == null)
                        {
                            GlobalStatic.FirstDialog = new Dialog();
                        }

                        if (GlobalStatic.FirstDialog.IsDisposed)
                        {
                            GlobalStatic.FirstDialog = new Dialog();
                        }
                    }
                    catch
                    {
                        //ignore
                    }

                    try
                    {
                        // A LastRunDate later than the current clock is shown with the localized
                        // ACTIVELOCK1LASTRUNDATEERROR text.
                        if (GlobalStatic.FirstDialog.AxActiveLock1.LastRunDate > DateTime.Now)
                        {
                            MessageBox.Show(GlobalStatic.Localization["ACTIVELOCK1LASTRUNDATEERROR"]);
                            Application.Exit();
                        }
                    }
                    catch
                    {
                        //ignore
                    }

                    try
                    {
                        // Any error while reading RegisteredUser counts as unregistered.
                        GlobalStatic.isReg = GlobalStatic.FirstDialog.AxActiveLock1.RegisteredUser;
                    }
                    catch
                    {
                        GlobalStatic.isReg = false;
                    }

                    // For an unregistered copy, a Counter above 50 or more than 15 UsedDays sets
                    // blockSoftware: Counter 51 with UsedDays 3 blocks, while Counter 50 with
                    // UsedDays 15 does not. The timer is started with 10 for every unregistered
                    // copy, whether it is blocked or not.
                    if (GlobalStatic.isReg == false)
                    {
                        if (GlobalStatic.FirstDialog.AxActiveLock1.Counter > 50)
                        {
                            GlobalStatic.blockSoftware = true;
                        }

                        if (GlobalStatic.FirstDialog.AxActiveLock1.UsedDays > 15)
                        {
                            GlobalStatic.blockSoftware = true;
                        }

                        GlobalStatic.StartAutoExitTimer(10);
                    }
                    else
                    {
                        GlobalStatic.blockSoftware = false;
                    }

                    // The auto-start flags tested below are read after ReadParam has run.
                    GlobalStatic.ReadParam();

                    if (GlobalStatic.autoStart)
                    {
                        GlobalStatic.myHttpListener.Start(false);
                    }

                    if (GlobalStatic.serialAutoStart)
                    {
                        // Open(false) reports a failed port only through its returned string,
                        // which is discarded here, so startup goes on without a message.
                        MySerialCore.Open(false);
                    }

                    if (GlobalStatic.socketAutoStart)
                    {
                        GlobalStatic.webSocketServerManager.Start();
                    }

                    if (GlobalStatic.clientsocketAutoStart)
                    {
                        GlobalStatic.clientwebSocketServerManager.Start();
                    }

                    // SetTrayIcon and Set run before MyMenu.contextMenu is assigned to
                    // trayIcon.ContextMenu; a failure in any earlier step skips all three and
                    // lands in the catch below.
                    MyMenu.SetTrayIcon();
                    MyMenu.Set();
                    MyMenu.trayIcon.ContextMenu = MyMenu.contextMenu;
                }
                catch (Exception ex)
                {
                    // Any failure that reaches this catch shows its message and ends the process
                    // with exit code 1.
                    MessageBox.Show(ex.Message);
                    try
                    {
                        // Application.Run has not started yet, so Application.Exit would not end it.
                        Environment.Exit(1);
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }
        }
    }
}
