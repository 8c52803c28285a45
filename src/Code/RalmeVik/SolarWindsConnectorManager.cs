/*
 * Connector manager bound to configuration record SWINV_EXT_CONN_ID and export folder
 * "Solarwinds". Its Import runs two import rules, nodes then installed software, pausing after
 * each.
 */
using System;
using MqUtilsNET;
using MqCenCore;

namespace RalmeVik
{
  class SolarWindsConnectorManager : BaseExtConnectorManager
  {

    public SolarWindsConnectorManager(MqCensusSessionCore session) :
      base(session, ConfigurationItem.RecordIDs.SWINV_EXT_CONN_ID)
    {
    }
    protected override string DATA_EXPORT_FOLDER { get; } = "Solarwinds";

    public override void Import()
    {
      try
      {
        // 4 * 1000 ms = 4 seconds per rule, so at least 2 × 4 = 8 seconds in total.
        int msWaitBetweenImports = 4 * 1000;
        ImportManagerTool importManagerTool = new ImportManagerTool();
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E013_SWDisc_Nodes);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E014_SWDisc_Installed_Software);
        System.Threading.Thread.Sleep(msWaitBetweenImports);
      }
      catch (Exception ex)
      {
        // An exception in the first rule skips the second, and it is only logged.
        MqEventLog.LogError(ex);
      }
    }
  }

}
