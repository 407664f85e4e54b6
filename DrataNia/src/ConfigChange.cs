/*
 * Declares configuration-change notification types: a parameterless delegate, an empty event class
 * handed to IConfigChangeListener implementations, and a flags enum of registry change filters.
 */
using System;
using System.ServiceProcess;

namespace DrataNia
{
  #region Delegate Definitions
  public delegate void ConfigChangedDelegate();
  #endregion

  #region Class Definitions
  /// <summary>
  /// Passed to an IConfigChangeListener when the configuration changes.
  /// </summary>
  public class ConfigChangeEvent
  {
  }
  #endregion

  #region Interface Definitions
  public interface IConfigChangeListener
  {
    void ConfigChanged(ConfigChangeEvent ce);
  }
  #endregion

  #region Enum Declarations
  [Flags]
  public enum RegChangeNotifyFilter
  {
    /// <summary>
    /// Each value is a distinct bit, so filters combine, e.g. Key | Value gives 5.
    /// </summary>
    Key = 1,
    Attribute = 2,
    Value = 4,
    Security = 8
  }
  #endregion
}
