// Stand-in for the home server console's extensibility interface ISettingsTab (Microsoft.HomeServer.Extensibility):
// a page of the console's settings dialog, saved by Commit when OK or Apply is pressed.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.Extensibility
{
    public interface ISettingsTab
    {
        string TabText { get; }
        Bitmap TabImage { get; }
        Control TabControl { get; }
        Guid SettingsGuid { get; }
        bool GetHelp();
        bool Commit();
    }
}
