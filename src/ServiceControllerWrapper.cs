/*
 * Adapts a ServiceController to IServiceController by forwarding every member to the wrapped
 * controller. The wrapper owns that controller and disposes it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceProcess;

namespace ConfigurationApp.Utilities
{
    [ExcludeFromCodeCoverage]
    internal class ServiceControllerWrapper : IServiceController
    {
        private readonly ServiceController _serviceController;

        public ServiceControllerWrapper(ServiceController serviceController)
        {
            // Rejecting null here lets every member dereference the controller without a check.
            _serviceController = serviceController ?? throw new ArgumentNullException(nameof(serviceController));
        }

        public void Dispose()
        {
            _serviceController?.Dispose();
        }

        public string ServiceName => _serviceController.ServiceName;

        /// <summary>
        /// ServiceController caches Status between reads; Refresh reloads it.
        /// </summary>
        public ServiceControllerStatus Status => _serviceController.Status;

        public IServiceController[] DependentServices
        {
            get
            {
                // Each read builds a new array with a fresh wrapper for each dependent service.
                return _serviceController.DependentServices.Select(a => new ServiceControllerWrapper(a)).ToArray();
            }
        }

        public void Continue()
        {
            _serviceController.Continue();
        }

        public void Refresh()
        {
            _serviceController.Refresh();
        }

        public void Start()
        {
            _serviceController.Start();
        }

        public void Stop()
        {
            _serviceController.Stop();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            _serviceController.WaitForStatus(desiredStatus, timeout);
        }
    }
}
