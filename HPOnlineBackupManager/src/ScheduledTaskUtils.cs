/*
 * Manages the daily backup task through the task scheduler library. It can create or update the
 * task with a new start time, check whether a task exists, delete one, or run one at once. Each
 * method opens its own ScheduledTasks object and disposes it in finally, closing any task it
 * opened before that.
 */
using System;
using TaskScheduler;
using System.Reflection;
using System.IO;

namespace HPOnlineBackupManager
{
    public static class ScheduledTaskUtils
    {
        /// <summary>
        /// Opens the task by name or, if it is absent, creates it to run SchBackupApp from this
        /// assembly's folder. It then sets a single daily trigger from the 12-hour time and saves
        /// the task.
        /// </summary>
        public static void BackupScheduler(string strStartHour, string strStartMinute, string strStartMeridian)
        {
            ScheduledTasks scheduledTasks = new ScheduledTasks();
            Task task = null;
            DailyTrigger dailyTrigger = null;

            try
            {
                task = scheduledTasks.OpenTask(BackupUtils.SchBackupTask);

                if (task == null)
                {
                    string path = Assembly.GetExecutingAssembly().Location;
                    string fullAssemblyName = Path.GetDirectoryName(path) + "\\" + BackupUtils.SchBackupApp;

                    task = scheduledTasks.CreateTask(BackupUtils.SchBackupTask);
                    task.ApplicationName = fullAssemblyName;
                    task.Comment = BackupUtils.SchBackupTask;
                }

                dailyTrigger = CreateTriggerAsPerTime(dailyTrigger, strStartHour, strStartMinute, strStartMeridian);
                // The new time replaces the triggers of an existing task
                task.Triggers.Clear();
                task.Triggers.Add(dailyTrigger);
                // An empty account name with no password is the scheduler's convention for the
                // local system account.
                task.SetAccountInformation("", null);
                task.Save();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (task != null)
                    task.Close();
                scheduledTasks.Dispose();
            }
        }

        /// <summary>
        /// GetTaskNames returns job file names, so .job is appended to the name before a
        /// case-insensitive compare; for example, Nightly matches nightly.job.
        /// </summary>
        public static bool ScheduledTaskExists(string taskName)
        {
            ScheduledTasks scheduledTasks = new ScheduledTasks();

            try
            {
                string[] taskNamesArray = scheduledTasks.GetTaskNames();


                foreach (string taskFileName in taskNamesArray)
                {

                    if (string.Equals(taskName + ".job", taskFileName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                throw;
            }
            finally
            {
                scheduledTasks.Dispose();
            }
        }

        public static void DeleteScheduler(string taskName)
        {
            ScheduledTasks scheduledTasks = new ScheduledTasks();
            try
            {
                scheduledTasks.DeleteTask(taskName);
            }
            catch
            {
                throw;
            }
            finally
            {
                scheduledTasks.Dispose();
            }
        }

        /// <summary>
        /// Converts a 12-hour time to a 24-hour trigger; the dailyTrigger argument is replaced, not
        /// read. 12 AM becomes hour 0, 12 PM stays 12, 7 PM becomes 19 and 9 AM stays 9. The
        /// meridian is compared in lower case and must not be null; any other meridian keeps the
        /// hour as given. Non-numeric hour or minute text makes Convert throw.
        /// </summary>
        public static DailyTrigger CreateTriggerAsPerTime(DailyTrigger dailyTrigger, string strStartHour, string strStartMinute, string strStartTimeMeridian)
        {
            if (strStartHour == "12" && strStartTimeMeridian.ToLower() == "am")
            {
                strStartHour = "00";
            }

            int startHour;
            if (strStartTimeMeridian.ToLower() == "pm" && strStartHour != "12")
            {
                startHour = Convert.ToInt16(strStartHour) + 12;
            }
            else
            {
                startHour = Convert.ToInt16(strStartHour);
            }
            int startMinute = Convert.ToInt16(strStartMinute);

            dailyTrigger = new DailyTrigger((short)startHour, (short)startMinute);
            return dailyTrigger;
        }
        /// <summary>
        /// Does nothing if the task isn't found; otherwise it saves the task and starts it now.
        /// </summary>
        public static void StartScheduledTask(string taskName)
        {
            ScheduledTasks scheduledTasks = new ScheduledTasks();
            Task task = null;

            task = scheduledTasks.OpenTask(taskName);
            try
            {
                if (task != null)
                {
                    task.Save();
                    task.Run();
                }
            }
            finally
            {
                if (task != null)
                    task.Close();
                scheduledTasks.Dispose();
            }
        }
    }
}
