/*
 * Runs one installer action for a product and keeps the product's entry under the Windows
 * uninstall registry key in step with it. PerformAction picks a private wrapper for the requested
 * InstallationAction. Each wrapper logs a begin message, calls the abstract step a subclass
 * implements, writes or deletes the product's uninstall key, then logs an end message. Any
 * exception is logged, a compensating rollback is tried for a failed install or uninstall, and the
 * failure becomes a numeric exit code. Subclasses also get the registry helper and two methods
 * that set or clear SystemComponent on another product's uninstall key.
 */
using System;
using System.ComponentModel;
using System.IO;
using ConfigurationApp.Utilities.Logging;
using ConfigurationApp.Utilities.Properties;
using Microsoft.Win32;

namespace ConfigurationApp.Utilities
{
  public abstract class ActionHandlersBase
  {
    /// <summary>
    /// Registry value name Windows reads on an uninstall entry; a value of 1 hides that entry from
    /// the installed programs list.
    /// </summary>
    public const string SystemComponentValueName = "SystemComponent";

    internal const int ERROR_PROCESS_ABORTED = 1067;

    /// <summary>
    /// Relative to HKEY_LOCAL_MACHINE; on Windows it reads
    /// SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall, and a product named Foo gets the key
    /// Uninstall\Foo under it.
    /// </summary>
    public static readonly string UninstallRegistryPath = Path.Combine("SOFTWARE", "Microsoft", "Windows", "CurrentVersion", "Uninstall");

    private readonly ILog _log = LogProvider.GetCurrentClassLogger();

    private readonly string _companyName;

    private readonly string _productName;

    private readonly Version _productVersion;

    private readonly string _installedBuild;
    protected readonly IRegistryHelpers RegistryHelpers;

    protected ActionHandlersBase(string productName, Version productVersion, string configurationBuild, string companyName, IRegistryHelpers registryHelpers)
    {
      _productName = productName ?? throw new ArgumentNullException(nameof(productName));
      _productVersion = productVersion ?? throw new ArgumentNullException(nameof(productVersion));
      _companyName = companyName ?? throw new ArgumentNullException(nameof(companyName));
      RegistryHelpers = registryHelpers ?? throw new ArgumentNullException(nameof(registryHelpers));
      // The build string is the only constructor argument not checked for null; whatever is passed
      // is later written as the InstalledBuild value.
      _installedBuild = configurationBuild;
    }

    protected internal abstract void Install();

    protected internal abstract void Repair();

    /// <summary>
    /// isInternal is true when RollbackAction calls this after a failed Install, and false when the
    /// host asks for the rollback through PerformAction.
    /// </summary>
    protected internal abstract void RollbackInstall(bool isInternal);

    protected internal abstract void RollbackUninstall(bool isInternal);

    protected internal abstract void Uninstall();

    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public int PerformAction(InstallationAction action)
    {
      // Returns a process exit code rather than throwing: 0 on success, the native error code of a
      // Win32Exception, or ERROR_PROCESS_ABORTED for any other exception. Each failure is logged
      // and passed to RollbackAction first.
      try
      {
        switch (action)
        {
          case InstallationAction.Install:
            BaseInstall();
            break;
          case InstallationAction.Repair:
            BaseRepair();
            break;
          case InstallationAction.RollbackInstall:
            BaseRollbackInstall(false);
            break;
          case InstallationAction.RollbackUninstall:
            BaseRollbackUninstall(false);
            break;
          case InstallationAction.Uninstall:
            BaseUninstall();
            break;
          default:
            // This exception is caught by the general handler below, so an unknown action value
            // ends up returning ERROR_PROCESS_ABORTED after RollbackAction also rejects it and
            // logs that.
            throw new ArgumentOutOfRangeException();
        }

        return 0; // ERROR_SUCCESS
      }
      catch (Win32Exception ex)
      {
        _log.Error(ex, Resources.Failure_in_the_process);
        // Rollback runs before the code is returned; its own failures are logged and swallowed, so
        // the caller sees the original error code.
        RollbackAction(action);
        return ex.NativeErrorCode;
      }
      catch (Exception ex)
      {
        _log.Error(ex, Resources.Failure_in_the_process);
        RollbackAction(action);
        return ERROR_PROCESS_ABORTED;
      }
    }

    protected void ClearSystemComponent(string productKeyName)
    {
      if (productKeyName == null)
      {
        throw new ArgumentNullException(nameof(productKeyName));
      }

      var productKeyNamePath = Path.Combine(UninstallRegistryPath, productKeyName);
      // This overload takes no bitness flag, unlike the calls in SetInstalledVersion; the log line
      // is written only when the helper reports true.
      if (RegistryHelpers.RemoveRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, SystemComponentValueName))
      {
        _log.Info("Clearing system component for {productName}", productKeyName);
      }
    }

    protected void MarkAsSystemComponent(string productKeyName)
    {
      if (productKeyName == null)
      {
        throw new ArgumentNullException(nameof(productKeyName));
      }

      var productKeyNamePath = Path.Combine(UninstallRegistryPath, productKeyName);
      if (RegistryHelpers.SetRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, SystemComponentValueName, 1))
      {
        _log.Info("Marking {productName} as a system component", productKeyName);
      }
    }

    private void BaseInstall()
    {
      _log.Info(Resources.InstallBegin, _productName, _productVersion);
      Install();
      // The uninstall entry is written only after the subclass step returns, so when Install
      // throws no entry is written, and the rollback then deletes the product key.
      SetInstalledVersion();
      _log.Info(Resources.InstallEnd, _productName, _productVersion);
    }

    private void BaseRepair()
    {
      _log.Info(Resources.RepairBegin, _productName, _productVersion);
      Repair();
      SetInstalledVersion();
      _log.Info(Resources.RepairEnd, _productName, _productVersion);
    }

    private void BaseRollbackInstall(bool isInternal)
    {
      _log.Info(Resources.RollbackInstallBegin, _productName, _productVersion);
      RollbackInstall(isInternal);
      RemoveInstalledVersion();
      _log.Info(Resources.RollbackInstallEnd, _productName, _productVersion);
    }

    private void BaseRollbackUninstall(bool isInternal)
    {
      _log.Info(Resources.RollbackUninstallBegin, _productName, _productVersion);
      RollbackUninstall(isInternal);
      // Undoing an uninstall re-creates the entry that BaseUninstall removes.
      SetInstalledVersion();
      _log.Info(Resources.RollbackUninstallEnd, _productName, _productVersion);
    }

    private void BaseUninstall()
    {
      _log.Info(Resources.UninstallBegin, _productName, _productVersion);
      Uninstall();
      // Runs only if Uninstall returned normally; when it throws, the key is still there and the
      // rollback rewrites it.
      RemoveInstalledVersion();
      _log.Info(Resources.UninstallEnd, _productName, _productVersion);
    }

    private void RemoveInstalledVersion()
    {
      _log.Info(Resources.Removing_installed_version_value, _productName);
      string productKeyNamePath = Path.Combine(UninstallRegistryPath, _productName);

      //From what I can tell the only time where Environment.Is64BitProcess is different from RegHelpers.Is64BitOperatingSystem  
      //Is running these  ambitious installers in WOW.  IE trying to install this via SCCM for instance.
      RegistryHelpers.RemoveRegistryKey(RegistryHive.LocalMachine, productKeyNamePath, Environment.Is64BitProcess, false);
    }

    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private void RollbackAction(InstallationAction action)
    {
      try
      {
        // Only Install and Uninstall have a compensating step; a failed Repair or a failed
        // rollback is left as it is.
        switch (action)
        {
          case InstallationAction.Install:
            BaseRollbackInstall(true);
            break;
          case InstallationAction.Uninstall:
            BaseRollbackUninstall(true);
            break;
          case InstallationAction.RollbackInstall:
          case InstallationAction.Repair:
          case InstallationAction.RollbackUninstall:
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(action), action, null);
        }
      }
      catch (Win32Exception win32Ex)
      {
        _log.Error(win32Ex, Resources.Rollback_action_failed);

      }
      catch (Exception ex)
      {
        _log.Error(ex, Resources.Rollback_action_failed);
      }
    }

    /// <summary>
    /// Registers the product at UninstallRegistryPath plus the product name. It creates the key and
    /// writes display name, version, build, publisher, NoModify=1 and SystemComponent=1, all with
    /// the Environment.Is64BitProcess flag.
    /// </summary>
    private void SetInstalledVersion()
    {
      _log.Info(Resources.Setting_installed_version_value, _productName, _productVersion);
      var productKeyNamePath = Path.Combine(UninstallRegistryPath, _productName);

      //From what I can tell the only time where Environment.Is64BitProcess is different from RegHelpers.Is64BitOperatingSystem  
      //Is running these  ambitious installers in WOW.  IE trying to install this via SCCM for instance.
      RegistryHelpers.AddRegistryKey(RegistryHive.LocalMachine, productKeyNamePath, Environment.Is64BitProcess);

      RegistryHelpers.SetRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, "DisplayName", _productName, Environment.Is64BitProcess);
      RegistryHelpers.SetRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, "DisplayVersion", _productVersion, Environment.Is64BitProcess);
      RegistryHelpers.SetRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, "InstalledBuild", _installedBuild, Environment.Is64BitProcess);
      RegistryHelpers.SetRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, "NoModify", 1, Environment.Is64BitProcess);
      RegistryHelpers.SetRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, "Publisher", _companyName, Environment.Is64BitProcess);
      RegistryHelpers.SetRegistryValue(RegistryHive.LocalMachine, productKeyNamePath, SystemComponentValueName, 1, Environment.Is64BitProcess);
    }
  }
}
