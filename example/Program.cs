/*
 * Runs a sample installer on the library's base classes. Main sets the console log provider first,
 * since LogProvider drops every log call made while none is set, then builds the arguments, the
 * settings and the handlers in turn. DemoActionHandlers maps each action onto writing the settings
 * file and starting ServiceNames, or onto stopping them and deleting the file; Repair and
 * RollbackUninstall rerun Install.
 */
using System;
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using ConfigurationApp.Utilities.Logging;

namespace ConfigurationApp.Utilities.Example
{
  /// <summary>
  /// Plays the installer's configuration step: parses its command line, hands in console logging
  /// and performs the action, returning its error code.
  /// </summary>
  internal static class Program
  {
    private static int Main(string[] args)
    {
      LogProvider.SetCurrentLogProvider(new ConsoleLogProvider());
      var arguments = new DemoArguments(args);
      var settings = new DemoSettings(arguments.BundleName, new FileSystem()) { InstalledBuild = arguments.InstalledBuild };
      var handlers = new DemoActionHandlers(arguments, settings);
      // The result is the exit code: 0 on success, and per ActionHandlersBaseTests a failed step
      // gives the Win32Exception's code or else 1067.
      return handlers.PerformAction(arguments.Action);
    }
  }

  internal class DemoArguments : ArgumentsBase
  {
    public DemoArguments(string[] args)
    {
      Parse(args);
    }
  }

  public class DemoSettings : SettingsBase
  {
    public DemoSettings(string bundleName, IFileSystem fileSystem) : base(bundleName, fileSystem)
    {
    }

    public string InstalledBuild { get; set; }
  }

  internal class DemoActionHandlers : ActionHandlersBase
  {
    private static readonly string[] ServiceNames = { "MariaDB", "DemoService" };

    private readonly DemoSettings _settings;

    private readonly ServiceHelpers _serviceHelpers = new ServiceHelpers();

    public DemoActionHandlers(DemoArguments arguments, DemoSettings settings)
      : base(arguments.BundleName, arguments.InstalledVersion ?? new Version(1, 0), arguments.InstalledBuild, "Demo Company", new RegistryHelpers())
    {
      _settings = settings;
    }

    protected override void Install()
    {
      _settings.SaveToDisk();
      // true skips services that are not installed; with false, ServiceHelpersTests shows a
      // missing name throwing before any service starts.
      _serviceHelpers.StartServices(ServiceNames, true);
    }

    protected override void Repair()
    {
      Install();
    }

    protected override void RollbackInstall(bool isInternal)
    {
      _serviceHelpers.StopServices(ServiceNames);
      _settings.RemoveFromDisk();
    }

    protected override void RollbackUninstall(bool isInternal)
    {
      Install();
    }

    protected override void Uninstall()
    {
      _serviceHelpers.StopServices(ServiceNames);
      _settings.RemoveFromDisk();
    }
  }

  internal class ConsoleLogProvider : ILogProvider
  {
    public Logger GetLogger(string name)
    {
      return (logLevel, messageFunc, exception, formatParameters) =>
      {
        if (messageFunc == null)
        {
          return true;
        }

        // Fills the message's {placeholders} in order with the format parameters.
        var index = 0;
        // For "Port {0} on {host}" with parameters 3306 and "db" this gives "Port 3306 on db":
        // braces are filled by position, whatever they contain, and any beyond the last parameter
        // stay as written.
        var message = Regex.Replace(messageFunc(), @"\{[^{}]*\}", m => index < formatParameters.Length ? Convert.ToString(formatParameters[index++]) : m.Value);
        // Pads the level to five characters, as in "Info  Some.Logger: text"; an exception follows
        // on its own line.
        Console.WriteLine($"{logLevel,-5} {name}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
        return true;
      };
    }

    // The library opens no log contexts.
    public IDisposable OpenNestedContext(string message) => null;

    public IDisposable OpenMappedContext(string key, object value, bool destructure = false) => null;
  }
}
