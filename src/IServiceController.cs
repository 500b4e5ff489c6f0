using System;
using System.ServiceProcess;

namespace ConfigurationApp.Utilities
{
  /// <summary>
  /// Represents a Windows service and allows it to be controlled.
  /// </summary>
  public interface IServiceController : IDisposable
  {
    /// <summary>
    /// Continues the service after it has been paused.
    /// </summary>
    void Continue();
    
    /// <summary>
    /// Gets the list of services that depend upon this service.
    /// </summary>
    IServiceController[] DependentServices { get; }
    
    /// <summary>
    /// Gets the name that identifies this service.
    /// </summary>
    string ServiceName { get; }

    /// <summary>
    /// Refreshes the state of all its properties.
    /// </summary>
    void Refresh();
    
    /// <summary>
    /// Gets the current status of the service.
    /// </summary>
    ServiceControllerStatus Status { get; }

    /// <summary>
    /// Starts the service.
    /// </summary>
    void Start();
 
    /// <summary>
    /// Stops this service and any services that are dependent on this service.
    /// </summary>
    void Stop();

    /// <summary>
    /// Waits for the service to reach the specified status, or until the specified
    /// time-out elapses.
    /// </summary>
    /// <param name="desiredStatus">ServiceControllerStatus enumeration to wait for.</param>
    /// <param name="timeout">Maximum time to wait for the status.</param>
    void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);
  }
}
