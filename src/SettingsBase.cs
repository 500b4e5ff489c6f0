/*
 * Saves a derived settings object as indented JSON in a per-bundle folder under the machine-wide
 * application data directory, using an injectable file system. The constructor fixes the folder
 * and the file path once. SaveToDisk writes the concrete subclass, LoadFromDisk overlays the
 * file's values onto this instance, and RemoveFromDisk deletes the file, then the folder if it is
 * left empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Newtonsoft.Json;

namespace ConfigurationApp.Utilities
{
    public abstract class SettingsBase
    {
        private readonly string _directory;

        private readonly string _filePath;

        private readonly IFileSystem _fileSystem;

        protected SettingsBase(string bundleName, IFileSystem fileSystem)
        {
            if (bundleName == null)
            {
                throw new ArgumentNullException(nameof(bundleName));
            }

            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            // GetType() is the runtime subclass, so the product name comes from the assembly that
            // declares the subclass. Product X gives the file "X Settings.json".
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
            _directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Brimerel Scientific",
                bundleName);
            _filePath = Path.Combine(_directory, fileVersionInfo.ProductName + " Settings.json");
        }

        public void LoadFromDisk()
        {
            if (!_fileSystem.File.Exists(_filePath))
            {
                throw new FileNotFoundException("Unable to find the settings file on disk", _filePath);
            }

            // PopulateObject keeps the current value of any property that the JSON leaves out.
            JsonConvert.PopulateObject(_fileSystem.File.ReadAllText(_filePath), this);
        }

        public void RemoveFromDisk()
        {
            if (_fileSystem.File.Exists(_filePath))
            {
                _fileSystem.File.Delete(_filePath);
            }

            // The folder is deleted only when no files remain, so other settings files in the same
            // bundle folder are kept.
            if (_fileSystem.Directory.Exists(_directory) && !_fileSystem.Directory.EnumerateFiles(_directory).Any())
            {
                _fileSystem.Directory.Delete(_directory);
            }
        }

        public void SaveToDisk()
        {
            // Create the directory if it doesn't exist
            _fileSystem.Directory.CreateDirectory(_directory);

            // Serialize our concrete class into a JSON String and write to disk
            _fileSystem.File.WriteAllText(_filePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
