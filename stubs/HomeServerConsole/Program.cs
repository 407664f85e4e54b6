// Stand-in for the home server console: the host program that loads the console tabs and their settings
// pages. It does the host's part and no more: finds the HomeServerConsoleTab.*.dll assemblies in its own
// folder, shows each HomeServerTabExtender in its window, opens the HomeServerSettingsExtender pages in a
// settings dialog, and writes the addresses that OpenUrl and OpenHelp are given to its output.
using System;
using System.Windows.Forms;

namespace HomeServerConsole
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ConsoleWindow(AppDomain.CurrentDomain.BaseDirectory));
        }
    }
}
