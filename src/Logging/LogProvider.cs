using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ConfigurationApp.Utilities.Logging
{
  /// <summary>
  /// Hands the library's log calls to the logging that its caller sets; nothing is logged while no
  /// provider is set.
  /// </summary>
  public static class LogProvider
  {
    private static ILogProvider _currentLogProvider;

    public static void SetCurrentLogProvider(ILogProvider logProvider)
    {
      _currentLogProvider = logProvider;
    }

    /// <summary>
    /// Returns a logger named after the class whose code calls this method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static ILog GetCurrentClassLogger()
    {
      return new LoggerExecutionWrapper(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
    }

    private class LoggerExecutionWrapper : ILog
    {
      private readonly string _name;

      public LoggerExecutionWrapper(string name)
      {
        _name = name;
      }

      public bool Log(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
      {
        var provider = _currentLogProvider;
        return provider != null && provider.GetLogger(_name)(logLevel, messageFunc, exception, formatParameters);
      }
    }
  }
}
