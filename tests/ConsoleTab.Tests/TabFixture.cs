/*
 * Shared test scaffolding for the console tab. TabFixture makes a temporary server root, exports
 * it as HOMESERVER_ROOT (and S3_ENDPOINT when unset), then starts the backup service under
 * mono-service and waits for its lock file and socket. TabWindow hosts a HomeServerTabExtender in
 * a shown form with a RecordingConsole and reaches its private fields and handlers by reflection.
 * WithDialog and CloseMessageBoxes drive modal windows from a 200 ms WinForms timer that keeps
 * ticking inside their modal loops, and Wait pumps messages while polling so those timers run.
 * Tests run one at a time because environment variables and the service are shared by the whole
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HPOnlineBackupManager;
using Microsoft.HomeServer.Extensibility;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ConsoleTab.Tests
{
    /// <summary>
    /// One server root folder and one running backup service (started as its README says, with
    /// mono-service) for all the console tab tests.
    /// </summary>
    public sealed class TabFixture : IDisposable
    {
        public readonly string Root;
        /// <summary>
        /// Twelve of a fresh GUID's 32 hex digits follow "ctab", giving each run its own bucket
        /// name.
        /// </summary>
        public readonly string Bucket = "ctab" + Guid.NewGuid().ToString("N").Substring(0, 12);
        /// <summary>
        /// Process id read from the lock file. StopService uses it, so StartService must have run
        /// first.
        /// </summary>
        private int servicePid;

        public TabFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "consoletab-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "shares"));
            // Set before the service starts, so the child process inherits this root.
            Environment.SetEnvironmentVariable("HOMESERVER_ROOT", Root);
            // An endpoint already given in the environment is kept; otherwise a local S3 server on
            // port 4568 is used.
            if (Environment.GetEnvironmentVariable("S3_ENDPOINT") == null)
                Environment.SetEnvironmentVariable("S3_ENDPOINT", "http://127.0.0.1:4568");
            StartService();
        }

        public string Share(string name) { return Path.Combine(Path.Combine(Root, "shares"), name); }

        public void StartService()
        {
            // The service binaries are taken from the bin folder two levels above the test output
            // folder.
            string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
            string lockFile = Path.Combine(Root, "service.lock");
            string socket = Path.Combine(Path.GetTempPath(), "HPOnlineBackupService");
            // Going back one second lets a socket stamped in the same second as the launch pass
            // the freshness check below, while one left by an earlier run does not.
            DateTime started = DateTime.Now.AddSeconds(-1);
            ProcessStartInfo psi = new ProcessStartInfo("mono-service",
                "-l:" + lockFile + " -d:" + bin + " " + Path.Combine(bin, "HPOnlineBackupService.exe"));
            psi.UseShellExecute = false;
            // The launcher exiting is not taken as readiness; that is checked separately below.
            Process.Start(psi).WaitForExit();
            // Ready means the lock file holds text and the IPC socket was written since launch.
            // After 30 seconds the result is ignored, so the pid parse below fails if the lock
            // file is still missing or empty.
            Wait(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim().Length > 0
                && File.Exists(socket) && File.GetLastWriteTime(socket) >= started, 30);
            servicePid = int.Parse(File.ReadAllText(lockFile).Trim());
        }

        public void StopService()
        {
            // GetProcessById throws if no process with that id is running.
            Process service = Process.GetProcessById(servicePid);
            service.Kill();
            service.WaitForExit(10000);
            // Removing the lock file marks the service as stopped, which Dispose checks, and lets
            // a later StartService wait for a new pid.
            File.Delete(Path.Combine(Root, "service.lock"));
        }

        public void Dispose()
        {
            // The service is stopped only if its lock file still exists, so a test that already
            // called StopService does not stop it twice.
            if (File.Exists(Path.Combine(Root, "service.lock"))) StopService();
            // Errors while deleting the temporary root are ignored, so cleanup cannot fail the
            // run.
            try { Directory.Delete(Root, true); } catch { }
        }

        /// <summary>Saves the account keys and this run's bucket through the manager's settings file.</summary>
        public void Configure()
        {
            BackupConfigSettings settings = new BackupConfigSettings();
            settings.LoadSettings();
            settings.AmazonS3AccessKey = "S3RVER";
            settings.AmazonS3SecretKey = "S3RVER";
            // The per-run bucket keeps each run's objects apart on the shared S3 endpoint.
            settings.BucketName = Bucket;
            settings.SaveSettings();
        }

        /// <summary>
        /// Polls every 50 ms and pumps the message loop each time, so timers and posted UI work on
        /// this thread run. After the deadline it checks once more and returns that result.
        /// </summary>
        public static bool Wait(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>
    /// Test case orderer that sorts cases by method name with the default string comparer, so a
    /// class that uses it runs its tests in that fixed order.
    /// </summary>
    public class ByName : Xunit.Sdk.ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : Xunit.Abstractions.ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }

    /// <summary>Records what the tab asks of the console, as the console host would receive it.</summary>
    public class RecordingConsole : IConsoleServices
    {
        /// <summary>
        /// One string per call: the method name, then its arguments separated by spaces, in the
        /// order the tab made them.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public void EnableSettingsApply() { Calls.Add("EnableSettingsApply"); }
        public void OpenHelp(string helpFile, string topic) { Calls.Add("OpenHelp " + helpFile + " " + topic); }
        public void OpenUrl(string url) { Calls.Add("OpenUrl " + url); }
        public void OpenSettings(Guid settingsGuid) { Calls.Add("OpenSettings " + settingsGuid); }
    }

    /// <summary>Shows the tab in a window as the console does and reaches its parts by name.</summary>
    public class TabWindow : IDisposable
    {
        public readonly RecordingConsole Console = new RecordingConsole();
        public readonly HomeServerTabExtender Tab;
        private readonly Form form = new Form();

        public TabWindow()
        {
            // A WinForms synchronization context makes work posted through
            // SynchronizationContext.Current run on this thread when the message loop is pumped.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The form is 8 pixels wider and 20 taller than the 800 x 540 given to the tab, and
            // the tab's control is docked to fill it.
            form.ClientSize = new Size(808, 560);
            Tab = new HomeServerTabExtender(800, 540, Console);
            Tab.TabControl.Dock = DockStyle.Fill;
            form.Controls.Add(Tab.TabControl);
            form.Show();
            // One pump lets the form finish showing before a test touches it.
            Application.DoEvents();
        }

        /// <summary>
        /// Reads a field of the tab by name, e.g. Get&lt;ListView&gt;("lstLogs").
        /// </summary>
        public T Get<T>(string name) { return Field<T>(Tab, name); }
        public string Text(string name) { return Get<Control>(name).Text; }
        /// <summary>
        /// Works only for ToolStripItem fields; any other type fails the cast.
        /// </summary>
        public bool Enabled(string name) { return Get<ToolStripItem>(name).Enabled; }
        public void Call(string method, params object[] args) { Invoke(Tab, method, args); }
        /// <summary>
        /// Link handlers are called directly as name + "_LinkClicked" with null sender and null
        /// event arguments, so a handler that reads them gets null.
        /// </summary>
        public void Click(string link) { Call(link + "_LinkClicked", null, null); }
        public string[] Log() { return Get<ListView>("lstLogs").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); }
        /// <summary>
        /// The tab counts as idle when the progress bar is hidden and the contbbtnBackup item is
        /// enabled.
        /// </summary>
        public bool Idle() { return !Get<ProgressBar>("pbProgress").Visible && Enabled("contbbtnBackup"); }

        public static T Field<T>(object o, string name)
        {
            // Looks only at the object's runtime type. For an unknown name, GetField returns null
            // and this line then throws NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static object Invoke(object o, string method, params object[] args)
        {
            // For an unknown name, GetMethod returns null and this line throws
            // NullReferenceException. An overloaded name makes GetMethod throw
            // AmbiguousMatchException.
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        /// <summary>
        /// Runs open (which shows a modal dialog of type T) and, once the dialog is up, drive on it.
        /// Returns the first failure inside drive, so that the test can report it.
        /// </summary>
        public static Exception WithDialog<T>(Action open, Action<T> drive) where T : Form
        {
            Exception failure = null;
            // A WinForms timer ticks on the UI thread, and the modal dialog's own message loop
            // keeps it ticking while open() is blocked.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // The first visible form of type T is taken as the dialog. Ticks before it appears
                // do nothing.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null) return;
                // Stopped before drive runs, so drive runs only once even if the dialog stays open
                // across later ticks.
                timer.Stop();
                // A failure closes the dialog so open() returns instead of blocking the test, and
                // the exception is kept for the caller.
                try { drive(dialog); }
                catch (Exception ex) { failure = ex; dialog.Close(); }
            };
            timer.Start();
            open();
            // Stopping again covers a dialog that never appeared, so the timer does not outlive
            // the call.
            timer.Stop();
            return failure;
        }

        /// <summary>Closes every message box until the returned function is called; it gives their texts.</summary>
        public static Func<string> CloseMessageBoxes()
        {
            List<string> texts = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // Message boxes are matched by the type name MessageBoxForm, not by type, and only
                // visible ones count.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                if (box == null) return;
                // The body text comes from the private field msgbox_text when the form has one;
                // otherwise an empty text is recorded.
                FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                // Each entry is the caption, a colon and the text. One box is closed per tick, so
                // several boxes take several ticks.
                texts.Add(box.Text + ": " + (field != null ? field.GetValue(box) : string.Empty));
                box.Close();
            };
            timer.Start();
            // Calling the returned function stops the closing and joins the entries with " | ",
            // e.g. two boxes give "A: x | B: y".
            return () => { timer.Stop(); return string.Join(" | ", texts); };
        }

        public void Dispose()
        {
            // Disposing the form also disposes the tab's control, which it contains.
            form.Dispose();
        }
    }

    /// <summary>The tab's own texts, read from its resources.</summary>
    internal static class R
    {
        /// <summary>
        /// Names are looked up in the tab's own assembly. GetString returns null for a key that is
        /// not there.
        /// </summary>
        private static readonly System.Resources.ResourceManager Strings = new System.Resources.ResourceManager(
            "Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup.Properties.Resources", typeof(HomeServerTabExtender).Assembly);
        public static string connectionFailedMsg { get { return Strings.GetString("connectionFailedMsg"); } }
        public static string days { get { return Strings.GetString("days"); } }
        public static string error { get { return Strings.GetString("error"); } }
        public static string estimatedTimeMsg { get { return Strings.GetString("estimatedTimeMsg"); } }
        public static string hideLog { get { return Strings.GetString("hideLog"); } }
        public static string hours { get { return Strings.GetString("hours"); } }
        public static string minutes { get { return Strings.GetString("minutes"); } }
        public static string missingSharesListMsg { get { return Strings.GetString("missingSharesListMsg"); } }
        public static string msgBoxTitle { get { return Strings.GetString("msgBoxTitle"); } }
        public static string missingUsersListMsg { get { return Strings.GetString("missingUsersListMsg"); } }
        public static string noBackupMsg { get { return Strings.GetString("noBackupMsg"); } }
        public static string notConfiguredMsg { get { return Strings.GetString("notConfiguredMsg"); } }
        public static string restoreWarningMsg { get { return Strings.GetString("restoreWarningMsg"); } }
        public static string sharedFolders { get { return Strings.GetString("sharedFolders"); } }
        public static string showLog { get { return Strings.GetString("showLog"); } }
        public static string stopBackup { get { return Strings.GetString("stopBackup"); } }
        public static string stopBackupMsg { get { return Strings.GetString("stopBackupMsg"); } }
        public static string stopRestore { get { return Strings.GetString("stopRestore"); } }
        public static string stopRestoreErrorMsg { get { return Strings.GetString("stopRestoreErrorMsg"); } }
        public static string unknownMsg { get { return Strings.GetString("unknownMsg"); } }
    }
}
