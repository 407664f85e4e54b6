// Stand-in for the home server console's extensibility interface IConsoleServices (Microsoft.HomeServer.Extensibility):
// what the console offers its tabs. Holds only the members the tabs call.
using System;

namespace Microsoft.HomeServer.Extensibility
{
    public interface IConsoleServices
    {
        void EnableSettingsApply();
        void OpenHelp(string helpFile, string topic);
        void OpenUrl(string url);
        void OpenSettings(Guid settingsGuid);
    }
}
