// Stand-in for the product's MqCenCore library. The census session is a DataSet XML file (the database of this
// stand-in) with the SysConfig, ImportRule and ViewSession tables, typed here; scheduled tasks, import rules and
// logon tokens are read from and saved to it. Product logic and outside servers (web API, OAuth2, asset
// maintenance, ...) are plain stand-ins that only log their call. Only the members that RalmeVik calls.
using System;
using System.Data;
using System.IO;
using System.Linq;
using MqUtilsNET;
using VNDBUtils;

namespace MqCenCore
{
  public static class VIZORInstallationPaths
  {
    // The installation folder: VIZOR_HOME, else the folder of the running program.
    internal static string Folder()
    {
      string home = Environment.GetEnvironmentVariable("VIZOR_HOME");
      return string.IsNullOrEmpty(home) ? Path.GetDirectoryName(typeof(VIZORInstallationPaths).Assembly.Location) : home;
    }

    public static string DataExportFolder()
    {
      return Path.Combine(Folder(), "DataExport");
    }

    public static string CommonFilesMQFolder()
    {
      return Path.Combine(Folder(), "CommonFiles");
    }
  }

  public class MqCensusSessionCore
  {
    string _file = null;
    internal DataSet Data { get; private set; }
    public VNProjects Projects { get; }
    public CensusSettings Settings { get; }
    public CensusLocations Locations { get; } = new CensusLocations();

    public MqCensusSessionCore()
    {
      Projects = new VNProjects(this);
      Settings = new CensusSettings(this);
    }

    // The key is a placeholder of the product's sign-in: this stand-in does not check it.
    public bool OpenTrustedSession(string user, string cenSessionFile, string key)
    {
      if (string.IsNullOrEmpty(user))
      {
        MqEventLog.LogError("MqCensusSessionCore.OpenTrustedSession: no service logon user");
        return false;
      }
      try
      {
        DataSet data = new DataSet("Census");
        AddTable(data, "SysConfig", "ID", typeof(int), "Enabled", typeof(int), "Interval", typeof(int),
                 "LastRun", typeof(DateTime), "RunNow", typeof(int), "UseLocalConnector", typeof(int),
                 "RefreshToken", typeof(string));
        AddTable(data, "ImportRule", "ID", typeof(int), "EntityType", typeof(string), "SourceSystem", typeof(string),
                 "Enabled", typeof(int), "TaskID", typeof(int), "LastImportCompleted", typeof(int));
        AddTable(data, "ViewSession", "ID", typeof(int), "dExpiration", typeof(DateTime));
        data.ReadXml(cenSessionFile, XmlReadMode.IgnoreSchema);
        Data = data;
        _file = cenSessionFile;
        return true;
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        return false;
      }
    }

    static void AddTable(DataSet data, string name, params object[] columns)
    {
      DataTable table = data.Tables.Add(name);
      for (int i = 0; i < columns.Length; i += 2)
      {
        table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
      }
    }

    internal void Save()
    {
      Data.WriteXml(_file);
    }

    public void CloseSession()
    {
      Data = null;
      _file = null;
    }

    public VNProject OpenProject(VNProject.ProjTemplate template)
    {
      return Projects.Get(template);
    }
  }

  public class VNProjects
  {
    MqCensusSessionCore _session;

    internal VNProjects(MqCensusSessionCore session)
    {
      _session = session;
    }

    public VNProject Get(VNProject.ProjTemplate template)
    {
      return new VNProject(_session, template);
    }
  }

  public class CensusSettings
  {
    MqCensusSessionCore _session;

    internal CensusSettings(MqCensusSessionCore session)
    {
      _session = session;
    }

    public ScheduledTask GetScheduledTask(ConfigurationItem.RecordIDs id)
    {
      return new ScheduledTask(_session.Projects.Get(VNProject.ProjTemplate.rbusvr_SysConfig), id);
    }
  }

  public class CensusLocations
  {
    public void Import()
    {
      MqEventLog.LogInformation("Locations.Import", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class VNProject
  {
    public enum ProjTemplate
    {
      rbusvr_SysConfig,
      Locations_PROJ,
      AssetTypes_PROJ,
      BringYourOwnDevice
    }

    internal MqCensusSessionCore Session { get; }
    // Only the configuration project has a table in the census file.
    internal DataTable Table { get; }
    public VNRecords Records { get; }

    internal VNProject(MqCensusSessionCore session, ProjTemplate template)
    {
      Session = session;
      Table = template == ProjTemplate.rbusvr_SysConfig ? session.Data.Tables["SysConfig"] : null;
      Records = new VNRecords(this);
    }
  }

  public class VNRecords
  {
    VNProject _project;

    internal VNRecords(VNProject project)
    {
      _project = project;
    }

    public int[] GetIDs(SQLStatementBuilder statement)
    {
      return _project.Table.Select(statement.WhereCondition).Select(row => (int)row["ID"]).ToArray();
    }
  }

  public class ConfigurationItem
  {
    public enum RecordIDs
    {
      SCCM_EXT_CONN_ID = 1,
      VECDISC_EXT_CONN_ID = 2,
      SWINV_EXT_CONN_ID = 3,
      SW_DISC_ID = 4,
      HRITACTION_ID = 5,
      DEPRECIATION_CALCULATOR_ID = 6,
      MQCEN_RECONCILE_DEV_ID = 7,
      REMOVE_SAMPLE_DATA_TASK_ID = 8
    }

    public static class DtsFields
    {
      public static readonly DtsField UseLocalConnector = new DtsField("UseLocalConnector");
      public static readonly DtsField RefreshToken = new DtsField("RefreshToken");
    }
  }

  public class YesNo
  {
    public enum Values
    {
      NO_VAL,
      YES_VAL
    }
  }

  public class DtsRecord
  {
    DataRow _row;

    internal DtsRecord(DataRow row)
    {
      _row = row;
    }

    public long GetFieldValueL(DtsField field)
    {
      return GetFieldValueL(field.Name);
    }

    internal long GetFieldValueL(string name)
    {
      return _row == null || _row[name] is DBNull ? 0 : Convert.ToInt64(_row[name]);
    }
  }

  // A SysConfig row: a configuration item with its schedule. No row: disabled.
  public class ScheduledTask
  {
    public delegate bool ExecuteTask(MqCensusSessionCore session);

    VNProject _project;
    DataRow _row;

    public ScheduledTask(VNProject project, ConfigurationItem.RecordIDs id)
    {
      _project = project;
      _row = project.Table.Select("ID = " + (int)id).FirstOrDefault();
      DtsRecord = new DtsRecord(_row);
      Enabled = DtsRecord.GetFieldValueL("Enabled") == 1 ? YesNo.Values.YES_VAL : YesNo.Values.NO_VAL;
    }

    public DtsRecord DtsRecord { get; }
    public YesNo.Values Enabled { get; set; }

    public bool RunNow
    {
      get { return DtsRecord.GetFieldValueL("RunNow") == 1; }
    }

    public void SetEnabledFromInterval()
    {
      Enabled = DtsRecord.GetFieldValueL("Interval") > 0 ? YesNo.Values.YES_VAL : YesNo.Values.NO_VAL;
    }

    public bool IsTimeToRun()
    {
      if (Enabled != YesNo.Values.YES_VAL)
      {
        return false;
      }
      return RunNow || _row["LastRun"] is DBNull ||
             ((DateTime)_row["LastRun"]).AddMinutes(DtsRecord.GetFieldValueL("Interval")) <= DateTime.Now;
    }

    public void FinishRun()
    {
      _row["LastRun"] = DateTime.Now;
      _row["RunNow"] = 0;
      _project.Session.Save();
    }

    public void ExecuteIfTimeToRun(ExecuteTask task)
    {
      if (IsTimeToRun() && task(_project.Session))
      {
        FinishRun();
      }
    }
  }

  public class ExtConnectorSetup
  {
    public void Setup(string folder)
    {
      Directory.CreateDirectory(folder);
    }
  }

  public class ImportRule
  {
    public enum ImportEntityType
    {
      Emails
    }

    public enum SourceSystemType
    {
      GSuite
    }

    MqCensusSessionCore _session;
    internal DataRow Row { get; }

    internal ImportRule(MqCensusSessionCore session, DataRow row)
    {
      _session = session;
      Row = row;
    }

    public bool Enabled
    {
      get { return Row["Enabled"] as int? == 1; }
    }

    public ScheduledTask GetScheduledTask()
    {
      if (Row["TaskID"] is DBNull)
      {
        return null;
      }
      return new ScheduledTask(_session.Projects.Get(VNProject.ProjTemplate.rbusvr_SysConfig),
                               (ConfigurationItem.RecordIDs)(int)Row["TaskID"]);
    }
  }

  public static class ImportRuleCollection
  {
    public static ImportRule GetFirst(ImportRule.ImportEntityType entity, ImportRule.SourceSystemType source,
                                      MqCensusSessionCore session)
    {
      DataRow row = session.Data.Tables["ImportRule"]
                           .Select("EntityType = '" + entity + "' AND SourceSystem = '" + source + "'")
                           .FirstOrDefault();
      return row == null ? null : new ImportRule(session, row);
    }
  }

  public class ImportManagerTool
  {
    public enum ImportRuleID
    {
      E001_SCCM_Device,
      E002_SCCM_Discovery,
      E005_SCCM_Software,
      E006_SCCM_Users,
      E007_SCCM_Related_Devices,
      E008_SCCM_Installed_Software,
      E037_SCCM_AAD_Student,
      E001_VECDISC_Discovery,
      E005_VECDISC_Related_Devices,
      E006_VECDISC_Software,
      E007_VECDISC_Installed_Software,
      E018_VECDISC_Certificates,
      E013_SWDisc_Nodes,
      E014_SWDisc_Installed_Software,
      E036_Google_Amistad_Mobile_Users
    }

    public void Import(ImportRuleID rule)
    {
      MqEventLog.LogInformation("ImportManagerTool.Import: " + rule, MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class SWInstallation
  {
    public static class DtsFields
    {
      public static readonly DtsField Asset_Type = new DtsField("Asset_Type");
    }
  }

  public class ViewSessionMgr
  {
    MqCensusSessionCore _session;

    public ViewSessionMgr(MqCensusSessionCore session)
    {
      _session = session;
    }

    public ViewSession[] Load(string where)
    {
      MqEventLog.LogInformation("ViewSessionMgr.Load: " + where, MqEventLog.EventLogLevel.RegLevel_8);
      return _session.Data.Tables["ViewSession"].Select(where).Select(row => new ViewSession(_session, row)).ToArray();
    }
  }

  public class ViewSession
  {
    public ViewSessionLogon Logon { get; }

    internal ViewSession(MqCensusSessionCore session, DataRow row)
    {
      Logon = new ViewSessionLogon(session, row);
    }
  }

  public class ViewSessionLogon
  {
    MqCensusSessionCore _session;
    DataRow _row;

    internal ViewSessionLogon(MqCensusSessionCore session, DataRow row)
    {
      _session = session;
      _row = row;
    }

    public void Remove()
    {
      MqEventLog.LogInformation("ViewSession.Logon.Remove: " + _row["ID"], MqEventLog.EventLogLevel.RegLevel_8);
      _row.Delete();
      _session.Save();
    }
  }
}
