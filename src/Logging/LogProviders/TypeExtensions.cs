/*
 * Gives Type two extension helpers that pass their arguments straight to Type's own reflection
 * lookups.
 */
using System;
using System.Reflection;

namespace ConfigurationApp.Utilities.Logging.LogProviders
{
  internal static class TypeExtensions
  {
    internal static ConstructorInfo GetConstructorPortable(this Type type, params Type[] types)
    {
      return type.GetConstructor(types);
    }

    /// <summary>
    /// The inner call binds to Type's instance GetMethod, not this extension, because instance
    /// methods win overload resolution.
    /// </summary>
    internal static MethodInfo GetMethod(this Type type, string name, params Type[] types)
    {
      return type.GetMethod(name, types);
    }
  }
}
