/*
 * Reads, writes and deletes Windows registry keys and values under a chosen hive, in the 32-bit
 * view, the 64-bit view or both. Every method opens a base key for a view and disposes it, and any
 * subkey it opens, before returning. No handle is kept between calls. Methods with an is64Bit flag
 * act on one view. The GetRegistryValue, RemoveRegistryValue and SetRegistryValue overloads
 * without that flag probe both views, each in its own order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ConfigurationApp.Utilities.Logging;
using Microsoft.Win32;

namespace ConfigurationApp.Utilities
{
    [ExcludeFromCodeCoverage]
    public class RegistryHelpers : IRegistryHelpers
    {
        /// <summary>
        /// The only instance state; only RemoveRegistryKey writes to it.
        /// </summary>
        private readonly ILog _log = LogProvider.GetCurrentClassLogger();

        /// <summary>
        ///     Adds the registry key.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="keyPath">The key path.</param>
        /// <param name="is64Bit">if set to <c>true</c> [is64 bit].</param>
        public void AddRegistryKey(RegistryHive root, string keyPath, bool is64Bit)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException(nameof(keyPath));
            }

            // On a 64-bit OS, Registry32 redirects keys such as HKLM\Software to their WOW6432Node
            // copy, so one keyPath can name two different keys depending on is64Bit.
            using (var baseKey = RegistryKey.OpenBaseKey(root, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                // CreateSubKey opens the key if it exists and otherwise creates it along with any
                // missing parents. The returned handle is disposed at once because only the key's
                // existence matters.
                using (baseKey.CreateSubKey(keyPath))
                {
                }
            }
        }

        /// <summary>
        /// True only if keyPath opens read-only in the chosen view; a key present only in the other
        /// view counts as absent.
        /// </summary>
        public bool Exists(RegistryHive root, string keyPath, bool is64Bit)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(root, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (var key = baseKey.OpenSubKey(keyPath))
                {
                    return key != null;
                }
            }
        }

        public T GetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T defaultValue)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException(nameof(keyPath));
            }

            // The 32-bit view is tried first, and the 64-bit view is read only when the key is
            // missing there. Example: the key exists in both views but only the 64-bit copy holds
            // valueName, so the 32-bit GetValue returns defaultValue and the 64-bit copy is never
            // read.
            foreach (var view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                using (var baseKey = RegistryKey.OpenBaseKey(root, view))
                {
                    using (var key = baseKey.OpenSubKey(keyPath))
                    {
                        if (key != null)
                        {
                            // A stored value of another type makes the cast throw
                            // InvalidCastException.
                            return (T)key.GetValue(valueName, defaultValue);
                        }

                        continue;
                    }
                }
            }

            // Reached only when the key is absent in both views.
            return defaultValue;
        }

        /// <summary>
        /// Single-view variant: defaultValue comes back both when the key is missing and, through
        /// GetValue, when the key lacks valueName.
        /// </summary>
        public T GetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T defaultValue, bool is64Bit)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException(nameof(keyPath));
            }

            using (var baseKey = RegistryKey.OpenBaseKey(root, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (var key = baseKey.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        return (T)key.GetValue(valueName, defaultValue);
                    }

                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Deletes values, never the key itself. A value is removed when it reads back as string[]
        /// (REG_MULTI_SZ) and its comma-joined entries contain value, ignoring case.
        /// </summary>
        public void RemoveRegistryKeyByValue(RegistryHive root, string keyPath, string value, bool is64Bit)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException(nameof(keyPath));
            }

            using (var baseKey = RegistryKey.OpenBaseKey(root, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (var key = baseKey.OpenSubKey(keyPath, true))
                {
                    // Nothing to remove when keyPath does not exist.
                    if (key == null)
                    {
                        return;
                    }

                    // The names are captured in an array before the loop, so deleting values
                    // inside it does not disturb the iteration.
                    var valueNames = key.GetValueNames();

                    foreach (var name in valueNames)
                    {
                        // A value holding something other than a string array is skipped.
                        var arrayValue = key.GetValue(name) as string[];

                        if (arrayValue != null)
                        {
                            // Joining lets a match span entries. For {"Alpha","Beta"} the text is
                            // "alpha,beta" after lowering, so value "ha,be" matches and the whole
                            // value is deleted.
                            var joinedValues = string.Join(",", arrayValue);

                            if (joinedValues.ToLower().IndexOf(value.ToLower()) >= 0)
                            {
                                key.DeleteValue(name, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Removes the registry key.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="keyPath">The key path.</param>
        /// <param name="is64Bit">if set to <c>true</c> [is64 bit].</param>
        public void RemoveRegistryKey(RegistryHive root, string keyPath, bool is64Bit, bool recursive)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException(nameof(keyPath));
            }

            using (var baseKey = RegistryKey.OpenBaseKey(root, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                // With recursive false, DeleteSubKey throws if the key still has subkeys, while
                // DeleteSubKeyTree removes everything beneath it. Both ignore a missing key
                // because throwOnMissing is false.
                if (recursive)
                {
                    _log.Debug(@"Recursively deleting HKLM\{keyPath} (if it exists)", keyPath);
                    baseKey.DeleteSubKeyTree(keyPath, false);

                    return;
                }

                _log.Debug(@"Deleting HKLM\{keyPath} (if it exists)", keyPath);
                baseKey.DeleteSubKey(keyPath, false);
            }
        }

        /// <summary>
        ///     Removes the registry value.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="keyPath">The key path.</param>
        /// <param name="valueName">Name of the value.</param>
        public bool RemoveRegistryValue(RegistryHive root, string keyPath, string valueName)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException(nameof(keyPath));
            }

            if (valueName == null)
            {
                throw new ArgumentNullException(nameof(valueName));
            }

            var isRemoved = false;

            // Both views are visited even after a hit, so a value present in both copies is
            // deleted from each.
            foreach (var view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                using (var baseKey = RegistryKey.OpenBaseKey(root, view))
                {
                    using (var key = baseKey.OpenSubKey(keyPath, true))
                    {
                        key?.DeleteValue(valueName, false);

                        if (key != null)
                        {
                            // Set whenever the key opened in this view, whether or not valueName
                            // existed, because DeleteValue with false is silent on a missing
                            // value. A false result therefore means the key was found in neither
                            // view.
                            isRemoved = true;
                        }

                        continue;
                    }
                }
            }

            return isRemoved;
        }

        public bool SetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T value)
        {
            // The 64-bit view is tried first. || short-circuits, so the 32-bit view is written
            // only when keyPath is absent from the 64-bit one.
            return SetRegistryValue(root, keyPath, valueName, value, true) || SetRegistryValue(root, keyPath, valueName, value, false);
        }

        /// <summary>
        ///     Sets the registry value.
        /// </summary>
        /// <typeparam name="T">The Type of the value</typeparam>
        /// <param name="root">The root.</param>
        /// <param name="keyPath">The key path.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        /// <param name="is64Bit">if set to <c>true</c> [is64 bit].</param>		
        public bool SetRegistryValue<T>(RegistryHive root, string keyPath, string valueName, T value, bool is64Bit)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException(nameof(keyPath));
            }

            if (valueName == null)
            {
                throw new ArgumentNullException(nameof(valueName));
            }

            using (var baseKey = RegistryKey.OpenBaseKey(root, is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                // The key is opened, not created, so a missing keyPath leaves the registry
                // unchanged and the method returns false.
                using (var key = baseKey.OpenSubKey(keyPath, true))
                {
                    // A null value deletes valueName instead of writing it; for a non-nullable
                    // value type T this branch never runs.
                    if (value == null)
                    {
                        key?.DeleteValue(valueName, false);
                    }
                    else
                    {
                        // SetValue infers the kind from the runtime type: int becomes REG_DWORD,
                        // string REG_SZ, string[] REG_MULTI_SZ and byte[] REG_BINARY. Any other
                        // type is stored as its string form.
                        key?.SetValue(valueName, value);
                    }

                    return key != null;
                }
            }
        }
    }
}
