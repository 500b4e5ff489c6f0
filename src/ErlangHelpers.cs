using System;
using System.Collections.Generic;


namespace ConfigurationApp.Utilities
{
  public static class ErlangHelpers
  {
    //This is a brittle attempt to ... get the version of erlang based on only erts  ... if erlang upgrades without erts that this will break.
    public static readonly Dictionary<Version, Version> ErlangToErtsLookup = new Dictionary<Version, Version>
    {
      { new Version(19, 3), new Version(8, 3) },
      { new Version(20, 0), new Version(9, 0) },
      { new Version(20, 1), new Version(9, 1) },
      { new Version(20, 2), new Version(9, 2) },
      { new Version(20, 3), new Version(9, 3) },
      { new Version(21, 0), new Version(10, 0) },
      { new Version(21, 0, 1), new Version(10, 0, 1) },
      { new Version(21, 1), new Version(10, 1) },
      { new Version(21, 2), new Version(10, 2) },
      { new Version(21, 3), new Version(10, 3) },
      { new Version(22, 0), new Version(10, 4) },
      { new Version(22, 1), new Version(10, 5) },
    };

  }
}
