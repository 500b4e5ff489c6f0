/*
 * Looks up TraceEventType by reflection in the assembly that holds Uri, then caches its type and
 * the integer values of five members in static fields.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace ConfigurationApp.Utilities.Logging.LogProviders
{
  internal static class TraceEventTypeValues
  {
    internal static readonly Type Type;
    internal static readonly int Verbose;
    internal static readonly int Information;
    internal static readonly int Warning;
    internal static readonly int Error;
    internal static readonly int Critical;

    static TraceEventTypeValues()
    {
      var assembly = typeof(Uri).Assembly;
      Type = assembly.GetType("System.Diagnostics.TraceEventType");
      // Without the type, the method returns here, so Type stays null and every level field stays
      // 0.
      if (Type == null) { return; }
      Verbose = (int)Enum.Parse(Type, "Verbose");
      Information = (int)Enum.Parse(Type, "Information");
      Warning = (int)Enum.Parse(Type, "Warning");
      Error = (int)Enum.Parse(Type, "Error");
      Critical = (int)Enum.Parse(Type, "Critical");
    }
  }
}
