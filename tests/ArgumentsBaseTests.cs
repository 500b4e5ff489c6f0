/*
 * Feeds command lines to a minimal ArgumentsBase subclass and checks the parsed values and the
 * error messages.
 */
using System;
using Xunit;

namespace ConfigurationApp.Utilities.Tests
{
  public class ArgumentsBaseTests
  {
    private class TestArguments : ArgumentsBase
    {
      public TestArguments(params string[] args)
      {
        Parse(args);
      }
    }

    [Fact]
    public void Parse_ReadsEveryOptionInEachForm()
    {
      // Names ignore letter case and may take "-", "/" or no prefix and "=" or ":" before the
      // value; only the first separator splits, so the log path keeps its "=".
      var arguments = new TestArguments("BundleName=Demo", "-logFile:/tmp/a=b.log", "/InstalledVersion=1.2.3", "installedbuild:42", "/UNINSTALL");

      Assert.Equal("Demo", arguments.BundleName);
      Assert.Equal("/tmp/a=b.log", arguments.LogFilePath);
      Assert.Equal(new Version(1, 2, 3), arguments.InstalledVersion);
      Assert.Equal("42", arguments.InstalledBuild);
      Assert.Equal(InstallationAction.Uninstall, arguments.Action);
    }

    [Theory]
    [InlineData(InstallationAction.Install, "BundleName=Demo")]
    [InlineData(InstallationAction.Repair, "BundleName=Demo", "/Repair", "-repair")]
    public void Parse_DefaultsToInstallAndCountsARepeatedFlagOnce(InstallationAction expected, params string[] args)
    {
      // No action flag gives Install, and one action given twice in different spellings counts
      // once.
      Assert.Equal(expected, new TestArguments(args).Action);
    }

    [Theory]
    [InlineData("Unable to find required parameter", "logFile=a.log")]
    [InlineData("Parameter BundleName specified multiple times", "BundleName=A", "/BundleName:B")]
    [InlineData("More than one action specified", "BundleName=Demo", "/Install", "/Uninstall")]
    [InlineData("Input string was not in a correct format", "BundleName=Demo", "InstalledVersion=1.x")]
    public void Parse_RejectsBadCommandLines(string message, params string[] args)
    {
      // Messages are matched by their start; the last case is the format error from parsing "1.x"
      // as a Version.
      Assert.StartsWith(message, Assert.ThrowsAny<Exception>(() => new TestArguments(args)).Message);
    }
  }
}
