using System;
using System.Diagnostics;

namespace DrataNia
{
  /// <summary>
  /// Writes entries to the machine's application event log under one source.
  /// </summary>
  public class HpAppLog
  {
    private readonly string source;

    public HpAppLog(string source)
    {
      this.source = source;
    }

    public void Info(string message)
    {
      Write(message, EventLogEntryType.Information);
    }

    public void Error(string message)
    {
      Write(message, EventLogEntryType.Error);
    }

    public void Error(string message, Exception ex)
    {
      Write(message + Environment.NewLine + ex, EventLogEntryType.Error);
    }

    private void Write(string message, EventLogEntryType type)
    {
      if (!EventLog.SourceExists(source))
        EventLog.CreateEventSource(source, "Application");
      EventLog.WriteEntry(source, message, type);
    }
  }
}
