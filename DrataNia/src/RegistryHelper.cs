using System;
using Microsoft.Win32;

namespace DrataNia
{
  /// <summary>
  /// Reads the server's settings kept in the registry under HKLM\SOFTWARE\HomeServerSettings.
  /// </summary>
  public static class RegistryHelper
  {
    public const string SettingsKey = @"SOFTWARE\HomeServerSettings";

    public static int GetIntValue(string name, int defaultValue)
    {
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKey))
      {
        object value = key == null ? null : key.GetValue(name);
        return value == null ? defaultValue : Convert.ToInt32(value);
      }
    }
  }
}
