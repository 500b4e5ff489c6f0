/*
 * Exposes one fixed server version for other code to compare against.
 */
using System;

namespace ConfigurationApp.Utilities
{
  public static class PasswordManagementHelpers
  {
    public static readonly Version MinimumServerVersion = new Version(1,1,39);
  }
}
