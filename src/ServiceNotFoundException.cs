/*
 * Exception for a service name that was not found. The name is kept in ServiceName and quoted in
 * Message, and null is rejected.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ConfigurationApp.Utilities
{
    [ExcludeFromCodeCoverage]
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string serviceName) : base($"Service named \"{serviceName}\" not found")
        {
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
        }

        public string ServiceName { get; }
    }
}
