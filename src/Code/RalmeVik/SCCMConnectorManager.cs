/*
 * Connector manager tied to configuration record SCCM_EXT_CONN_ID and export folder "SCCM".
 * ServiceTasksExecuter reaches it through
 * BaseExtConnectorManager.ExecuteImportTasks<SCCMConnectorManager>. Import runs seven import rules
 * in a fixed order through a single ImportManagerTool.
 */
using System;
using MqUtilsNET;
using MqCenCore;

namespace RalmeVik
{
  class SCCMConnectorManager : BaseExtConnectorManager
  {

    public SCCMConnectorManager(MqCensusSessionCore session) :
      base(session, ConfigurationItem.RecordIDs.SCCM_EXT_CONN_ID)
    {
    }
    protected override string DATA_EXPORT_FOLDER { get; } = "SCCM";

    public override void Import()
    {
      try
      {
        // 4 * 1000 ms = 4 seconds after each rule, so the full sequence adds at least 7 × 4 = 28
        // seconds of waiting.
        int msWaitBetweenImports = 4 * 1000;
        ImportManagerTool importManagerTool = new ImportManagerTool();
        
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E002_SCCM_Discovery);
        System.Threading.Thread.Sleep(msWaitBetweenImports);

        importManagerTool.Import(ImportManagerTool.ImportRuleID.E001_SCCM_Device);
        System.Threading.Thread.Sleep(msWaitBetweenImports);

        importManagerTool.Import(ImportManagerTool.ImportRuleID.E005_SCCM_Software);
        System.Threading.Thread.Sleep(msWaitBetweenImports);

        importManagerTool.Import(ImportManagerTool.ImportRuleID.E007_SCCM_Related_Devices);
        System.Threading.Thread.Sleep(msWaitBetweenImports);

        importManagerTool.Import(ImportManagerTool.ImportRuleID.E008_SCCM_Installed_Software);
        System.Threading.Thread.Sleep(msWaitBetweenImports);

        importManagerTool.Import(ImportManagerTool.ImportRuleID.E006_SCCM_Users);
        System.Threading.Thread.Sleep(msWaitBetweenImports);

        importManagerTool.Import(ImportManagerTool.ImportRuleID.E037_SCCM_AAD_Student);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
      }
      catch (Exception ex)
      {
        // An exception in any rule skips the rules after it in the sequence; the error is logged
        // and not rethrown.
        MqEventLog.LogError(ex);
      }
    }
  }
}
