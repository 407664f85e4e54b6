/*
 * Tests two DrataNia helpers. RegistryHelper.GetIntValue returns the caller's default until a
 * DWORD of that name exists under RegistryHelper.SettingsKey in HKLM. HpAppLog.Error writes an
 * entry holding the text, the inner exception and the source. Under Mono, with MONO_EVENTLOG_TYPE
 * set to local:DIR, that entry lands in .log files under DIR.
 */
using System;
using System.IO;
using System.Linq;
using DrataNia;
using Microsoft.Win32;
using Xunit;

namespace AmazonS3Lib.Tests
{
    public class DrataNiaTests
    {
        [Fact]
        public void RegistryValueOrItsDefault()
        {
            // A fresh random name keeps any existing value from interfering.
            string name = "Test" + Guid.NewGuid().ToString("N");
            Assert.Equal(7, RegistryHelper.GetIntValue(name, 7));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryHelper.SettingsKey))
            {
                key.SetValue(name, 1, RegistryValueKind.DWord);
                try
                {
                    Assert.Equal(1, RegistryHelper.GetIntValue(name, 7));
                }
                finally
                {
                    // Deleting in finally leaves the registry as it was, even when the assertion
                    // fails.
                    key.DeleteValue(name);
                }
            }
        }

        [Fact]
        public void LogEntriesGoToTheEventLogFolder()
        {
            string type = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Assert.True(type != null && type.StartsWith("local:"), "MONO_EVENTLOG_TYPE=local:DIR must be set");
            string text = "entry " + Guid.NewGuid();

            new HpAppLog("AmazonS3Lib.Tests").Error(text, new InvalidOperationException("inner cause"));

            // Substring(6) strips "local:". Single requires exactly one entry file under
            // Application to hold the unique text.
            string entry = Directory.GetFiles(Path.Combine(type.Substring(6), "Application"), "*.log", SearchOption.AllDirectories)
                .Select(File.ReadAllText).Single(t => t.Contains(text));
            Assert.Contains("inner cause", entry);
            Assert.Contains("Source: AmazonS3Lib.Tests", entry);
        }
    }
}
