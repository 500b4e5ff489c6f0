/*
 * Checks SettingsBase on a MockFileSystem, so no real disk is touched; FilePath gives where the
 * tests expect the settings of bundle "Demo" to land under CommonApplicationData.
 */
using System;
using System.IO;
using System.IO.Abstractions.TestingHelpers;
using Xunit;

namespace ConfigurationApp.Utilities.Tests
{
  public class SettingsBaseTests
  {
    /// <summary>
    /// A fresh in-memory file system per test instance, so tests never see each other's files.
    /// </summary>
    private readonly MockFileSystem _fileSystem = new MockFileSystem();
    private readonly string _directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brimerel Scientific", "Demo");

    private string FilePath => Path.Combine(_directory, "ConfigurationApp.Utilities.Tests Settings.json");

    private class TestSettings : SettingsBase
    {
      public TestSettings(MockFileSystem fileSystem) : base("Demo", fileSystem)
      {
      }

      public string Host { get; set; }

      public int Port { get; set; }
    }

    [Fact]
    public void SaveAndLoad_RoundTripAndOverwriteOnlyPresentProperties()
    {
      new TestSettings(_fileSystem) { Host = "db", Port = 3306 }.SaveToDisk();
      var loaded = new TestSettings(_fileSystem);
      loaded.LoadFromDisk();
      Assert.Equal(("db", 3306), (loaded.Host, loaded.Port));

      _fileSystem.File.WriteAllText(FilePath, "{ \"Port\": 3307 }");
      loaded.LoadFromDisk();
      // A file holding only Port changes Port and leaves the Host read earlier in place.
      Assert.Equal(("db", 3307), (loaded.Host, loaded.Port));
    }

    [Fact]
    public void RemoveFromDisk_KeepsTheFolderWhileOtherFilesRemain()
    {
      var settings = new TestSettings(_fileSystem);
      settings.SaveToDisk();
      _fileSystem.File.WriteAllText(Path.Combine(_directory, "other.txt"), "x");

      settings.RemoveFromDisk();
      Assert.False(_fileSystem.File.Exists(FilePath));
      // With other.txt still present the settings file goes but the folder stays; once the folder
      // is empty, a second RemoveFromDisk deletes it, even with the settings file already gone.
      Assert.True(_fileSystem.Directory.Exists(_directory));

      _fileSystem.File.Delete(Path.Combine(_directory, "other.txt"));
      settings.RemoveFromDisk();
      Assert.False(_fileSystem.Directory.Exists(_directory));
    }

    [Fact]
    public void LoadFromDisk_ThrowsWhenTheFileIsMissing()
    {
      // The exception names the full expected path.
      Assert.Equal(FilePath, Assert.Throws<FileNotFoundException>(() => new TestSettings(_fileSystem).LoadFromDisk()).FileName);
    }
  }
}
