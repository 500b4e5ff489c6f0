/*
 * Runs PerformAction on a TestHandlers subclass that records each override it is asked to run and
 * can be told to throw. The tests then check the returned code, the recorded steps and the
 * product's uninstall entry under LocalMachine that the base writes or removes. Each test instance
 * gets a product name with a fresh GUID, so tests never share a registry key, and Dispose deletes
 * that key again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ConfigurationApp.Utilities.Logging;
using Microsoft.Win32;
using Xunit;

namespace ConfigurationApp.Utilities.Tests
{
  public class ActionHandlersBaseTests : IDisposable
  {
    private readonly string _productName = "CfgUtilTest-" + Guid.NewGuid().ToString("N");
    private readonly RegistryHelpers _registry = new RegistryHelpers();
    private readonly TestHandlers _handlers;

    public ActionHandlersBaseTests()
    {
      _handlers = new TestHandlers(_productName, _registry);
    }

    private string KeyPath => Path.Combine(ActionHandlersBase.UninstallRegistryPath, _productName);

    public void Dispose()
    {
      // Deletes the key recursively in the 64-bit view, then the 32-bit one, to clean up whichever
      // view was written; tests whose key is gone by now rely on these calls passing over it.
      _registry.RemoveRegistryKey(RegistryHive.LocalMachine, KeyPath, true, true);
      _registry.RemoveRegistryKey(RegistryHive.LocalMachine, KeyPath, false, true);
    }

    /// <summary>
    /// Reads from the view that matches the process's bitness; a missing value comes back as
    /// default(T), that is null or 0.
    /// </summary>
    private T Value<T>(string name) => _registry.GetRegistryValue(RegistryHive.LocalMachine, KeyPath, name, default(T), Environment.Is64BitProcess);

    [Theory]
    [InlineData(InstallationAction.Install)]
    [InlineData(InstallationAction.Repair)]
    [InlineData(InstallationAction.RollbackUninstall)]
    public void PerformAction_WritesTheUninstallEntry(InstallationAction action)
    {
      Assert.Equal(0, _handlers.PerformAction(action));

      // Exactly one override runs per successful action, with no rollback after it.
      Assert.Equal(new[] { action.ToString() }, _handlers.Steps);
      Assert.Equal(_productName, Value<string>("DisplayName"));
      // The Version(2, 1, 0) passed by TestHandlers is stored as its three-part text.
      Assert.Equal("2.1.0", Value<string>("DisplayVersion"));
      Assert.Equal("77", Value<string>("InstalledBuild"));
      Assert.Equal(1, Value<int>("NoModify"));
      Assert.Equal("Test Company", Value<string>("Publisher"));
      Assert.Equal(1, Value<int>(ActionHandlersBase.SystemComponentValueName));
    }

    [Theory]
    [InlineData(InstallationAction.Uninstall)]
    [InlineData(InstallationAction.RollbackInstall)]
    public void PerformAction_RemovesTheUninstallEntry(InstallationAction action)
    {
      _handlers.PerformAction(InstallationAction.Install);

      Assert.Equal(0, _handlers.PerformAction(action));

      Assert.False(_registry.Exists(RegistryHive.LocalMachine, KeyPath, Environment.Is64BitProcess));
    }

    [Fact]
    public void PerformAction_RollsBackAFailedInstallAndReturnsTheErrorCode()
    {
      _handlers.Fail = new InvalidOperationException("install failed");
      // An exception other than Win32Exception yields 1067; the failed step is still recorded
      // because Step adds its name before throwing.
      Assert.Equal(1067, _handlers.PerformAction(InstallationAction.Install));
      // The base then runs the matching rollback itself, which the " internal" suffix marks.
      Assert.Equal(new[] { "Install", "RollbackInstall internal" }, _handlers.Steps);
      Assert.False(_registry.Exists(RegistryHive.LocalMachine, KeyPath, Environment.Is64BitProcess));

      _handlers.Fail = new Win32Exception(5);
      // For a Win32Exception the result is its error code, here 5.
      Assert.Equal(5, _handlers.PerformAction(InstallationAction.Install));
    }

    [Fact]
    public void PerformAction_RollsBackAFailedUninstallByRestoringTheEntry()
    {
      _handlers.Fail = new InvalidOperationException("uninstall failed");

      Assert.Equal(1067, _handlers.PerformAction(InstallationAction.Uninstall));

      // A failed uninstall is undone by RollbackUninstall, which must bring the entry back.
      Assert.Equal(new[] { "Uninstall", "RollbackUninstall internal" }, _handlers.Steps);
      Assert.Equal(_productName, Value<string>("DisplayName"));
    }

    [Fact]
    public void PerformAction_ReturnsTheFirstErrorWhenTheRollbackFailsToo()
    {
      _handlers.Fail = new Win32Exception(1603);
      _handlers.FailRollback = true;

      // The rollback's own exception does not replace the first: 1603 is still returned.
      Assert.Equal(1603, _handlers.PerformAction(InstallationAction.Install));
    }

    [Fact]
    public void MarkAndClearSystemComponent_ChangeOnlyAnExistingEntry()
    {
      _registry.AddRegistryKey(RegistryHive.LocalMachine, KeyPath, Environment.Is64BitProcess);

      _handlers.Mark(_productName);
      Assert.Equal(1, Value<int>(ActionHandlersBase.SystemComponentValueName));

      _handlers.Clear(_productName);
      // Clear deletes the value rather than writing 0, so the read falls back to the -1 given.
      Assert.Equal(-1, _registry.GetRegistryValue(RegistryHive.LocalMachine, KeyPath, ActionHandlersBase.SystemComponentValueName, -1, Environment.Is64BitProcess));

      var missing = Path.Combine(ActionHandlersBase.UninstallRegistryPath, _productName + "-missing");
      // Marking a product that has no key must not create one.
      _handlers.Mark(_productName + "-missing");
      Assert.False(_registry.Exists(RegistryHive.LocalMachine, missing, Environment.Is64BitProcess));
    }

    [Fact]
    public void PerformAction_LogsItsStepsThroughTheProviderThatWasHandedIn()
    {
      var provider = new RecordingLogProvider();
      // The provider is static state seen by every test, so it is reset to null in finally even
      // when the action throws.
      LogProvider.SetCurrentLogProvider(provider);
      try
      {
        _handlers.PerformAction(InstallationAction.Install);
      }
      finally
      {
        LogProvider.SetCurrentLogProvider(null);
      }

      // The logger is named after ActionHandlersBase, not TestHandlers, because
      // GetCurrentClassLogger takes the type that declares the calling method; the message carries
      // no placeholders, and the product name and version arrive as format parameters.
      Assert.Contains($"ConfigurationApp.Utilities.ActionHandlersBase Info Beginning install [{_productName}, 2.1.0]", provider.Lines);
      Assert.Contains($"ConfigurationApp.Utilities.ActionHandlersBase Info Install complete [{_productName}, 2.1.0]", provider.Lines);
    }

    private class TestHandlers : ActionHandlersBase
    {
      public TestHandlers(string productName, IRegistryHelpers registryHelpers)
        : base(productName, new Version(2, 1, 0), "77", "Test Company", registryHelpers)
      {
      }

      public List<string> Steps { get; } = new List<string>();

      public Exception Fail { get; set; }

      public bool FailRollback { get; set; }

      public void Mark(string productKeyName) => MarkAsSystemComponent(productKeyName);

      public void Clear(string productKeyName) => ClearSystemComponent(productKeyName);

      protected override void Install() => Step("Install");

      protected override void Repair() => Step("Repair");

      protected override void Uninstall() => Step("Uninstall");

      protected override void RollbackInstall(bool isInternal) => Rollback("RollbackInstall", isInternal);

      protected override void RollbackUninstall(bool isInternal) => Rollback("RollbackUninstall", isInternal);

      private void Step(string name)
      {
        Steps.Add(name);
        if (Fail != null)
        {
          throw Fail;
        }
      }

      private void Rollback(string name, bool isInternal)
      {
        Steps.Add(isInternal ? name + " internal" : name);
        if (FailRollback)
        {
          throw new InvalidOperationException("rollback failed");
        }
      }
    }

    private class RecordingLogProvider : ILogProvider
    {
      public List<string> Lines { get; } = new List<string>();

      public Logger GetLogger(string name)
      {
        return (logLevel, messageFunc, exception, formatParameters) =>
        {
          // While this provider is set, log calls from test classes that xUnit runs in parallel
          // reach it too, so Lines is locked.
          lock (Lines)
          {
            Lines.Add($"{name} {logLevel} {messageFunc()} [{string.Join(", ", formatParameters)}]");
          }

          return true;
        };
      }

      public IDisposable OpenNestedContext(string message) => null;

      public IDisposable OpenMappedContext(string key, object value, bool destructure = false) => null;
    }
  }
}
