/*
 * Declares five parameterless install, repair, rollback and uninstall operations, each returning
 * nothing.
 */
namespace ConfigurationApp.Utilities
{
  public interface IConfigurationActions
  {
    void Install();
    void Repair();
    void RollbackInstall();
    void RollbackUninstall();
    void Uninstall();
  }
}
