/*
 * Wraps System.Diagnostics.Process to run an executable and collect its output, stop processes by
 * name, and wait for processes by name to exit. Public methods forward to private overloads,
 * supplying an infinite timeout for Execute and 30 seconds for Kill. Execute reads standard output
 * and standard error asynchronously into one queue in arrival order and returns it once both
 * streams end. A timeout or a nonzero exit code is logged, not thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using ConfigurationApp.Utilities.Logging;
using Process = System.Diagnostics.Process;

namespace ConfigurationApp.Utilities
{
  [ExcludeFromCodeCoverage]

  //exclude from unit testing.
  public class ProcessHelpers : IProcessHelpers
  {
    private readonly ILog _log = LogProvider.GetCurrentClassLogger();

    public IEnumerable<string> Execute(string executablePath, params string[] parameters)
    {
      return Execute(executablePath, Timeout.Infinite, parameters);
    }

    public void Kill(params string[] processNames)
    {
      Kill(TimeSpan.FromSeconds(30), processNames);
    }

    public void WaitForExit(string processName, TimeSpan timeout)
    {
      WaitForExit(processName, (int)timeout.TotalMilliseconds);
    }
    
    private IEnumerable<string> Execute(string executablePath, int timeout, params string[] parameters)
    {
      if (executablePath == null)
      {
        throw new ArgumentNullException(nameof(executablePath));
      }

      if (parameters == null)
      {
        throw new ArgumentNullException(nameof(parameters));
      }

      // A concurrent queue, because both event handlers can run at the same time on different
      // threads.
      var output = new ConcurrentQueue<string>();

      using (var errorComplete = new AutoResetEvent(false))
      using (var outputComplete = new AutoResetEvent(false))
      using (var process = new Process
      {
        StartInfo =
          {
            Arguments = string.Join(" ", parameters.Select(QuoteArgument)),
            CreateNoWindow = true,
            FileName = executablePath,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
          }
      })
      {
        process.ErrorDataReceived += (o, args) =>
        {
          if (args.Data == null)
          {
            errorComplete.Set();
          }
          else
          {
            // Braces are doubled so the logger prints the line literally instead of reading {name}
            // as a template placeholder.
            _log.Error(args.Data.Replace("{", "{{").Replace("}", "}}"));
            output.Enqueue(args.Data);
          }
        };
        process.OutputDataReceived += (o, args) =>
        {
          if (args.Data == null)
          {
            outputComplete.Set();
          }
          else
          {
            _log.Trace(args.Data.Replace("{", "{{").Replace("}", "}}"));
            output.Enqueue(args.Data);
          }
        };

        _log.Trace("Starting {process} {arguments}", QuoteArgument(process.StartInfo.FileName), process.StartInfo.Arguments);
        if (!process.Start())
        {
          _log.Error("Unable to start " + QuoteArgument(process.StartInfo.FileName) + " " + process.StartInfo.Arguments);
        }

        process.BeginErrorReadLine();
        process.BeginOutputReadLine();

        if (timeout == Timeout.Infinite)
        {
          process.WaitForExit();
        }
        else if (!process.WaitForExit(timeout))
        {
          _log.Error($"{QuoteArgument(process.StartInfo.FileName)} {process.StartInfo.Arguments} did not complete within {TimeSpan.FromMilliseconds(timeout)}");
          // Killing the process closes its streams, so the wait below can still finish after a
          // timeout.
          process.Kill();
        }

        // Waits until both streams have signalled their end, so no late line is missing from the
        // returned queue.
        WaitHandle.WaitAll(new WaitHandle[] { errorComplete, outputComplete });

        process.CancelOutputRead();
        process.CancelErrorRead();

        // A nonzero exit code is only logged; the caller gets the collected lines either way and
        // cannot see the code.
        if (process.ExitCode != 0)
        {
          _log.Error($"Failure running {QuoteArgument(process.StartInfo.FileName)} {process.StartInfo.Arguments} {process.ExitCode}");
        }
        else
        {
          _log.Trace("{process} {arguments} exited with success", QuoteArgument(process.StartInfo.FileName), process.StartInfo.Arguments);
        }
      }

      return output;
    }

    private void Kill(TimeSpan timeout, params string[] processNames)
    {
      foreach (var processName in processNames)
      {
        foreach (var process in Process.GetProcessesByName(processName))
        {
          using (process)
          {
            if (process == null)
            {
              continue;
            }

            _log.Debug("Stopping process \"{name}\" (Id={id})", process.ProcessName, process.Id);

            // CloseMainWindow asks the process to close through its main window; when it returns
            // false, for example with no main window, the process is killed instead.
            if (!process.CloseMainWindow())
            {
              process.Kill();
            }

            _log.Debug("Waiting {timeout} for process \"{name}\" (Id={id}) to exit", timeout, process.ProcessName, process.Id);

            process.WaitForExit((int)timeout.TotalMilliseconds);

            _log.Debug("Process exited");
          }
        }
      }
    }

    private static string QuoteArgument(string arg)
    {
      // Arguments already wrapped in double or single quotes are left alone; others are wrapped in
      // double quotes only when they contain a space or a single quote, e.g. C:\Program Files\x
      // becomes "C:\Program Files\x".
      if (arg.StartsWith("\"", StringComparison.Ordinal) && arg.EndsWith("\"", StringComparison.Ordinal))
      {
        return arg;
      }

      if (arg.StartsWith("\'", StringComparison.Ordinal) && arg.EndsWith("\'", StringComparison.Ordinal))
      {
        return arg;
      }

      if (!(arg.Contains(" ") || arg.Contains("'")))
      {
        return arg;
      }

      return "\"" + arg + "\"";
    }

    private void WaitForExit(string processName, int timeout = Timeout.Infinite)
    {
      foreach (var process in Process.GetProcessesByName(processName))
      {
        using (process)
        {
          if (process == null)
          {
            continue;
          }

          _log.Debug("Waiting {timeout} for process \"{name}\" (Id={id}) to exit", TimeSpan.FromMilliseconds(timeout), process.ProcessName, process.Id);

          // A process still running after the timeout is only logged, and the loop moves on to the
          // next one.
          if (!process.WaitForExit(timeout))
          {
            _log.Error($"{processName} did not exit within {TimeSpan.FromMilliseconds(timeout)}");
          }
          else
          {
            _log.Debug("Process exited");
          }
        }
      }
    }
  }
}
