/*
 * Connector manager bound to configuration record VECDISC_EXT_CONN_ID and export folder "VAM". It
 * is reached through BaseExtConnectorManager.ExecuteImportTasks<VecDiscoveryConnectorManager>. Its
 * Import runs five import rules in a fixed order with a pause after each.
 */
using System;
using MqUtilsNET;
using MqCenCore;

namespace RalmeVik
{
  class VecDiscoveryConnectorManager : BaseExtConnectorManager
  {

    public VecDiscoveryConnectorManager(MqCensusSessionCore session) :
      base(session, ConfigurationItem.RecordIDs.VECDISC_EXT_CONN_ID)
    {
    }
    protected override string DATA_EXPORT_FOLDER { get;  } = "VAM";


    public override void Import()
    {
      try
      {
        // 4 * 1000 ms = 4 seconds per rule, so the five rules add at least 5 × 4 = 20 seconds of
        // waiting.
        int msWaitBetweenImports = 4 * 1000;
        ImportManagerTool importManagerTool = new ImportManagerTool();
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E001_VECDISC_Discovery);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E007_VECDISC_Installed_Software);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E005_VECDISC_Related_Devices);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E006_VECDISC_Software);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E018_VECDISC_Certificates);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
      }
      catch (Exception ex)
      {
        // An exception in one rule skips every rule after it; the error is logged and not
        // rethrown.
        MqEventLog.LogError(ex);
      }
    }
  }
}
