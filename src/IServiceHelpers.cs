using System;
using System.Collections.Generic;

namespace ConfigurationApp.Utilities
{
  /// <summary>
  /// Methods to assist in managing services.
  /// </summary>
  public interface IServiceHelpers
  {
    /// <summary>
    /// Fetches an object that represents the specified service. Returns null if a service
    /// of the provided name does not exist on the machine.
    /// </summary>
    /// <param name="serviceName">Name of service to retrieve.</param>
    /// <returns>
    /// An object that represents the service retrieved, null if it does not exist.
    /// </returns>
    IServiceController GetService(string serviceName);

    /// <summary>
    /// Starts up all of the provided services. Throws an error if any service is missing.
    /// </summary>
    /// <param name="serviceNames">The services to start.</param>
    /// <param name="ignoreMissingServices">True to ignore services that are missing.</param>
    void StartServices(IReadOnlyCollection<string> serviceNames, bool ignoreMissingServices, TimeSpan timeout = new TimeSpan());

    /// <summary>
    /// Starts up the provided service. Throws an error if the service is missing.
    /// </summary>
    /// <param name="serviceName">The name of service to start.</param>
    /// <param name="startDependentServices">
    /// True if the dependent services of the service will also be started.
    /// </param>
    void StartService(string serviceName, bool startDependentServices = false, TimeSpan timeout = new TimeSpan());

    /// <summary>
    /// Stops the given service. Throws error if the service does not exist.
    /// If the service is already stopped, do nothing.
    /// </summary>
    /// <param name="serviceName">The name of service to stop.</param>
    void StopService(string serviceName, TimeSpan timeout = new TimeSpan());

    /// <summary>
    /// Stops all of the provided services. Throws an error if any service is missing.
    /// </summary>
    /// <param name="serviceNames">The services to stop.</param>
    void StopServices(IEnumerable<string> serviceNames, TimeSpan timeout = new TimeSpan());

    /// <summary>
    /// Checks if a service is installed onto the system.
    /// </summary>
    /// <param name="serviceName">The name of the service.</param>
    /// <returns>True if the service is found, false otherwise.</returns>
    bool IsServiceInstalled(string serviceName);

    /// <summary>
    /// Ensures that a particular service is running.
    /// </summary>
    /// <param name="serviceName">The name of the service.</param>
    /// <returns>True if running, false otherwise.</returns>
    bool EnsureServiceRunning(string serviceName);

    /// <summary>
    /// Ensures that a particular service is stopped.
    /// </summary>
    /// <param name="serviceName">The name of the service.</param>
    /// <returns>True if stopped, false otherwise.</returns>
    bool EnsureServiceStopped(string serviceName);
  }
}
