/*
 * Hands out named Logger delegates and disposable scopes that carry nested or key-value logging
 * context.
 */
using System;

namespace ConfigurationApp.Utilities.Logging
{
  public interface ILogProvider
  {
    Logger GetLogger(string name);

    IDisposable OpenNestedContext(string message);

    IDisposable OpenMappedContext(string key, object value, bool destructure = false);
  }
}
