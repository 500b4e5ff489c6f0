/*
 * Exercises RegistryHelpers on a key under SOFTWARE in LocalMachine whose name holds a fresh GUID
 * per test, deleted in both registry views by Dispose. The tests fix its contract: values are
 * written only to keys that exist, reads from a missing key or value give the caller's default,
 * and a key with subkeys goes only with the recursive flag.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ConfigurationApp.Utilities.Tests
{
  public class RegistryHelpersTests : IDisposable
  {
    private const RegistryHive Root = RegistryHive.LocalMachine;
    private readonly string _keyPath = Path.Combine("SOFTWARE", "CfgUtilTest-" + Guid.NewGuid().ToString("N"));
    private readonly RegistryHelpers _registry = new RegistryHelpers();

    public void Dispose()
    {
      _registry.RemoveRegistryKey(Root, _keyPath, true, true);
      _registry.RemoveRegistryKey(Root, _keyPath, false, true);
    }

    [Fact]
    public void SetGetAndRemoveValue_RoundTripOnAnExistingKey()
    {
      // Before AddRegistryKey the key does not exist, so the write is refused with false.
      Assert.False(_registry.SetRegistryValue(Root, _keyPath, "Name", "value"));

      _registry.AddRegistryKey(Root, _keyPath, true);
      Assert.True(_registry.Exists(Root, _keyPath, true));
      Assert.True(_registry.SetRegistryValue(Root, _keyPath, "Name", "value"));
      Assert.True(_registry.SetRegistryValue(Root, _keyPath, "Count", 3, true));
      Assert.Equal("value", _registry.GetRegistryValue(Root, _keyPath, "Name", "none"));
      Assert.Equal(3, _registry.GetRegistryValue(Root, _keyPath, "Count", 0, true));

      Assert.True(_registry.RemoveRegistryValue(Root, _keyPath, "Name"));
      // Setting null removes the value, so the next read gives the default -1.
      Assert.True(_registry.SetRegistryValue<string>(Root, _keyPath, "Count", null, true));
      Assert.Equal("none", _registry.GetRegistryValue(Root, _keyPath, "Name", "none"));
      Assert.Equal(-1, _registry.GetRegistryValue(Root, _keyPath, "Count", -1, true));
    }

    [Fact]
    public void MissingKey_ReadsTheGivenDefaultAndRemovesNothing()
    {
      Assert.Equal("fallback", _registry.GetRegistryValue(Root, _keyPath, "Name", "fallback"));
      Assert.Equal(7, _registry.GetRegistryValue(Root, _keyPath, "Name", 7, true));
      // On a missing key removal reports false, and RemoveRegistryKeyByValue neither throws nor
      // creates the key.
      Assert.False(_registry.RemoveRegistryValue(Root, _keyPath, "Name"));
      _registry.RemoveRegistryKeyByValue(Root, _keyPath, "value", true);
      Assert.False(_registry.Exists(Root, _keyPath, true));
    }

    [Fact]
    public void RemoveRegistryKey_DeletesSubkeysOnlyWhenRecursive()
    {
      var child = Path.Combine(_keyPath, "Child");
      _registry.AddRegistryKey(Root, child, true);

      // Without the recursive flag a key with a subkey is refused with an
      // InvalidOperationException or a subclass; the childless subkey then goes and its parent
      // stays.
      Assert.ThrowsAny<InvalidOperationException>(() => _registry.RemoveRegistryKey(Root, _keyPath, true, false));
      _registry.RemoveRegistryKey(Root, child, true, false);
      Assert.True(_registry.Exists(Root, _keyPath, true));

      _registry.AddRegistryKey(Root, child, true);
      _registry.RemoveRegistryKey(Root, _keyPath, true, true);
      Assert.False(_registry.Exists(Root, _keyPath, true));
    }

    [Fact]
    public void RemoveRegistryKeyByValue_DeletesMatchingStringArraysAndLeavesOtherTypes()
    {
      _registry.AddRegistryKey(Root, _keyPath, true);
      _registry.SetRegistryValue(Root, _keyPath, "Match", new[] { "ab", "cd" }, true);
      _registry.SetRegistryValue(Root, _keyPath, "Other", new[] { "xy" }, true);
      _registry.SetRegistryValue(Root, _keyPath, "Dword", 1, true);
      _registry.SetRegistryValue(Root, _keyPath, "Text", "B,C", true);

      // Only the string-array value Match is removed, though its items are not the text "B,C";
      // Other, the DWORD and even the plain string "B,C" stay, and so does the key.
      _registry.RemoveRegistryKeyByValue(Root, _keyPath, "B,C", true);

      Assert.Null(_registry.GetRegistryValue<string[]>(Root, _keyPath, "Match", null, true));
      Assert.Equal(new[] { "xy" }, _registry.GetRegistryValue<string[]>(Root, _keyPath, "Other", null, true));
      Assert.Equal(1, _registry.GetRegistryValue(Root, _keyPath, "Dword", 0, true));
      Assert.Equal("B,C", _registry.GetRegistryValue<string>(Root, _keyPath, "Text", null, true));
    }
  }
}
