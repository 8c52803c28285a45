using System;
using System.Linq;
using MqUtilsNET;
using MqCenCore;

namespace RalmeVik
{
  /// <summary>
  /// Base for connectors that run an external exporter into their own data folder and then import
  /// its output. Subclasses need a public constructor taking only a session, because
  /// ExecuteImportTasks creates them by reflection.
  /// </summary>
  abstract class BaseExtConnectorManager
  {
    protected ScheduledTask _importRec = null;
    protected MqCensusSessionCore _session = null;

    public BaseExtConnectorManager(MqCensusSessionCore session, ConfigurationItem.RecordIDs configItemID)
    {
      _session = session;
      // The ScheduledTask is built from the configuration record whose ID each subclass passes in,
      // so each connector keeps its own schedule.
      _importRec = new ScheduledTask(_session.Projects.Get(VNProject.ProjTemplate.rbusvr_SysConfig), configItemID);
      _importRec.SetEnabledFromInterval();
      MqEventLog.LogInformation("BaseExtConnectorManager.BaseExtConnectorManager Connector initializing:" + configItemID, MqEventLog.EventLogLevel.RegLevel_1);
      ExtConnectorSetup setup = new ExtConnectorSetup();
      // The virtual folder name can be read here because C# runs a subclass's property
      // initializers before the base constructor.
      setup.Setup(System.IO.Path.Combine(VIZORInstallationPaths.DataExportFolder(), DATA_EXPORT_FOLDER));
    }

    public bool Enabled
    {
      get { return (_importRec.Enabled == YesNo.Values.YES_VAL); }
    }

    public abstract void Import();
    protected abstract string DATA_EXPORT_FOLDER { get; }

    //https://stackoverflow.com/questions/223925/c-sharp-equivalent-to-java-generics-extends
    public static void ExecuteImportTasks<T>(MqCensusSessionCore session) where T : BaseExtConnectorManager
    {
      try
      {
        if (session != null)
        {
          // A constructor that throws surfaces here as an exception from Activator and is logged
          // below, so that connector is skipped for this pass.
          T t = System.Activator.CreateInstance(typeof(T), new object[] { session }) as T;
          if (t.Enabled)
          {
            // The export runs first so Import reads fresh files. If the export is skipped or
            // fails, Import still runs on whatever the folder already holds.
            t.GetDataFromSource();
            t.Import();
          }
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    protected void GetDataFromSource()
    {
      try
      {
        // Exports only when the record's UseLocalConnector field equals exactly 1.
        if (_importRec != null &&
            _importRec.DtsRecord.GetFieldValueL(ConfigurationItem.DtsFields.UseLocalConnector) == 1)
        {
          MqEventLog.LogInformation("BaseExtConnectorManager.GetDataFromSource. Using local connector to retrieve data from external source.", MqEventLog.EventLogLevel.RegLevel_8);

          if (_importRec.IsTimeToRun())
          {
            // FinishRun is called only when the exporter launched without throwing, so a failed
            // launch stays due on the next pass.
            if (ExportDataFromSource())
              _importRec.FinishRun();
          }
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    protected bool ExportDataFromSource()
    {
      try
      {
        string exeFile = System.IO.Path.Combine(VIZORInstallationPaths.DataExportFolder(), DATA_EXPORT_FOLDER, ExtConnector.EXPORTER_EXE);

        VNProcess vnProcess = new VNProcess();
        vnProcess.RunCommand(exeFile, "", false, true, 0);
        // True means RunCommand returned; the exporter's own outcome is not checked.
        return true;
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        return false;
      }
    }

  }
}
