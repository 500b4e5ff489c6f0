/*
 * Checks ServiceHelpers against the stub ServiceController, whose service table is a JSON file
 * named by SERVICES_FILE. Each test points that variable at its own temporary file, writes
 * statuses and dependencies with Table, calls a helper and reads the statuses back with Statuses.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConfigurationApp.Utilities.Tests
{
  /// <summary>
  /// The variable is process-wide, so this collection runs alone, after the parallel ones, instead
  /// of beside tests that could change it.
  /// </summary>
  [CollectionDefinition("Service table", DisableParallelization = true)]
  public class ServiceTableCollection
  {
  }

  /// <summary>
  /// Each test writes its own service table for the service-manager stand-in in stubs/.
  /// </summary>
  [Collection("Service table")]
  public class ServiceHelpersTests : IDisposable
  {
    private readonly string _tablePath = Path.Combine(Path.GetTempPath(), $"services-{Guid.NewGuid():N}.json");
    private readonly ServiceHelpers _services = new ServiceHelpers();

    public ServiceHelpersTests()
    {
      // xUnit creates a class instance per test, so every test gets its own file.
      Environment.SetEnvironmentVariable("SERVICES_FILE", _tablePath);
    }

    public void Dispose()
    {
      Environment.SetEnvironmentVariable("SERVICES_FILE", null);
      File.Delete(_tablePath);
    }

    /// <summary>
    /// Writes the table from entries of the form "Name Status [DependOnService...]".
    /// </summary>
    private void Table(params string[] entries)
    {
      var table = new JObject();
      foreach (var parts in entries.Select(a => a.Split(' ')))
      {
        // "App Stopped Db" becomes "App": { "Status": "Stopped", "DependOnService": ["Db"] }, with
        // the status as the enum name the stub reads.
        table[parts[0]] = new JObject { ["Status"] = parts[1], ["DependOnService"] = new JArray(parts.Skip(2)) };
      }

      File.WriteAllText(_tablePath, table.ToString());
    }

    private string Statuses(params string[] names)
    {
      var table = JObject.Parse(File.ReadAllText(_tablePath));
      return string.Join(" ", names.Select(a => (string)table[a]["Status"]));
    }

    [Theory]
    [InlineData(false, "Running Stopped")]
    [InlineData(true, "Running Running")]
    public void StartService_StartsDependentsOnlyWhenAsked(bool startDependentServices, string expected)
    {
      Table("Db Stopped", "App Stopped Db");

      _services.StartService("Db", startDependentServices);

      Assert.Equal(expected, Statuses("Db", "App"));
    }

    [Fact]
    public void StartServices_WalksDependentsLevelByLevel()
    {
      Table("Db Stopped", "App Stopped Db", "Web Stopped App", "Other Stopped");

      // The lower-case "db" still finds "Db" because the stub's table ignores case; starting it
      // pulls in App, then Web, which depends on App, while Other stays stopped.
      _services.StartServices(new[] { "db" }, false);

      Assert.Equal("Running Running Running Stopped", Statuses("Db", "App", "Web", "Other"));
    }

    [Fact]
    public void StopService_StopsDependentsFirst()
    {
      Table("Db Running", "App Running Db", "Web Paused App", "Other Running");

      _services.StopService("Db");

      // Web, paused and depending on App, is stopped along the chain from Db; Other is untouched.
      Assert.Equal("Stopped Stopped Stopped Running", Statuses("Db", "App", "Web", "Other"));
    }

    [Fact]
    public void StopServices_StopsEachListedServiceWithItsDependents()
    {
      Table("Db Running", "App Running Db", "Cache Paused", "Other Running");

      // The missing name is passed over without an error, and the paused Cache is stopped like a
      // running one.
      _services.StopServices(new[] { "Db", "Cache", "Missing" });

      Assert.Equal("Stopped Stopped Stopped Running", Statuses("Db", "App", "Cache", "Other"));
    }

    public static TheoryData<string> EveryStatus => new TheoryData<string>
    {
      "Paused", "PausePending", "StartPending", "StopPending", "ContinuePending", "Stopped", "Running"
    };

    [Theory]
    [MemberData(nameof(EveryStatus))]
    public void StartService_ReachesRunningFromEveryState(string status)
    {
      Table($"Db {status}");

      // Whatever state the table starts in, pending or paused included, the helper must end at
      // Running.
      _services.StartService("Db");

      Assert.Equal("Running", Statuses("Db"));
    }

    [Theory]
    [MemberData(nameof(EveryStatus))]
    public void StopService_ReachesStoppedFromEveryState(string status)
    {
      Table($"Db {status}");

      _services.StopService("Db");

      Assert.Equal("Stopped", Statuses("Db"));
    }

    [Fact]
    public void StartServices_ReportsMissingServicesUnlessIgnored()
    {
      Table("Db Stopped");

      Assert.Equal("Gone", Assert.Throws<ServiceNotFoundException>(() => _services.StartServices(new[] { "Db", "Gone" }, false)).ServiceName);
      Assert.Equal(new[] { "Gone", "Lost" }, Assert.Throws<ServicesNotFoundException>(() => _services.StartServices(new[] { "Db", "Gone", "Lost" }, false)).ServiceNames);
      Assert.Equal("Gone", Assert.Throws<ServiceNotFoundException>(() => _services.StartService("Gone")).ServiceName);
      // Neither failed call started Db: missing names are reported before anything starts.
      Assert.Equal("Stopped", Statuses("Db"));

      // With true the missing name is skipped and Db starts.
      _services.StartServices(new[] { "Db", "Gone" }, true);
      Assert.Equal("Running", Statuses("Db"));
    }

    [Fact]
    public void InstalledRunningAndStoppedChecks_FollowTheServiceTable()
    {
      Table("Db Stopped");

      Assert.False(_services.IsServiceInstalled("Gone"));
      Assert.False(_services.EnsureServiceRunning("Gone"));
      // A service that is not installed counts as stopped but cannot be made running.
      Assert.True(_services.EnsureServiceStopped("Gone"));

      Assert.True(_services.IsServiceInstalled("Db"));
      Assert.True(_services.EnsureServiceRunning("Db"));
      Assert.Equal(ServiceControllerStatus.Running, _services.GetService("Db").Status);
      Assert.True(_services.EnsureServiceStopped("Db"));
      Assert.Equal("Stopped", Statuses("Db"));
    }

    [Fact]
    public void StopSvs_StopsARunningService()
    {
      Table("Db Running", "App Running Db");

      Assert.True(_services.StopSvs("Db"));

      Assert.Equal("Stopped Stopped", Statuses("Db", "App"));
    }

    [Fact]
    public void StopSvs_KillsTheServiceProcessWhenTheServiceCannotBeStopped()
    {
      using (var sleeper = new UniqueProcess())
      {
        var process = sleeper.Start("60");
        Table($"{sleeper.Name} Running", $"App StartPending {sleeper.Name}");

        // Stopping fails because App, which depends on the sleeper, is StartPending and the stub
        // refuses to stop it; StopSvs then kills the process named like the service, so the table
        // still says Running.
        Assert.True(_services.StopSvs(sleeper.Name));

        Assert.True(process.HasExited);
        Assert.Equal("Running", Statuses(sleeper.Name));
      }
    }
  }
}
