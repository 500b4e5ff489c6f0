/*
 * Exception that reports which services could not be found, keeping the list of names for callers
 * to inspect.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ConfigurationApp.Utilities
{
    [ExcludeFromCodeCoverage]
    public class ServicesNotFoundException : System.Exception
    {
        public ServicesNotFoundException(IReadOnlyCollection<string> serviceNames)
            : base($@"The following services were not found:{System.Environment.NewLine}	{string.Join($"{System.Environment.NewLine}	", serviceNames)}")
        {
            ServiceNames = serviceNames;
        }

        public IEnumerable<string> ServiceNames { get; }
    }
}
