/*
 * Drives Windows services by name to Running or Stopped, working through IServiceController
 * wrappers. GetService and GetServices enumerate the installed services and wrap the matches, and
 * their callers dispose those wrappers. A service in a transitional state is first allowed to
 * finish that transition. Then Start, Continue or Stop is issued and the code waits again, with
 * every wait bounded by one timeout that falls back to a default when the caller passes zero.
 * StartServices walks dependents level by level. StopSvs escalates from StopService to command
 * lines and finally a kill when earlier stages fail.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceProcess;
using ConfigurationApp.Utilities.Logging;

namespace ConfigurationApp.Utilities
{
    [ExcludeFromCodeCoverage]
    public class ServiceHelpers : IServiceHelpers
    {
        /// <summary>
        /// Shared by all methods for Debug state reports, Info progress messages and Error reports
        /// from the Ensure methods.
        /// </summary>
        private readonly ILog _log = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Matches ServiceName with ordinal, case-sensitive equality, unlike GetServices, which
        /// ignores case. Returns null rather than throwing when nothing matches; the caller owns
        /// the returned wrapper.
        /// </summary>
        public IServiceController GetService(string serviceName)
        {
            if (serviceName == null)
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            var service = ServiceController.GetServices().FirstOrDefault(a => a.ServiceName == serviceName);

            if (service != null)
            {
                return new ServiceControllerWrapper(service);
            }

            return null;
        }

        /// <summary>
        ///     Starts the service and optionally all it's dependent services.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <param name="startDependentServices">if set to <c>true</c> will attempt to start all dependent services.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="ServiceNotFoundException">Thrown if service is not found.</exception>
        /// <exception cref="ArgumentNullException">Thrown if serviceName is null</exception>
        public void StartService(string serviceName, bool startDependentServices = false, TimeSpan timeout = default)
        {
            if (serviceName == null)
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            // default(TimeSpan) is zero, so an explicit zero also becomes two minutes. Each
            // individual wait gets the full timeout, so a PausePending service can take up to four
            // minutes across its two waits.
            if (timeout == default)
            {
                timeout = TimeSpan.FromMinutes(2);
            }

            using (var service = GetService(serviceName))
            {
                if (service == null)
                {
                    // Unlike StopService, which returns quietly, a missing service is an error
                    // here.
                    throw new ServiceNotFoundException(serviceName);
                }

                _log.Debug("{serviceName} current state: {status}", service.ServiceName, service.Status);

                // Every non-Running branch ends with goto case Running, so the dependents check
                // runs whatever state the service started from.
                switch (service.Status)
                {
                    case ServiceControllerStatus.Running:
                        // Dependents go through StartServices with ignoreMissingServices false, so
                        // their own dependents are then started level by level too.
                        if (startDependentServices && service.DependentServices.Any())
                        {
                            StartServices(service.DependentServices.Select(a => a.ServiceName).ToList(), false, timeout);
                        }

                        return;

                    case ServiceControllerStatus.Paused:
                        _log.Info("Resuming {serviceName} service", service.ServiceName);

                        service.Continue();
                        // WaitForStatus throws System.ServiceProcess.TimeoutException if Running
                        // is not reached within timeout, and that exception leaves StartService.
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                        _log.Info("{serviceName} service started", service.ServiceName);
                        goto case ServiceControllerStatus.Running;

                    case ServiceControllerStatus.PausePending:
                        _log.Info("Resuming {serviceName} service", service.ServiceName);

                        // Continue is sent only after the pending pause has settled into Paused.
                        service.WaitForStatus(ServiceControllerStatus.Paused, timeout);
                        service.Continue();
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                        _log.Info("{serviceName} service started", service.ServiceName);
                        goto case ServiceControllerStatus.Running;

                    case ServiceControllerStatus.StartPending:

                        // No command is sent because a start is already under way; only the wait
                        // remains.
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                        _log.Info("{serviceName} service started", service.ServiceName);
                        goto case ServiceControllerStatus.Running;

                    case ServiceControllerStatus.Stopped:
                        _log.Info("Starting {serviceName} service", service.ServiceName);

                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                        _log.Info("{serviceName} service started", service.ServiceName);
                        goto case ServiceControllerStatus.Running;

                    case ServiceControllerStatus.StopPending:
                        _log.Info("Starting {serviceName} service", service.ServiceName);

                        // The service is allowed to finish stopping before Start is issued.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                        _log.Info("{serviceName} service started", service.ServiceName);
                        goto case ServiceControllerStatus.Running;

                    case ServiceControllerStatus.ContinuePending:
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                        _log.Info("{serviceName} service started", service.ServiceName);
                        goto case ServiceControllerStatus.Running;

                    // Reached only for a Status outside the seven ServiceControllerStatus values
                    // handled above.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns true once any stage succeeds. The stages are StopService, then NET STOP and sc
        /// delete if the name passes IsSafeCommandArgument, then processHelpers.Kill.
        /// </summary>
        public bool StopSvs(string svsName)
        {
            bool isStopped = false;
            IProcessHelpers processHelpers = new ProcessHelpers();

            try
            {
                using (var controller = GetService(svsName))
                {
                    if (controller != null && controller.Status != ServiceControllerStatus.Stopped)
                    {
                        _log.Info(svsName);
                        StopService(svsName);
                    }
                }

                // Also reached when GetService finds nothing or the service is already Stopped, so
                // such names return true without running any command.
                isStopped = true;
            }
            catch (Exception ex)
            {
                // Any failure in the first stage, such as a WaitForStatus timeout inside
                // StopService, moves on to the later stages.
                isStopped = false;
                _log.Info(svsName, ex.Message);
            }

            // A name containing a character rejected by IsSafeCommandArgument is never put into a
            // command line. Such a name, or a null one, goes straight to the kill stage.
            if (!isStopped && IsSafeCommandArgument(svsName))
            {
                try
                {
                    _log.Info("NET STOP {0}", svsName);
                    // A NET STOP failure is only logged; the sc delete step below still runs.
                    processHelpers.Execute($"NET STOP {svsName}");
                }
                catch (Exception ex)
                {
                    _log.Info(string.Format("NET STOP {0} failed.", svsName));
                    _log.Info(ex.Message);
                }

                try
                {
                    _log.Info("sc delete {0} & exit", svsName);
                    // This unregisters the service rather than merely stopping it; isStopped is set
                    // even if NET STOP failed.
                    processHelpers.Execute(string.Format("sc delete {0} & exit", svsName));

                    isStopped = true;
                }
                catch (Exception ex)
                {
                    _log.Info(string.Format("sc delete {0} & exit", svsName));
                    _log.Info(ex.Message);

                    isStopped = false;
                }
            }

            // Reached when the first stage failed and the command stage was skipped or its sc
            // delete threw.
            if (!isStopped)
            {
                try
                {
                    _log.Info("process kill {0}", svsName);
                    processHelpers.Kill(svsName);

                    isStopped = true;
                }
                catch (Exception ex)
                {
                    _log.Info(string.Format("process kill {0} failed.", svsName));
                    _log.Info(ex.Message);

                    isStopped = false;
                }
            }

            return isStopped;
        }

        /// <summary>
        /// Accepts only a non-empty name with none of &amp; | &lt; &gt; ^ " % or a line break,
        /// characters special to the Windows command line. Example: "MySvc" passes, while "a&amp;b"
        /// and "a%b" fail. Spaces are allowed.
        /// </summary>
        private static bool IsSafeCommandArgument(string value)
        {
            return !string.IsNullOrEmpty(value) && value.IndexOfAny(new[] { '&', '|', '<', '>', '^', '"', '%', '\r', '\n' }) < 0;
        }

        /// <summary>
        ///     Starts a list of services and all dependent services.
        /// </summary>
        /// <param name="serviceNames">The service names.</param>
        /// <param name="ignoreMissingServices">If set to <c>true</c> will not throw an exception for missing services.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="ServiceNotFoundException">Thrown if service is not found</exception>
        /// <exception cref="ServicesNotFoundException">Thrown if services are not found</exception>
        public void StartServices(IReadOnlyCollection<string> serviceNames, bool ignoreMissingServices, TimeSpan timeout = default)
        {
            if (serviceNames == null)
            {
                throw new ArgumentNullException(nameof(serviceNames));
            }

            if (timeout == default)
            {
                timeout = TimeSpan.FromMinutes(2);
            }

            // Each pass starts the current level and collects its dependents as the next level;
            // the loop ends when a pass gathers none. Example: A has dependents B and C, and B has
            // dependent C. Pass one starts A and yields {B, C}, pass two starts both and yields
            // {C}, and pass three finds C Running and yields nothing.
            while (serviceNames.Any())
            {
                var dependencies = new List<string>();
                // Results arrive in installed-service enumeration order, not the order of
                // serviceNames, and are matched ignoring case.
                var services = GetServices(serviceNames);

                // Names are matched case-insensitively, so duplicates in serviceNames count once.
                var nameCount = serviceNames.Distinct(StringComparer.OrdinalIgnoreCase).Count();
                // Example: names {A, B, C} with only A installed give nameCount 3 and Length 1, so
                // ServicesNotFoundException lists B and C. With two of them installed, the single
                // missing name goes into ServiceNotFoundException. The check repeats on every
                // pass.
                if (!ignoreMissingServices && services.Length != nameCount)
                {
                    if (nameCount - services.Length == 1)
                    {
                        throw new ServiceNotFoundException(serviceNames.Except(services.Select(a => a.ServiceName), StringComparer.OrdinalIgnoreCase).FirstOrDefault());
                    }

                    throw new ServicesNotFoundException(serviceNames.Except(services.Select(a => a.ServiceName), StringComparer.OrdinalIgnoreCase).ToList());
                }

                foreach (var service in services)
                {
                    using (service)
                    {
                        // Starting an earlier entry can change the state of a later entry in the
                        // same array, so the status is reloaded before it is tested.
                        service.Refresh();

                        _log.Debug("{serviceName} current state: {status}", service.ServiceName, service.Status);
                        switch (service.Status)
                        {
                            case ServiceControllerStatus.Running:
                                // Every other branch jumps here, so every service handled in this
                                // pass reaches the dependents collection below.
                                break;

                            case ServiceControllerStatus.Paused:
                                _log.Info("Resuming {serviceName} service", service.ServiceName);

                                service.Continue();
                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                                _log.Info("{serviceName} service started", service.ServiceName);
                                goto case ServiceControllerStatus.Running;

                            case ServiceControllerStatus.PausePending:
                                _log.Info("Resuming {serviceName} service", service.ServiceName);

                                service.WaitForStatus(ServiceControllerStatus.Paused, timeout);
                                service.Continue();
                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                                _log.Info("{serviceName} service started", service.ServiceName);
                                goto case ServiceControllerStatus.Running;

                            case ServiceControllerStatus.StartPending:

                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                                _log.Info("{serviceName} service started", service.ServiceName);
                                goto case ServiceControllerStatus.Running;

                            case ServiceControllerStatus.Stopped:
                                _log.Info("Starting {serviceName} service", service.ServiceName);

                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                                _log.Info("{serviceName} service started", service.ServiceName);
                                goto case ServiceControllerStatus.Running;

                            case ServiceControllerStatus.StopPending:
                                _log.Info("Starting {serviceName} service", service.ServiceName);

                                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                                _log.Info("{serviceName} service started", service.ServiceName);
                                goto case ServiceControllerStatus.Running;

                            case ServiceControllerStatus.ContinuePending:
                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                                _log.Info("{serviceName} service started", service.ServiceName);
                                goto case ServiceControllerStatus.Running;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // Dependents of every service in the pass, including ones that were
                        // already Running, become the next pass's names. The read happens inside
                        // the using, while the controller is still live.
                        dependencies.AddRange(service.DependentServices.Select(a => a.ServiceName));
                    }
                }

                // Distinct uses the default case-sensitive comparer. One dependent under two
                // casings survives here, but GetServices still matches it only once.
                serviceNames = dependencies.Distinct().ToList();
            }
        }

        /// <summary>
        ///     Stops the service if running and all dependent services.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="ArgumentNullException">Thrown if serviceName is null</exception>
        public void StopService(string serviceName, TimeSpan timeout = default)
        {
            if (serviceName == null)
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            if (timeout == default)
            {
                // Three minutes here against two for starting. Zero again selects the default, and
                // each wait within a branch gets the full timeout.
                timeout = TimeSpan.FromMinutes(3);
            }

            using (var service = GetService(serviceName))
            {
                if (service == null)
                {
                    // A missing service is treated as nothing to stop, unlike StartService, which
                    // throws.
                    return;
                }

                _log.Debug("{serviceName} current state: {status}", service.ServiceName, service.Status);

                switch (service.Status)
                {
                    case ServiceControllerStatus.Running:
                        _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        _log.Info("{serviceName} service stopped", service.ServiceName);
                        return;

                    case ServiceControllerStatus.Paused:
                        _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        _log.Info("{serviceName} service stopped", service.ServiceName);
                        return;

                    case ServiceControllerStatus.PausePending:
                        _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                        // Stop is issued only once the pending pause completes, so the service is
                        // stopped from Paused.
                        service.WaitForStatus(ServiceControllerStatus.Paused, timeout);
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        _log.Info("{serviceName} service stopped", service.ServiceName);
                        return;

                    case ServiceControllerStatus.StartPending:
                        _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                        // A starting service is allowed to reach Running before Stop is sent;
                        // ContinuePending below follows the same order.
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        _log.Info("{serviceName} service stopped", service.ServiceName);
                        return;

                    case ServiceControllerStatus.Stopped:
                        // Already stopped: returns without logging.
                        return;

                    case ServiceControllerStatus.StopPending:
                        // A stop is already under way, so no command is sent; only the wait
                        // remains.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        _log.Info("{serviceName} service stopped", service.ServiceName);
                        return;

                    case ServiceControllerStatus.ContinuePending:
                        _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        _log.Info("{serviceName} service stopped", service.ServiceName);
                        return;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        ///     Stops the services if running and all dependent services.
        /// </summary>
        /// <param name="serviceNames">The services names.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="ArgumentNullException">Thrown if serviceNames is null</exception>
        public void StopServices(IEnumerable<string> serviceNames, TimeSpan timeout = default)
        {
            if (serviceNames == null)
            {
                throw new ArgumentNullException(nameof(serviceNames));
            }

            if (timeout == default)
            {
                timeout = TimeSpan.FromMinutes(3);
            }

            // Only names that GetServices finds are handled, in installed-service order and
            // ignoring case. Unknown names are skipped without error, and dependents are not
            // walked as in StartServices.
            foreach (var service in GetServices(serviceNames))
            {
                using (service)
                {
                    // Stopping an earlier entry can change a later entry's state, so the status is
                    // reloaded. An entry already Stopped takes the no-op branch.
                    service.Refresh();

                    _log.Debug("{serviceName} current state: {status}", service.ServiceName, service.Status);

                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Running:
                            _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                            _log.Info("{serviceName} service stopped", service.ServiceName);
                            break;

                        case ServiceControllerStatus.Paused:
                            _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                            _log.Info("{serviceName} service stopped", service.ServiceName);
                            break;

                        case ServiceControllerStatus.PausePending:
                            _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                            service.WaitForStatus(ServiceControllerStatus.Paused, timeout);
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                            _log.Info("{serviceName} service stopped", service.ServiceName);
                            break;

                        case ServiceControllerStatus.StartPending:
                            _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                            _log.Info("{serviceName} service stopped", service.ServiceName);
                            break;

                        case ServiceControllerStatus.Stopped:
                            break;

                        case ServiceControllerStatus.StopPending:
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                            _log.Info("{serviceName} service stopped", service.ServiceName);
                            break;

                        case ServiceControllerStatus.ContinuePending:
                            _log.Info("Stopping {serviceName} service (and all dependent services)", service.ServiceName);

                            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                            _log.Info("{serviceName} service stopped", service.ServiceName);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each installed service whose name appears in serviceNames, ignoring case.
        /// Duplicate names do not duplicate results. Contains enumerates serviceNames once per
        /// installed service, so a lazy sequence is re-run each time.
        /// </summary>
        private static IServiceController[] GetServices(IEnumerable<string> serviceNames)
        {
            if (serviceNames == null)
            {
                throw new ArgumentNullException(nameof(serviceNames));
            }

            return ServiceController.GetServices().Where(a => serviceNames.Contains(a.ServiceName, StringComparer.OrdinalIgnoreCase)).Select(a => new ServiceControllerWrapper(a)).ToArray();
        }

        /// <summary>
        /// A null name throws ArgumentNullException from GetService; otherwise the result is true
        /// exactly when a case-sensitive match exists.
        /// </summary>
        public bool IsServiceInstalled(string serviceName)
        {
            using (var service = GetService(serviceName))
            {
                return service != null;
            }
        }

        public bool EnsureServiceRunning(string serviceName)
        {
            if (!IsServiceInstalled(serviceName))
            {
                return false;
            }

            try
            {
                // Exceptions from StartService, such as a wait timeout, are logged and reported as
                // false.
                StartService(serviceName);
                // Status comes from a fresh lookup after StartService returns, so a service that
                // left Running in between yields false.
                using (var service = GetService(serviceName))
                {
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Service {serviceName} failed to start. Error {ex.Message}");
                return false;
            }
        }

        public bool EnsureServiceStopped(string serviceName)
        {
            if (!IsServiceInstalled(serviceName))
            {
                // An uninstalled service counts as stopped.
                return true;
            }

            try
            {
                StopService(serviceName);
                using (var service = GetService(serviceName))
                {
                    return service.Status == ServiceControllerStatus.Stopped;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Service {serviceName} failed to stop. Error {ex.Message}");
                return false;
            }
        }
    }
}
