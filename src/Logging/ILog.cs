/*
 * Declares one Log call taking a message delegate, optional exception and format arguments.
 */
using System;

namespace ConfigurationApp.Utilities.Logging
{
  internal interface ILog
  {
    bool Log(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
  }
}
