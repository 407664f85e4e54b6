// Stand-in for the home server console: how it finds its tabs. Each HomeServerConsoleTab.*.dll in the
// console's folder may hold a HomeServerTabExtender (a console tab) and a HomeServerSettingsExtender (a
// settings page), each made with (int width, int height, IConsoleServices).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.HomeServer.Extensibility;

namespace HomeServerConsole
{
    public class TabAssemblies
    {
        private const string ConsoleTabClass = "HomeServerTabExtender";
        private const string SettingsTabClass = "HomeServerSettingsExtender";
        private readonly List<Type> consoleTabTypes = new List<Type>();
        private readonly List<Type> settingsTabTypes = new List<Type>();

        public TabAssemblies(string folder)
        {
            string[] files = Directory.GetFiles(folder, "HomeServerConsoleTab.*.dll");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    if (type.Name == ConsoleTabClass && typeof(IConsoleTab).IsAssignableFrom(type))
                    {
                        consoleTabTypes.Add(type);
                    }
                    else if (type.Name == SettingsTabClass && typeof(ISettingsTab).IsAssignableFrom(type))
                    {
                        settingsTabTypes.Add(type);
                    }
                }
            }
        }

        public List<IConsoleTab> CreateConsoleTabs(int width, int height, IConsoleServices services)
        {
            List<IConsoleTab> tabs = new List<IConsoleTab>();
            foreach (Type type in consoleTabTypes)
            {
                tabs.Add((IConsoleTab)Activator.CreateInstance(type, width, height, services));
            }
            return tabs;
        }

        public List<ISettingsTab> CreateSettingsTabs(int width, int height, IConsoleServices services)
        {
            List<ISettingsTab> tabs = new List<ISettingsTab>();
            foreach (Type type in settingsTabTypes)
            {
                tabs.Add((ISettingsTab)Activator.CreateInstance(type, width, height, services));
            }
            return tabs;
        }
    }
}
