// Stand-in for the product's RecordImporter library: the importers only log their call; ImportContinuation
// reads the import rule's LastImportCompleted from the census file.
using MqCenCore;
using MqUtilsNET;

namespace RecordImporter
{
  public class ImportContinuation
  {
    ImportRule _rule;

    public ImportContinuation(ImportRule rule)
    {
      _rule = rule;
    }

    public bool LastImportCompleted()
    {
      return _rule.Row["LastImportCompleted"] as int? == 1;
    }
  }

  public class MSGraphImporter
  {
    public void ImportUsers()
    {
      MqEventLog.LogInformation("MSGraphImporter.ImportUsers", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class PowerSchoolConnector
  {
    public void ImportUsers(MqCensusSessionCore session)
    {
      MqEventLog.LogInformation("PowerSchoolConnector.ImportUsers", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class ExcelImporter
  {
    public ExcelImporter(MqCensusSessionCore session)
    {
    }

    public void ImportUsers()
    {
      MqEventLog.LogInformation("ExcelImporter.ImportUsers", MqEventLog.EventLogLevel.RegLevel_1);
    }

    public void ImportAssets()
    {
      MqEventLog.LogInformation("ExcelImporter.ImportAssets", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }
}
