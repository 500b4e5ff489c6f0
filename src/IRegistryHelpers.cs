using Microsoft.Win32;

namespace ConfigurationApp.Utilities
{
  /// <summary>
  /// Helper methods to assist in managing registry operations.
  /// </summary>
  public interface IRegistryHelpers
  {
    /// <summary>
    /// Indicates if a registry key exists.
    /// </summary>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    bool Exists(RegistryHive root, string keyPath, bool is64Bit);

    /// <summary>
    /// Fetches the value for the specified registry key name. Returns the provided
    /// default if the registry key path does not exist or the value does not exist.
    /// </summary>
    /// <typeparam name="T">
    /// The type of object the user would like to receive back from a registry lookup.
    /// </typeparam>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="valueName">Registry key name to fetch.</param>
    /// <param name="defaultValue">
    /// Default value to return if registry key path or the value to return is not found.
    /// </param>
    /// <returns>A value from the Windows registry.</returns>
    T GetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T defaultValue);

    /// <summary>
    /// Fetches the value for the specified registry key name. Returns the provided
    /// default if the registry key path does not exist or the value does not exist.
    /// </summary>
    /// <typeparam name="T">
    /// The type of object the user would like to receive back from a registry lookup.
    /// </typeparam>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="valueName">Registry key name to fetch.</param>
    /// <param name="defaultValue">
    /// Default value to return if registry key path or the value to return is not found.
    /// </param>
    /// <param name="is64Bit">
    /// True if the registry is 64 bit. Requried since 32-bit processes do not have access to
    /// HKEY_LOCAL_MACHINE\SOFTWARE, by default these registry keys are redirected to 
    /// HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node for 32-bit processes.
    /// </param>
    /// <returns>A value from the Windows registry.</returns>
    T GetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T defaultValue, bool is64Bit);

    /// <summary>
    /// Creates the registry key with the provided path.
    /// </summary>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="is64Bit">
    /// True if the registry is 64 bit. Requried since 32-bit processes do not have access to
    /// HKEY_LOCAL_MACHINE\SOFTWARE, by default these registry keys are redirected to 
    /// HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node for 32-bit processes.
    /// </param>
    void AddRegistryKey(RegistryHive root, string keyPath, bool is64Bit);

    /// <summary>
    /// Deletes the specified registry key path and its values.
    /// </summary>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="is64Bit">
    /// True if the registry is 64 bit. Requried since 32-bit processes do not have access to
    /// HKEY_LOCAL_MACHINE\SOFTWARE, by default these registry keys are redirected to 
    /// HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node for 32-bit processes.
    /// </param>
    /// <param name="recursive">
    /// True to recursively remove subkeys, false to perform a non-recursive delete. 
    /// This parameter has no effect if the key has no subkeys.
    /// </param>
    void RemoveRegistryKey(RegistryHive root, string keyPath, bool is64Bit, bool recursive);

    /// <summary>
    /// Deletes a subkey and its values using the specified value to locate the registry key.
    /// </summary>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="value"> Value to search for within the registry key path.</param>
    /// <param name="is64Bit">
    /// True if the registry is 64 bit. Requried since 32-bit processes do not have access to
    /// HKEY_LOCAL_MACHINE\SOFTWARE, by default these registry keys are redirected to 
    /// HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node for 32-bit processes.
    /// </param>
    void RemoveRegistryKeyByValue(RegistryHive root, string keyPath, string value, bool is64Bit);

    /// <summary>
    /// Removes the registry value.
    /// </summary>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="valueName">Registry key value name to remove.</param>
    /// <returns>
    /// True if the registry value was successfully removed, otherwise false.
    /// </returns>
    bool RemoveRegistryValue(RegistryHive root, string keyPath, string valueName);

    /// <summary>
    /// Sets the value for the given key name with the specified value object. Overwrites
    /// the existing value if no error occures. Sets the value to the specified value, 
    /// the type of the object must match the given generic type. Additionally, the value
    /// may only be 100 characters long or it will be rejected.
    /// </summary>
    /// <typeparam name="T">
    /// The type of object the user would like to store into the registry.
    /// </typeparam>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="valueName">Registry key name to store a value.</param>
    /// <param name="value">Object to store in the registry.</param>
    /// <returns>
    /// True if the value was successfully stored in the registry otherwise false.
    /// </returns>
    bool SetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T value);

    /// <summary>
    /// Sets the value for the given key name with the specified value object. Overwrites
    /// the existing value if no error occures. Sets the value to the specified value, 
    /// the type of the object must match the given generic type. Additionally, the value
    /// may only be 100 characters long or it will be rejected.
    /// </summary>
    /// <typeparam name="T">
    /// The type of object the user would like to store into the registry.
    /// </typeparam>
    /// <param name="root">The predefined root registry key for the path provided.</param>
    /// <param name="keyPath">Path to registry key.</param>
    /// <param name="is64Bit">
    /// True if the registry is 64 bit. Requried since 32-bit processes do not have access to
    /// HKEY_LOCAL_MACHINE\SOFTWARE, by default these registry keys are redirected to 
    /// HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node for 32-bit processes.
    /// </param>
    /// <param name="valueName">Registry key name to store a value.</param>
    /// <param name="value">Object to store in the registry.</param>
    /// <returns>
    /// True if the value was successfully stored in the registry otherwise false.
    /// </returns>
    bool SetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T value, bool is64Bit);
  }
}
