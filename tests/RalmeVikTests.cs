/*
 * Each test builds a throwaway installation folder, points VIZOR_HOME at it, and writes a logon
 * file and a census XML of chosen rows. It then runs one or more cycles of
 * ServiceTasksExecuter.ExecuteAll and checks the event log and the saved census for which steps
 * ran, in what order and how often. Cycles in the same folder share one growing log and census, so
 * a later cycle sees the schedule state the earlier one saved. Two tests instead start the built
 * RalmeVik.exe under mono-service and installutil.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using RalmeVik;
using Xunit;

// The tests share the VIZOR_HOME variable: none runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalmeVik.Tests
{
  public class RalmeVikTests
  {
    /// <summary>
    /// The current test's installation folder; a second NewHome in one test replaces it, so that
    /// test goes on with a fresh log and census.
    /// </summary>
    string _home;

    // A new installation folder with a service logon file (unless told otherwise) and a census file of these rows.
    void NewHome(string rows, bool logonFile = true)
    {
      // A GUID in the name gives every call its own folder, so lines logged by an earlier test or
      // case are never counted.
      _home = Path.Combine(Path.GetTempPath(), "ralmevik-" + Guid.NewGuid());
      Directory.CreateDirectory(_home);
      if (logonFile)
      {
        // The census path is relative: VNLogonInfoFile joins it to this file's folder, giving the
        // Census.xml written below.
        File.WriteAllText(Path.Combine(_home, "ServiceLogon.ini"), "User=Test\nCenSessionFile=Census.xml\n");
      }
      // The root matches the DataSet name; rows are read into the typed tables with IgnoreSchema,
      // so elements that are not one of their columns are dropped.
      File.WriteAllText(Path.Combine(_home, "Census.xml"), "<Census>" + rows + "</Census>");
      // The variable is process-wide and steers the log, logon file and program folders here,
      // which is why tests must not run in parallel.
      Environment.SetEnvironmentVariable("VIZOR_HOME", _home);
    }

    /// <summary>
    /// Fields left out stay DBNull, which the stub's DtsRecord reads as 0; Task(8,
    /// "&lt;RunNow&gt;1&lt;/RunNow&gt;") is task 8 with RunNow 1, Interval 0 and no LastRun.
    /// </summary>
    static string Task(int id, string fields)
    {
      return "<SysConfig><ID>" + id + "</ID>" + fields + "</SysConfig>";
    }

    // A program that appends a line to a marker file each time it runs; gives the marker's path.
    string Program(string folder, string name)
    {
      string dir = Path.Combine(_home, folder);
      Directory.CreateDirectory(dir);
      string marker = Path.Combine(dir, name + ".ran");
      // A shell script under an .exe name; Process.Start with UseShellExecute false can start it
      // once chmod has made it executable.
      File.WriteAllText(Path.Combine(dir, name), "#!/bin/sh\necho ran >> '" + marker + "'\n");
      Run("chmod", "+x " + Path.Combine(dir, name));
      return marker;
    }

    static int Runs(string marker)
    {
      // No marker file means the program never ran, so 0.
      return File.Exists(marker) ? File.ReadAllLines(marker).Length : 0;
    }

    string Cycle()
    {
      // The log file is appended to, never cleared, so the text returned after a second cycle
      // holds the lines of both cycles.
      new ServiceTasksExecuter().ExecuteAll();
      return File.ReadAllText(Path.Combine(_home, "EventLog.txt"));
    }

    string Census
    {
      // Lets a test read what a cycle saved, or edit the census between cycles.
      get { return File.ReadAllText(Path.Combine(_home, "Census.xml")); }
      set { File.WriteAllText(Path.Combine(_home, "Census.xml"), value); }
    }

    static int Count(string log, string text)
    {
      // Escaping makes text with brackets or dots match literally.
      return Regex.Matches(log, Regex.Escape(text)).Count;
    }

    // Started in the folder of the built RalmeVik.exe, which installutil takes by a relative path.
    static ProcessStartInfo StartInfo(string file, string args)
    {
      ProcessStartInfo info = new ProcessStartInfo(file, args);
      info.UseShellExecute = false;
      // The built RalmeVik.exe lies in the test's base directory, so relative names like
      // "RalmeVik.exe" resolve there.
      info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
      return info;
    }

    static string Run(string file, string args)
    {
      ProcessStartInfo info = StartInfo(file, args);
      info.RedirectStandardOutput = true;
      using (Process process = Process.Start(info))
      {
        // Output is read to the end before WaitForExit, so a full pipe cannot block the child
        // while the test waits for it.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, output);
        return output;
      }
    }

    // mono-service handles SIGTERM once OnStart has returned: the signal's bit (15) in the process's caught mask.
    static bool CatchesSigterm(int pid)
    {
      string mask = File.ReadAllLines("/proc/" + pid + "/status").First(line => line.StartsWith("SigCgt:"));
      // SigCgt is a hex mask in which signal n is bit n-1: SIGTERM, 15, is 1 << 14 = 0x4000.
      return (Convert.ToUInt64(mask.Substring(7).Trim(), 16) & (1UL << 14)) != 0;
    }

    [Fact]
    public void ServiceStartsAndStopsUnderMonoService()
    {
      NewHome("");
      // --no-daemon keeps the service in the foreground as a child whose stderr can be read; the
      // lock file lives in the test folder.
      ProcessStartInfo info = StartInfo("mono-service", "--no-daemon -l:" + Path.Combine(_home, "service.lock") + " RalmeVik.exe");
      info.RedirectStandardError = true;
      string states;
      using (Process service = Process.Start(info))
      {
        // Polls for up to 300 x 100 ms = 30 s; a SIGTERM sent before the handler is in place would
        // end the process without the stop states.
        for (int i = 0; i < 300 && !CatchesSigterm(service.Id); i++)
        {
          Thread.Sleep(100);
        }
        Run("kill", "-TERM " + service.Id);
        // Stderr is read to the end before waiting, so all four status lines are captured.
        states = service.StandardError.ReadToEnd();
        service.WaitForExit();
      }
      Assert.Equal("SetServiceStatus: SERVICE_START_PENDING\nSetServiceStatus: SERVICE_RUNNING\n" +
                   "SetServiceStatus: SERVICE_STOP_PENDING\nSetServiceStatus: SERVICE_STOPPED\n", states);
    }

    [Fact]
    public void InstallutilRunsTheProjectInstaller()
    {
      Assert.Contains("OnAfterInstall", Run("mono", "/usr/lib/mono/4.5/installutil.exe RalmeVik.exe"));
      Assert.Contains("OnAfterUninstall", Run("mono", "/usr/lib/mono/4.5/installutil.exe /u RalmeVik.exe"));
    }

    [Fact]
    public void WithoutLogonFileNoSessionStepRunsAndTheCycleEnds()
    {
      // Without the logon file the user is empty, so opening the session fails; RunNow on task 8
      // shows that even a due session step is skipped.
      NewHome(Task(8, "<RunNow>1</RunNow>"), logonFile: false);
      string log = Cycle();
      Assert.Contains("ApplicationSetup.Setup", log);
      Assert.DoesNotContain("MSGraphImporter.ImportUsers", log);
      Assert.DoesNotContain("Locations.Import", log);
      Assert.DoesNotContain("SampleData.Remove", log);
      Assert.Contains("End RalmeVik.ExecuteAll", log);
    }

    [Fact]
    public void LocalConnectorExportsWhenDueThenImportsItsRulesInOrder()
    {
      // Task 3 has no LastRun, so it is due at once; task 1 has interval 0, and the test expects
      // no SCCM step from it.
      NewHome(Task(3, "<Interval>60</Interval><UseLocalConnector>1</UseLocalConnector>") +
              Task(1, "<Interval>0</Interval><UseLocalConnector>1</UseLocalConnector>"));
      string marker = Program("DataExport/Solarwinds", "VNExtConnector.exe");
      string log = Cycle();
      Assert.Equal(1, Runs(marker));
      // LastRun appears only once a run has been finished and the census saved.
      Assert.Contains("<LastRun>", Census);
      int export = log.IndexOf("VNProcess.RunCommand"), nodes = log.IndexOf("E013_SWDisc_Nodes");
      Assert.True(export >= 0 && export < nodes && nodes < log.IndexOf("E014_SWDisc_Installed_Software"));
      // Mentions of the SCCM_EXT_CONN_ID name itself are removed first, so only an SCCM import or
      // step fails the check.
      Assert.DoesNotContain("SCCM_", log.Replace("SCCM_EXT_CONN_ID", ""));

      // The 60-minute interval has not passed, so the export does not run again, yet the imports
      // do: two E014 lines across both cycles.
      log = Cycle();
      Assert.Equal(1, Runs(marker));
      Assert.Equal(2, Count(log, "E014_SWDisc_Installed_Software"));
    }

    [Fact]
    public void GoogleSyncsWhenDueOrWhileItsLastImportIsIncomplete()
    {
      // The GSuite email rule points at task 9 through TaskID and says its last import completed.
      NewHome(Task(9, "<Enabled>1</Enabled><Interval>60</Interval>") +
              "<ImportRule><ID>1</ID><EntityType>Emails</EntityType><SourceSystem>GSuite</SourceSystem>" +
              "<Enabled>1</Enabled><TaskID>9</TaskID><LastImportCompleted>1</LastImportCompleted></ImportRule>");
      string log = Cycle();
      Assert.Equal(1, Count(log, "VIZORWebAPIClient.SyncGoogle"));
      Assert.Contains("<LastRun>", Census);
      int sync = log.IndexOf("SyncGoogle"), import = log.IndexOf("E036_Google_Amistad_Mobile_Users");
      Assert.True(sync < import && import < log.IndexOf("VIZORWebAPIClient.ExecutePendingActions"));

      // Second cycle: not due and the import is complete, so the shared log still holds one sync.
      Assert.Equal(1, Count(Cycle(), "VIZORWebAPIClient.SyncGoogle"));
      // Marking the import incomplete makes the third cycle sync although the interval has not
      // passed.
      Census = Census.Replace("<LastImportCompleted>1<", "<LastImportCompleted>0<");
      Assert.Equal(2, Count(Cycle(), "VIZORWebAPIClient.SyncGoogle"));
    }

    [Fact]
    public void SoftwareDiscoveryAndHritActionsRunOncePerInterval()
    {
      // Neither row has an Enabled field; both have only Interval 60.
      NewHome(Task(4, "<Interval>60</Interval>") + Task(5, "<Interval>60</Interval>"));
      string marker = Program("CommonFiles", "MqSWDisc.exe");
      Assert.Equal(1, Count(Cycle(), "MqHRITActionExec.ExecuteActions"));
      Assert.Equal(1, Runs(marker));

      // Over both cycles' log the count stays 1, so nothing reruns within the interval.
      Assert.Equal(1, Count(Cycle(), "MqHRITActionExec.ExecuteActions"));
      Assert.Equal(1, Runs(marker));

      // Without MqSWDisc.exe its error is logged and the later steps still run.
      NewHome(Task(4, "<Interval>60</Interval>") + Task(5, "<Interval>60</Interval>"));
      string log = Cycle();
      Assert.Contains("MqHRITActionExec.ExecuteActions", log);
      Assert.Contains("End RalmeVik.ExecuteAll", log);
    }

    [Fact]
    public void ReconcileAndDepreciationRunWhenDueAndNotWhenDisabled()
    {
      NewHome(Task(6, "<Enabled>1</Enabled>") + Task(7, "<Enabled>1</Enabled><Interval>60</Interval>"));
      string log = Cycle();
      // The filter text is what SQLStatementBuilder.AddCondition_IsNotNull builds for Asset_Type.
      Assert.Contains("ReconcileWithAssetInstances([Asset_Type] IS NOT NULL)", log);
      Assert.Contains("DepreciationCalculator.Calculate", log);

      NewHome(Task(6, "<Enabled>0</Enabled>") + Task(7, "<Enabled>0</Enabled><Interval>60</Interval>"));
      log = Cycle();
      Assert.DoesNotContain("ReconcileWithAssetInstances", log);
      Assert.DoesNotContain("DepreciationCalculator.Calculate", log);
    }

    [Fact]
    public void SampleDataIsRemovedOnceWhenRunNowIsSet()
    {
      NewHome(Task(8, "<RunNow>1</RunNow>"));
      Assert.Equal(1, Count(Cycle(), "SampleData.Remove"));
      // After the run RunNow is saved as 0, so the second cycle adds no removal and the total
      // stays 1.
      Assert.Contains("<RunNow>0</RunNow>", Census);
      Assert.Equal(1, Count(Cycle(), "SampleData.Remove"));
    }

    [Fact]
    public void ExpiredLogonTokensAreRemoved()
    {
      // Row 1 expired, row 2 expires far ahead, row 3 has no expiration; a null never satisfies a
      // less-than condition, so only row 1 goes.
      NewHome("<ViewSession><ID>1</ID><dExpiration>2020-01-01T00:00:00</dExpiration></ViewSession>" +
              "<ViewSession><ID>2</ID><dExpiration>2999-01-01T00:00:00</dExpiration></ViewSession>" +
              "<ViewSession><ID>3</ID></ViewSession>");
      Cycle();
      Assert.DoesNotContain("<ID>1</ID>", Census);
      Assert.Contains("<ID>2</ID>", Census);
      Assert.Contains("<ID>3</ID>", Census);
    }

    [Fact]
    public void OnlyItemsWithRefreshTokenGetTheirTokenRefreshed()
    {
      // Task 2's RefreshToken stays DBNull, so an IS NOT NULL condition leaves it out.
      NewHome(Task(1, "<RefreshToken>token</RefreshToken>") + Task(2, ""));
      string log = Cycle();
      Assert.Contains("Oauth2 token refresh: 1", log);
      Assert.DoesNotContain("Oauth2 token refresh: 2", log);
    }
  }
}
