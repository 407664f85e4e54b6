// Stand-in for the home server console's extensibility interface IConsoleTab (Microsoft.HomeServer.Extensibility):
// a tab that the console shows in its main window. Holds only the members the tabs implement.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.Extensibility
{
    public interface IConsoleTab
    {
        string TabText { get; }
        Bitmap TabImage { get; }
        Control TabControl { get; }
        Guid SettingsGuid { get; }
        bool GetHelp();
    }
}
