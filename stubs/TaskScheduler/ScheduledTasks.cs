// Stand-in for the task scheduler library (namespace TaskScheduler), with only the members the
// add-in calls. A saved task is the file <root>/tasks/<name>.job, where <root> is the environment
// variable HOMESERVER_ROOT ("D:\" when unset), so that every process sees the same tasks. Run starts
// the task's application at once (an .exe under Mono with the running mono runtime); NextRunTime is
// the next time of its daily triggers. Nothing here runs a task by itself at its time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace TaskScheduler
{
    /// <summary>
    /// The folder of saved tasks: opens, creates, lists and deletes them.
    /// </summary>
    public class ScheduledTasks : IDisposable
    {
        internal const string JobExtension = ".job";

        internal static string TasksFolder
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOMESERVER_ROOT") ?? @"D:\", "tasks"); }
        }

        internal static string TaskFile(string name)
        {
            return Path.Combine(TasksFolder, name + JobExtension);
        }

        /// <summary>
        /// The saved task of that name, or null when there is none.
        /// </summary>
        public Task OpenTask(string name)
        {
            string file = TaskFile(name);
            if (!File.Exists(file))
            {
                return null;
            }
            Task task = new Task(name);
            task.Load(file);
            return task;
        }

        /// <summary>
        /// A new task of that name; it is written by its Save. A name already taken is refused.
        /// </summary>
        public Task CreateTask(string name)
        {
            if (File.Exists(TaskFile(name)))
            {
                throw new ArgumentException("The task \"" + name + "\" already exists.", "name");
            }
            return new Task(name);
        }

        /// <summary>
        /// The file names ("&lt;name&gt;.job") of the saved tasks.
        /// </summary>
        public string[] GetTaskNames()
        {
            if (!Directory.Exists(TasksFolder))
            {
                return new string[0];
            }
            string[] files = Directory.GetFiles(TasksFolder, "*" + JobExtension);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }
            return files;
        }

        /// <summary>
        /// Deletes the saved task; false when there was none.
        /// </summary>
        public bool DeleteTask(string name)
        {
            string file = TaskFile(name);
            if (!File.Exists(file))
            {
                return false;
            }
            File.Delete(file);
            return true;
        }

        public void Dispose()
        {
            // Nothing is held open: every call reads or writes the task files at once.
        }
    }

    /// <summary>
    /// A task: the application it starts, a comment, the account it runs under and its triggers.
    /// </summary>
    public class Task
    {
        private readonly string name;
        private string applicationName = string.Empty;
        private string comment = string.Empty;
        private string accountName = string.Empty;
        private readonly List<DailyTrigger> triggers = new List<DailyTrigger>();

        internal Task(string name)
        {
            this.name = name;
        }

        public string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public List<DailyTrigger> Triggers
        {
            get { return triggers; }
        }

        /// <summary>
        /// The next time one of the daily triggers fires; DateTime.MinValue without triggers.
        /// </summary>
        public DateTime NextRunTime
        {
            get
            {
                DateTime now = DateTime.Now;
                DateTime next = DateTime.MinValue;
                foreach (DailyTrigger trigger in triggers)
                {
                    DateTime time = now.Date.AddHours(trigger.StartHour).AddMinutes(trigger.StartMinute);
                    if (time <= now)
                    {
                        time = time.AddDays(1);
                    }
                    if (next == DateTime.MinValue || time < next)
                    {
                        next = time;
                    }
                }
                return next;
            }
        }

        /// <summary>
        /// The account the task runs under; an empty name stands for the system account.
        /// </summary>
        public void SetAccountInformation(string accountName, string password)
        {
            this.accountName = accountName ?? string.Empty;
        }

        /// <summary>
        /// Writes the task to its file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(ScheduledTasks.TasksFolder);
            List<string> lines = new List<string>();
            lines.Add("ApplicationName=" + applicationName);
            lines.Add("Comment=" + comment);
            lines.Add("AccountName=" + accountName);
            foreach (DailyTrigger trigger in triggers)
            {
                lines.Add("DailyTrigger=" + trigger.StartHour.ToString("00") + ":" + trigger.StartMinute.ToString("00"));
            }
            File.WriteAllLines(ScheduledTasks.TaskFile(name), lines.ToArray());
        }

        internal void Load(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals < 0)
                {
                    continue;
                }
                string value = line.Substring(equals + 1);
                switch (line.Substring(0, equals))
                {
                    case "ApplicationName": applicationName = value; break;
                    case "Comment": comment = value; break;
                    case "AccountName": accountName = value; break;
                    case "DailyTrigger":
                        string[] time = value.Split(':');
                        triggers.Add(new DailyTrigger(short.Parse(time[0], CultureInfo.InvariantCulture), short.Parse(time[1], CultureInfo.InvariantCulture)));
                        break;
                }
            }
        }

        /// <summary>
        /// Starts the task's application now, without waiting for it.
        /// </summary>
        public void Run()
        {
            string application = applicationName.Replace('\\', Path.DirectorySeparatorChar);
            ProcessStartInfo startInfo = new ProcessStartInfo(application);
            startInfo.UseShellExecute = false;
            if (Type.GetType("Mono.Runtime") != null && application.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                // Under Mono a .NET program is started by the runtime that runs this process.
                startInfo.FileName = Process.GetCurrentProcess().MainModule.FileName;
                startInfo.Arguments = "\"" + application + "\"";
            }
            Process.Start(startInfo);
        }

        public void Close()
        {
            // The task holds no open file: Save wrote it whole.
        }
    }

    /// <summary>
    /// Fires every day at the given hour (0-23) and minute.
    /// </summary>
    public class DailyTrigger
    {
        private readonly short startHour;
        private readonly short startMinute;

        public DailyTrigger(short hour, short minutes)
        {
            startHour = hour;
            startMinute = minutes;
        }

        public short StartHour
        {
            get { return startHour; }
        }

        public short StartMinute
        {
            get { return startMinute; }
        }
    }
}
