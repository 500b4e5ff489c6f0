/*
 * Severity levels, declared in rising order, so Trace is 0 and Fatal is 5.
 */
namespace ConfigurationApp.Utilities.Logging
{
  public enum LogLevel
  {
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal
  }
}
