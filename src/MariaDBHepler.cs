/*
 * Finds a MariaDB bin folder under Program Files that holds mysqldump.exe and runs a shell command
 * with that folder as working directory, feeding the command through standard input. It also holds
 * fixed backup folder paths under common application data, a list of special characters and a
 * helper that splits semicolon-separated names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ConfigurationApp.Utilities
{
  public static class MariaDBHepler
  {
    public const string MySqlDumpExe = "mysqldump.exe";
    public const string NanoDropOneData = "NanoDropOneData";
    public static readonly List<string> ApecialCharacterList = new List<string>()
        {
            "^",
            ",",
            "(",
            ")",
            "{",
            "}",
            ";",
            "'",
            "`",
            "~",
            "&",
            "!",
            "@",
            "$",
            "+",
            "|",
            " ",
            "*","#","-"
        };

    public static IList<string> ToStringList(this string semicolonNames)
    {
      // Empty parts are kept: "a;;b" gives "a", "", "b", and a string with no semicolon gives a
      // one-item list.
      return semicolonNames.Split(new char[] { ';' }).ToList();
    }

    public static string GetMariaDBBinPath()
    {
      var programPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
      // Folders whose name starts with MariaDB, in any case, are tried in descending text order,
      // so "MariaDB 10.5" comes before "MariaDB 10.11".
      var mariaDBDirectories = new DirectoryInfo(programPath).GetDirectories().Where(t => t.Name.IndexOf("MariaDB", StringComparison.CurrentCultureIgnoreCase) == 0).OrderByDescending(t => t.Name).ToArray();

      for (var i = 0; i < mariaDBDirectories.Length; i++)
      {
        var installPath = Path.Combine(programPath, mariaDBDirectories[i].Name, "bin", MySqlDumpExe);
        if (File.Exists(installPath))
        {
          return Path.GetDirectoryName(installPath);
        }
      }
      // An empty string means no candidate folder held mysqldump.exe; ExecCommand treats it as an
      // error.
      return string.Empty;
    }

    public static void ExecCommand(string command, string fileName = "cmd.exe", string runAs = "RunAs")
    {
      // The bin folder is looked up again on each call.
      var binaryPath = GetMariaDBBinPath();
      if (string.IsNullOrEmpty(binaryPath))
      {
        throw new Exception(
            "Can not find the execution tool mysqldump.exe. It should be find in bin directory under the MariaDB installation path");
      }

      Process process = null;
      try
      {
        process = new Process
        {
          StartInfo = {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = false,
                        FileName = fileName,
                        WorkingDirectory = binaryPath,
                        Verb = runAs
                    }
        };
        process.Start();
        // The command goes to the shell's standard input, and closing the input afterwards lets
        // the shell reach end of input and exit, so WaitForExit can return.
        process.StandardInput.WriteLine(command);
        process.StandardInput.AutoFlush = true;
        process.StandardInput.Close();
        // The redirected output is read to its end so a long output cannot fill the pipe and
        // block the child.
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
      }
      finally
      {
        process?.Close();
        process?.Dispose();
      }
    }

    public static string NDOBackupFolderPath = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
      "Brimerel Scientific", "NanoDrop One", "Backup", "MariaDB");

    public static string BackupFolderPath = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
      "Brimerel Scientific", "UVNN Products", "Backup", "MariaDB");
  }
}
