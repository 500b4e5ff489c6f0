/*
 * Names the same five lifecycle steps that IConfigurationActions exposes as methods.
 */
namespace ConfigurationApp.Utilities
{
  public enum InstallationAction
  {
    Install,
    RollbackInstall,
    Repair,
    Uninstall,
    RollbackUninstall
  }
}
