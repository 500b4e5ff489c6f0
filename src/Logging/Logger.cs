/*
 * Has the same signature as ILog.Log, so either can stand in for the other.
 */
using System;

namespace ConfigurationApp.Utilities.Logging
{
  public delegate bool Logger(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
}
