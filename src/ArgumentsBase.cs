/*
 * Reads installer command-line arguments into properties: name=value or name:value parameters and
 * bare action flags, each optionally prefixed by / or - and matched without regard to case. Parse
 * fills LogFilePath, InstalledVersion, BundleName and InstalledBuild, then picks a single
 * InstallationAction. Subclasses can use the same static helpers for their own parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using ConfigurationApp.Utilities.Properties;

namespace ConfigurationApp.Utilities
{
  public abstract class ArgumentsBase
  {
    private string _bundleName;
    private Version _installedVersion;
    private string _logFilePath;
    private string _installedBuild;

    protected ArgumentsBase()
    {
      var entryAssembly = Assembly.GetEntryAssembly();
      var moduleName = entryAssembly?.Modules.FirstOrDefault()?.Name;
      // Default log path used when no logFile parameter is given: an entry module Setup.exe gives
      // Setup.exe.log in the temp folder. Without an entry assembly, a fixed fallback name is
      // used.
      _logFilePath = Path.Combine(Path.GetTempPath(), $"{moduleName ?? "this hurts"}.log");
    }

    public InstallationAction Action { get; private set; }

    public string BundleName => _bundleName;

    public Version InstalledVersion => _installedVersion;

    public string LogFilePath => _logFilePath;
    public string InstalledBuild => _installedBuild;

    protected void Parse(IReadOnlyCollection<string> args)
    {
      // Optional parameters keep their current value when absent; BundleName is required and
      // throws if missing.
      GetParameter(args, "logFile", ref _logFilePath);
      GetParameter(args, "InstalledVersion", ref _installedVersion);
      GetRequiredParameter(args, "BundleName", out _bundleName);
      GetParameter(args, "InstalledBuild", ref _installedBuild);

      var actions = GetFlags<InstallationAction>(args).ToList();

      if (actions.Count > 1)
      {
        throw new Exception("More than one action specified");
      }

      // No flag defaults to Install; "/Repair -REPAIR" still counts as one action, since flags are
      // collected per enum value.
      Action = !actions.Any() ? InstallationAction.Install : actions.First();

    }

    protected static IEnumerable<T> GetFlags<T>(IReadOnlyCollection<string> args)
    {
      if (args == null)
      {
        throw new ArgumentNullException(nameof(args));
      }

      return Enum
          .GetValues(typeof(T)).Cast<T>()
          .Where(flag => args.Any(a => Regex.IsMatch(a, $"^[/-]?{flag}$", RegexOptions.IgnoreCase)))
          .Distinct();
    }

    private static void GetParameter(IReadOnlyCollection<string> args, string label, ref Version value)
    {
      string temp = null;
      GetParameter(args, label, ref temp);
      if (temp != null)
      {
        // Version.Parse throws on text such as "1.x", so a malformed version aborts parsing.
        value = Version.Parse(temp);
      }
    }

    protected static void GetParameter(IReadOnlyCollection<string> args, string label, ref string value)
    {
      if (args == null)
      {
        throw new ArgumentNullException(nameof(args));
      }

      if (label == null)
      {
        throw new ArgumentNullException(nameof(label));
      }

      // The label goes into the pattern as is, the character right after it must be = or :, and
      // group 1 takes the rest: "logFile=C:\a.log" yields "C:\a.log".
      var regex = new Regex("^[/-]?" + label + "[=:](.+)$", RegexOptions.IgnoreCase);

      // A parameter given twice is an error rather than first-wins or last-wins.
      if (args.Count(a => regex.IsMatch(a)) > 1)
      {
        throw new Exception(string.Format(Resources.Parameter_specified_multiple_times, label));
      }

      var parameter = args.FirstOrDefault(a => regex.IsMatch(a));

      if (parameter != null)
      {
        value = regex.Replace(parameter, "$1");
      }
    }

    protected static void GetRequiredParameter(IReadOnlyCollection<string> args, string label, out string value)
    {
      value = GetRequiredParameter(args, label);
    }

    protected static void GetRequiredParameter(IReadOnlyCollection<string> args, string label, out Version value)
    {
      value = Version.Parse(GetRequiredParameter(args, label));
    }

    private static string GetRequiredParameter(IReadOnlyCollection<string> args, string label)
    {
      if (args == null)
      {
        throw new ArgumentNullException(nameof(args));
      }

      if (label == null)
      {
        throw new ArgumentNullException(nameof(label));
      }

      // A fresh GUID serves as the starting value; if GetParameter leaves it unchanged, no
      // argument matched and the parameter is reported missing.
      var guidThatIsHopefullyUnique = Guid.NewGuid().ToString();
      var sentinel = guidThatIsHopefullyUnique;
      GetParameter(args, label, ref sentinel);
      if (sentinel == guidThatIsHopefullyUnique)
      {
        throw new Exception(string.Format(Resources.Unable_to_find_required_parameter, label));
      }

      return sentinel;
    }
  }
}
