// Stand-in for the Windows service control manager, built into the library on machines that lack
// it. Its service table is the JSON file named by the SERVICES_FILE environment variable: an
// object keyed by service name, each entry holding "Status" and "DependOnService". No variable or
// no file means that no services are installed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace System.ServiceProcess
{
  public enum ServiceControllerStatus
  {
    Stopped = 1,
    StartPending,
    StopPending,
    Running,
    ContinuePending,
    PausePending,
    Paused
  }

  public class ServiceController : IDisposable
  {
    private ServiceController(string serviceName, ServiceControllerStatus status)
    {
      ServiceName = serviceName;
      Status = status;
    }

    public string ServiceName { get; }

    public ServiceControllerStatus Status { get; private set; }

    /// <summary>
    /// Recomputed from the table file on every read, where the real ServiceController caches this
    /// array until Refresh.
    /// </summary>
    public ServiceController[] DependentServices => LoadTable()
      .Where(a => a.Value.DependOnService.Contains(ServiceName, StringComparer.OrdinalIgnoreCase))
      .Select(a => new ServiceController(a.Key, a.Value.Status))
      .ToArray();

    public static ServiceController[] GetServices()
    {
      return LoadTable().Select(a => new ServiceController(a.Key, a.Value.Status)).ToArray();
    }

    /// <summary>
    /// Marks the service Running before returning, where the real service manager usually still
    /// reports StartPending right after Start.
    /// </summary>
    public void Start()
    {
      var table = LoadTable();
      Start(table, ServiceName);
      SaveTable(table);
    }

    public void Stop()
    {
      var table = LoadTable();
      Stop(table, ServiceName);
      SaveTable(table);
    }

    public void Continue()
    {
      var table = LoadTable();
      var entry = Find(table, ServiceName);
      if (entry.Status != ServiceControllerStatus.Paused)
      {
        throw new InvalidOperationException($"Cannot continue service {ServiceName}: it is {entry.Status}");
      }

      entry.Status = ServiceControllerStatus.Running;
      SaveTable(table);
    }

    public void Refresh()
    {
      Status = Find(LoadTable(), ServiceName).Status;
    }

    /// <summary>
    /// A pending state finishes at once where it leads; any other state that is not the one asked
    /// for is never left, so it times out.
    /// </summary>
    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
      var table = LoadTable();
      var entry = Find(table, ServiceName);
      switch (entry.Status)
      {
        case ServiceControllerStatus.StartPending:
        case ServiceControllerStatus.ContinuePending:
          entry.Status = ServiceControllerStatus.Running;
          break;
        case ServiceControllerStatus.StopPending:
          entry.Status = ServiceControllerStatus.Stopped;
          break;
        case ServiceControllerStatus.PausePending:
          entry.Status = ServiceControllerStatus.Paused;
          break;
      }

      SaveTable(table);
      Status = entry.Status;
      if (Status != desiredStatus)
      {
        // This is System.TimeoutException, thrown at once; the real WaitForStatus polls until the
        // timeout passes and throws System.ServiceProcess.TimeoutException, which does not derive
        // from it.
        throw new TimeoutException($"Service {ServiceName} did not reach {desiredStatus} within {timeout}; it is {Status}");
      }
    }

    /// <summary>
    /// The real Dispose releases the service handle it holds; this stub holds none.
    /// </summary>
    public void Dispose()
    {
    }

    private static void Start(Dictionary<string, ServiceEntry> table, string serviceName)
    {
      var entry = Find(table, serviceName);
      if (entry.Status != ServiceControllerStatus.Stopped)
      {
        throw new InvalidOperationException($"Cannot start service {serviceName}: it is {entry.Status}");
      }

      foreach (var dependency in entry.DependOnService.Where(a => Find(table, a).Status == ServiceControllerStatus.Stopped))
      {
        Start(table, dependency);
      }

      entry.Status = ServiceControllerStatus.Running;
    }

    private static void Stop(Dictionary<string, ServiceEntry> table, string serviceName)
    {
      var entry = Find(table, serviceName);
      if (entry.Status != ServiceControllerStatus.Running && entry.Status != ServiceControllerStatus.Paused)
      {
        throw new InvalidOperationException($"Cannot stop service {serviceName}: it is {entry.Status}");
      }

      var dependents = table.Where(a => a.Value.DependOnService.Contains(serviceName, StringComparer.OrdinalIgnoreCase));
      foreach (var dependent in dependents.Where(a => a.Value.Status != ServiceControllerStatus.Stopped))
      {
        Stop(table, dependent.Key);
      }

      entry.Status = ServiceControllerStatus.Stopped;
    }

    private static ServiceEntry Find(Dictionary<string, ServiceEntry> table, string serviceName)
    {
      if (!table.TryGetValue(serviceName, out var entry))
      {
        throw new InvalidOperationException($"Service {serviceName} was not found on this computer");
      }

      return entry;
    }

    private static Dictionary<string, ServiceEntry> LoadTable()
    {
      var path = Environment.GetEnvironmentVariable("SERVICES_FILE");
      var table = string.IsNullOrEmpty(path) || !File.Exists(path)
        ? new Dictionary<string, ServiceEntry>()
        : JsonConvert.DeserializeObject<Dictionary<string, ServiceEntry>>(File.ReadAllText(path));
      return new Dictionary<string, ServiceEntry>(table, StringComparer.OrdinalIgnoreCase);
    }

    private static void SaveTable(Dictionary<string, ServiceEntry> table)
    {
      File.WriteAllText(Environment.GetEnvironmentVariable("SERVICES_FILE"), JsonConvert.SerializeObject(table, Formatting.Indented, new StringEnumConverter()));
    }

    private class ServiceEntry
    {
      public ServiceControllerStatus Status { get; set; }

      public string[] DependOnService { get; set; } = new string[0];
    }
  }
}
