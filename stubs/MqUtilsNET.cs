// Stand-in for the product's MqUtilsNET library: the event log (EventLog.txt in the installation folder),
// processes and the service logon info file. Only the members that RalmeVik calls.
using System;
using System.Diagnostics;
using System.IO;
using MqCenCore;

namespace MqUtilsNET
{
  public static class MqEventLog
  {
    public enum EventLogLevel
    {
      RegLevel_1,
      RegLevel_8
    }

    public static void LogInformation(string message, EventLogLevel level)
    {
      Write("INFO  " + message);
    }

    public static void LogError(Exception ex)
    {
      Write("ERROR " + ex.GetType().Name + ": " + ex.Message);
    }

    public static void LogError(string message)
    {
      Write("ERROR " + message);
    }

    static void Write(string line)
    {
      File.AppendAllText(Path.Combine(VIZORInstallationPaths.Folder(), "EventLog.txt"),
                         DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
    }
  }

  public class VNProcess
  {
    public static void ChangePriority(ProcessPriorityClass priority)
    {
      Process.GetCurrentProcess().PriorityClass = priority;
    }

    public void RunCommand(string file, string args, bool hidden, bool wait, int timeout)
    {
      MqEventLog.LogInformation("VNProcess.RunCommand: " + file + " " + args, MqEventLog.EventLogLevel.RegLevel_8);
      ProcessStartInfo info = new ProcessStartInfo(file, args);
      info.UseShellExecute = false;
      using (Process process = Process.Start(info))
      {
        if (wait)
        {
          process.WaitForExit(timeout > 0 ? timeout : -1);
        }
      }
    }
  }

  public class VNLogonInfoFile
  {
    public string User { get; private set; } = "";
    public string CenSessionFile { get; private set; } = "";

    public static string GetServiceLogonInfoFile()
    {
      return Path.Combine(VIZORInstallationPaths.Folder(), "ServiceLogon.ini");
    }

    public VNLogonInfoFile(string path)
    {
      if (!File.Exists(path))
      {
        return;
      }
      foreach (string line in File.ReadAllLines(path))
      {
        string[] pair = line.Split(new[] { '=' }, 2);
        if (pair.Length == 2 && pair[0].Trim() == "User")
        {
          User = pair[1].Trim();
        }
        else if (pair.Length == 2 && pair[0].Trim() == "CenSessionFile")
        {
          CenSessionFile = Path.Combine(Path.GetDirectoryName(path), pair[1].Trim());
        }
      }
    }
  }
}
