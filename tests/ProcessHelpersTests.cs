/*
 * Checks ProcessHelpers with real processes, /bin/sh and renamed copies of /bin/sleep, so these
 * tests need a Unix-like system.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConfigurationApp.Utilities.Tests
{
  public class ProcessHelpersTests
  {
    private readonly ProcessHelpers _processes = new ProcessHelpers();

    [Fact]
    public void Execute_ReturnsStdoutAndStderrLinesAndPassesAnArgumentWithASpaceWhole()
    {
      // sh -c takes "sh" as $0 and "one two" as $1; with IFS empty, echo prints $1 unsplit, so
      // "=one two=" shows it arrived as one argument, while "failure" goes to stderr.
      var output = _processes.Execute("/bin/sh", "-c", "IFS=; echo =$1=; echo failure >&2", "sh", "one two");

      // Sorted because the order of stdout and stderr lines is not fixed.
      Assert.Equal(new[] { "=one two=", "failure" }, output.OrderBy(a => a));
    }

    [Fact]
    public void KillAndWaitForExit_EndProcessesByName()
    {
      using (var sleeper = new UniqueProcess())
      {
        var process = sleeper.Start("60");
        _processes.Kill(sleeper.Name);
        Assert.True(process.HasExited);

        process = sleeper.Start("0.5");
        // Blocks until the half-second sleeper ends, well inside the 30-second limit.
        _processes.WaitForExit(sleeper.Name, TimeSpan.FromSeconds(30));
        Assert.True(process.HasExited);
      }
    }

    [Fact]
    public void ToStringList_SplitsOnSemicolonsAndKeepsEmptyEntries()
    {
      Assert.Equal(new[] { "a", "", "b" }, "a;;b".ToStringList());
    }
  }

  /// <summary>
  /// A copy of sleep under a name of its own, so that only the test's processes carry it.
  /// </summary>
  internal sealed class UniqueProcess : IDisposable
  {
    private readonly string _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private Process _process;

    public UniqueProcess()
    {
      Directory.CreateDirectory(_directory);
      File.Copy("/bin/sleep", Path.Combine(_directory, Name));
      Process.Start("chmod", $"+x {Path.Combine(_directory, Name)}").WaitForExit();
    }

    /// <summary>
    /// Auto-property initializers run before the constructor body, so Name is already set when the
    /// constructor copies the file.
    /// </summary>
    public string Name { get; } = "cfgt" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public Process Start(string seconds)
    {
      _process?.Dispose();
      _process = Process.Start(new ProcessStartInfo(Path.Combine(_directory, Name), seconds) { UseShellExecute = false });
      return _process;
    }

    public void Dispose()
    {
      // Kills a sleeper that is still running before deleting the folder that holds its
      // executable.
      if (!_process.HasExited)
      {
        _process.Kill();
        _process.WaitForExit();
      }

      _process.Dispose();
      Directory.Delete(_directory, true);
    }
  }
}
