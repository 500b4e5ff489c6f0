/*
 * Gives ILog one call per level that wraps an already built message in a delegate and passes the
 * arguments on as format parameters; only the second Error overload hands over an exception, the
 * others pass null.
 */
using System;

namespace ConfigurationApp.Utilities.Logging
{
  internal static class LogExtensions
  {
    public static void Trace(this ILog logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Trace, () => message, null, args);
    }

    public static void Debug(this ILog logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Debug, () => message, null, args);
    }

    public static void Info(this ILog logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Info, () => message, null, args);
    }

    public static void Error(this ILog logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Error, () => message, null, args);
    }

    public static void Error(this ILog logger, Exception exception, string message, params object[] args)
    {
      logger.Log(LogLevel.Error, () => message, exception, args);
    }
  }
}
