// Stand-in for the home server console's main window: one page per console tab, a Settings button that opens
// the settings dialog, a Help button that asks the selected tab for its help, and the IConsoleServices that
// the tabs call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.HomeServer.Extensibility;

namespace HomeServerConsole
{
    public class ConsoleWindow : Form, IConsoleServices
    {
        private const int TabWidth = 800;
        private const int TabHeight = 540;
        private readonly TabAssemblies tabAssemblies;
        private readonly TabControl tabs = new TabControl();
        private readonly List<IConsoleTab> consoleTabs;
        private SettingsDialog settingsDialog;

        public ConsoleWindow(string folder)
        {
            Text = "Home Server Console";
            ClientSize = new Size(TabWidth + 8, TabHeight + 64);
            tabAssemblies = new TabAssemblies(folder);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 32;
            Button settings = new Button();
            settings.Text = "Settings";
            settings.Click += delegate { OpenSettings(Guid.Empty); };
            Button help = new Button();
            help.Text = "Help";
            help.Click += delegate { if (tabs.SelectedIndex >= 0) consoleTabs[tabs.SelectedIndex].GetHelp(); };
            buttons.Controls.Add(settings);
            buttons.Controls.Add(help);

            tabs.Dock = DockStyle.Fill;
            tabs.ImageList = new ImageList();
            consoleTabs = tabAssemblies.CreateConsoleTabs(TabWidth, TabHeight, this);
            foreach (IConsoleTab tab in consoleTabs)
            {
                TabPage page = new TabPage(tab.TabText);
                if (tab.TabImage != null)
                {
                    tabs.ImageList.Images.Add(tab.TabImage);
                    page.ImageIndex = tabs.ImageList.Images.Count - 1;
                }
                tab.TabControl.Dock = DockStyle.Fill;
                page.Controls.Add(tab.TabControl);
                tabs.TabPages.Add(page);
            }
            Controls.Add(tabs);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Shows the settings dialog with every settings page, the page of that GUID selected.
        /// </summary>
        public void OpenSettings(Guid settingsGuid)
        {
            List<ISettingsTab> pages = tabAssemblies.CreateSettingsTabs(SettingsDialog.PageWidth, SettingsDialog.PageHeight, this);
            using (settingsDialog = new SettingsDialog(pages, settingsGuid))
            {
                settingsDialog.ShowDialog(this);
            }
            settingsDialog = null;
        }

        public void EnableSettingsApply()
        {
            if (settingsDialog != null)
            {
                settingsDialog.EnableApply();
            }
        }

        public void OpenUrl(string url)
        {
            Console.WriteLine("OpenUrl: " + url);
        }

        public void OpenHelp(string helpFile, string topic)
        {
            Console.WriteLine("OpenHelp: " + helpFile + " " + topic);
        }
    }
}
