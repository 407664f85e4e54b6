/*
 * Holds configuration section names as string constants, so code refers to a section through one
 * shared field instead of repeating the literal; the class has no state or methods.
 */
namespace DrataNia
{
  /// <summary>
  /// Strings defining all the configuration section names.
  /// </summary>
  public class Sections
  {
    /// <summary>
    /// Being const, each value is copied into referencing assemblies at compile time, so changing
    /// one requires rebuilding them.
    /// </summary>
    public const string SERVER = "Server";
    /// <summary>
    /// Casing is not uniform: this one, email and general are lowercase.
    /// </summary>
    public const string ENVIRONMENT = "env";
    public const string TAB = "Tab";
    public const string WEBSHARE = "Webshare";
    public const string EMAIL = "email";
    public const string TZO = "TZO";
    public const string HEALTHMON = "HealthMon";
    public const string SNAPFISH = "Snapfish";
    public const string MCPC = "MCPC";
    public const string HPSU = "HPSU";
    public const string LOGIN = "Login";
    public const string SHELL = "ShellIntegration";
    public const string CONTROLCENTER = "ControlCenter";
    public const string ITUNESAGGR = "iTunesContentAggregator";
    public const string MCPSOFF = "MCPSOffloader";
    public const string PRODUCTINFO = "ProductInfo";
    public const string SERVERS = "Servers";
    public const string LANGUAGE = "Language";
    public const string FIREFLY_GENERAL = "general";
  }
}
