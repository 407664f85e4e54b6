/*
 * Test support for the settings tab. ServerTest builds a share folder for each test and reads back
 * the saved settings, and RecordingConsole records what the tab asks of the host. SettingsWindow
 * hosts the tab in a plain Form and reads or invokes its private members by reflection. Dialogs
 * answers windows that open during a call, on a timer that only ticks while messages are pumped.
 * HOMESERVER_ROOT is set by the ServerTest constructor, before any window is created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using HPOnlineBackupManager;
using Microsoft.HomeServer.Extensibility;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackupSettingsExtender;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SettingsTab.Tests
{
    /// <summary>
    /// A fresh home server folder (HOMESERVER_ROOT) for each test, with the shares Music (a.mp3
    /// 3000 bytes), Photos (p.jpg 5000 bytes, sub/q.jpg 2000 bytes) and Videos (v.avi 4000 bytes).
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        /// <summary>
        /// Name of the scheduled task that the schedule tests create, open and expect to be
        /// deleted.
        /// </summary>
        protected const string TaskName = "IXVEVO Backup Scheduler";
        protected readonly string Root;

        protected ServerTest()
        {
            // A GUID-named folder per test keeps saved settings and shares apart between tests.
            Root = Path.Combine(Path.GetTempPath(), "settingstab-" + Guid.NewGuid().ToString("N"));
            WriteFile("shares/Music/a.mp3", 3000);
            WriteFile("shares/Photos/p.jpg", 5000);
            WriteFile("shares/Photos/sub/q.jpg", 2000);
            WriteFile("shares/Videos/v.avi", 4000);
            // Set only after the files exist and never restored; each new test overwrites it.
            Environment.SetEnvironmentVariable("HOMESERVER_ROOT", Root);
        }

        private void WriteFile(string relativePath, int size)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Zero-filled files where only the size matters; Photos totals 7000 bytes across its
            // two files.
            File.WriteAllBytes(path, new byte[size]);
        }

        protected static BackupConfigSettings SavedSettings()
        {
            // Reads what is stored right now, so tests see the committed state and not the
            // window's fields.
            BackupConfigSettings settings = new BackupConfigSettings();
            settings.LoadSettings();
            return settings;
        }

        /// <summary>A text of the settings tab's own Properties.Resources.</summary>
        protected static string Text(string name)
        {
            // Looks the string up by full base name in the tab assembly's resources, using the
            // current UI culture.
            return new ResourceManager("Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackupSettingsExtender.Properties.Resources",
                typeof(HomeServerSettingsExtender).Assembly).GetString(name);
        }

        public void Dispose()
        {
            // The static hooks are cleared so one test's callbacks never run in a later test.
            HomeServerSettingsExtender.changeinBucketName = null;
            HomeServerSettingsExtender.onConfigure = null;
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>Records what the tab asks of the console.</summary>
    public class RecordingConsole : IConsoleServices
    {
        /// <summary>
        /// Calls are kept in order, each as the method name followed by its arguments, separated by
        /// spaces.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public void EnableSettingsApply() { Calls.Add("EnableSettingsApply"); }
        public void OpenHelp(string helpFile, string topic) { Calls.Add("OpenHelp " + helpFile + " " + topic); }
        public void OpenUrl(string url) { Calls.Add("OpenUrl " + url); }
        public void OpenSettings(Guid settingsGuid) { Calls.Add("OpenSettings " + settingsGuid); }
    }

    /// <summary>
    /// Shows the settings tab in a window, as the console's settings dialog does (its Load reads the
    /// shares and the settings file), and reaches its parts by name.
    /// </summary>
    public class SettingsWindow : IDisposable
    {
        /// <summary>
        /// Passed to the tab only when no services are given; otherwise it stays empty.
        /// </summary>
        public readonly RecordingConsole Console = new RecordingConsole();
        public readonly HomeServerSettingsExtender Tab;
        private readonly Form form = new Form();

        public SettingsWindow() : this(null)
        {
        }

        public SettingsWindow(IConsoleServices services)
        {
            // A WinForms synchronization context on the test thread means work posted through
            // SynchronizationContext.Current runs here whenever messages are pumped.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            form.ClientSize = new Size(420, 360);
            // The tab is built at the form's client size, and its TabControl is docked to fill the
            // form.
            Tab = new HomeServerSettingsExtender(420, 360, services ?? Console);
            Tab.TabControl.Dock = DockStyle.Fill;
            form.Controls.Add(Tab.TabControl);
            // Show raises Load, and DoEvents processes the queued messages before the constructor
            // returns.
            form.Show();
            Application.DoEvents();
        }

        public T Get<T>(string field)
        {
            return Get<T>(Tab, field);
        }

        public static T Get<T>(HomeServerSettingsExtender tab, string field)
        {
            // Reads a private instance field by name; a misspelled name leaves GetField returning
            // null, and a wrong T throws InvalidCastException.
            return (T)typeof(HomeServerSettingsExtender).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tab);
        }

        public void Call(string method, params object[] args)
        {
            // Invokes a private instance method; anything it throws arrives wrapped in
            // TargetInvocationException.
            typeof(HomeServerSettingsExtender).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Tab, args);
        }

        public void Type(string textBox, string text)
        {
            Get<TextBox>(textBox).Text = text;
        }

        public CheckBox Share(string name)
        {
            // Share checkboxes are found by control Name, so each box has to be named after its
            // share.
            return (CheckBox)Get<FlowLayoutPanel>("flpSharedFloders").Controls[name];
        }

        public void Select(string comboBox, string item)
        {
            Get<ComboBox>(comboBox).SelectedItem = item;
        }

        public int SelectedTab
        {
            get { return Get<TabControl>("settingsTab").SelectedIndex; }
            set { Get<TabControl>("settingsTab").SelectedIndex = value; }
        }

        public void ClickLink(string linkLabel)
        {
            LinkLabel link = Get<LinkLabel>(linkLabel);
            // Calls the tab's <name>_LinkClicked handler directly, with the label's first link and
            // a left click.
            Call(linkLabel + "_LinkClicked", link, new LinkLabelLinkClickedEventArgs(link.Links[0], MouseButtons.Left));
        }

        /// <summary>Enters the keys S3RVER and a bucket of this name (null: the default bucket).</summary>
        public void EnterAccount(string bucket)
        {
            Type("txtAccesKey", "S3RVER");
            Type("txtSecretKey", "S3RVER");
            // The default-bucket box is set before typing, because checking it replaces the text
            // with "default".
            Get<CheckBox>("chkDefaultBucket").Checked = bucket == null;
            if (bucket != null)
            {
                Type("txtBucketName", bucket);
            }
        }

        public void Dispose()
        {
            // DoEvents after Dispose flushes the closing messages before the next test starts.
            form.Close();
            form.Dispose();
            Application.DoEvents();
        }

        public static bool Wait(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Pumps messages and checks every 50 ms, then checks once more after the deadline and
            // returns that result.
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
    /// Answers the message boxes and dialogs that open while it is alive: each tick hands the newest
    /// open window other than the known ones to the handler (message boxes are answered with OK and
    /// their text recorded). An exception thrown by a handler is thrown again by Dispose.
    /// </summary>
    public class Dialogs : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// A WinForms timer ticks on the thread that created it, and only while that thread pumps
        /// messages, such as inside a modal dialog or DoEvents.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private readonly List<Form> handled = new List<Form>();
        private Exception failure;

        public Dialogs(Action<Form> handler = null)
        {
            // Forms already open are marked as handled, so only windows that appear later get
            // answered.
            foreach (Form form in Application.OpenForms)
            {
                handled.Add(form);
            }
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                foreach (Form form in open)
                {
                    // Hidden forms are skipped without being marked, so a form that becomes
                    // visible later is still handled.
                    if (handled.Contains(form) || !form.Visible) continue;
                    handled.Add(form);
                    // A form with a private msgbox_text field is treated as a message box: its
                    // text is recorded and the form is closed.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null)
                    {
                        Messages.Add((string)text.GetValue(form));
                        form.Close();
                    }
                    else if (handler != null)
                    {
                        try { handler(form); }
                        catch (Exception e) { failure = failure ?? e; form.Close(); }
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
            // The handler's exception is thrown here, wrapped, after the dialog has closed, so the
            // test fails on leaving the using block.
            if (failure != null)
            {
                throw new Exception("A dialog handler failed", failure);
            }
        }
    }
}
