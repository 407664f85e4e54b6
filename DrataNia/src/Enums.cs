namespace DrataNia
{
  /// <summary>
  /// State of the server's first setup (registry value "OOBE").
  /// </summary>
  public enum Enum_OOBE_STATUS
  {
    OOBE_COMPLETED = 1
  }

  /// <summary>
  /// Status of a work item; FAILED is the idle (not running) value.
  /// </summary>
  public enum Enum_Work_Status
  {
    WORK_STATUS_FAILED = 0
  }

  /// <summary>
  /// Type of a work item, numbered as HPOnlineBackupManager.WorkType.
  /// </summary>
  public enum Enum_Work_Type
  {
    WORK_TYPE_NONE = 9
  }
}
