using System.Collections.Generic;

namespace ConfigurationApp.Utilities
{
  /// <summary>
  /// Methods to aid in process operations.
  /// </summary>
  public interface IProcessHelpers
  {
    /// <summary>
    /// Calls a process with the specified parameters.
    /// </summary>
    /// <param name="executablePath">
    /// Path to the executable.
    /// </param>
    /// <param name="parameters">
    /// Parameters passed to the executable.
    /// </param>
    /// <returns>
    /// Collection of strings representing the lines from the standard output
    /// and standard error console streams of the process.
    /// </returns>
    IEnumerable<string> Execute(string executablePath, params string[] parameters);

    /// <summary>
    /// Kill the process(es) with the specified process name.
    /// </summary>
    /// <param name="processName">
    /// The name of the process to kill.
    /// </param>
    void Kill(params string[] processName);
    
    /// <summary>
    /// Blocks thread while the process is running and the timeout has
    /// not been surpassed.
    /// </summary>
    /// <param name="processName"></param>
    void WaitForExit(string processName, System.TimeSpan timeout);
  }
}
