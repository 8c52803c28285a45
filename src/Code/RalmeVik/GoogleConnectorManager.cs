/*
 * Drives the GSuite email integration for one service pass. The constructor looks up the first
 * Emails/GSuite import rule and caches its Enabled flag; with no rule found, IsEnabled stays
 * false. ServiceTasksExecuter.SyncGoogle checks IsEnabled, then calls Sync and then Import.
 */
using System;
using MqUtilsNET;
using MqCenCore;

namespace RalmeVik
{
  class GoogleConnectorManager
  {
    bool _enabled = false;
    MqCensusSessionCore _session = null;
    ImportRule _gIntegr = null;

    public GoogleConnectorManager(MqCensusSessionCore session)
    {
      _session = session;

      _gIntegr = ImportRuleCollection.GetFirst(ImportRule.ImportEntityType.Emails,
                                                ImportRule.SourceSystemType.GSuite,
                                                session);
      if (_gIntegr != null)
      {
        _enabled = _gIntegr.Enabled;
      }

      MqEventLog.LogInformation("GSuiteConnector.IsEnabled: " + _enabled.ToString(), MqEventLog.EventLogLevel.RegLevel_1);
    }


    public bool IsEnabled
    {
      get { return _enabled; }
    }


    public void Import()
    {
      try
      {
        ImportManagerTool importManagerTool = new ImportManagerTool();
        // Pauses four seconds before the single import rule runs; an exception from either step is
        // logged and not rethrown.
        System.Threading.Thread.Sleep(4000);
        importManagerTool.Import(ImportManagerTool.ImportRuleID.E036_Google_Amistad_Mobile_Users);

      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    /// <summary>
    /// Depends on _gIntegr being non-null, which holds whenever IsEnabled is true, because _enabled
    /// is only set from a rule that was found.
    /// </summary>
    public void Sync()
    {
      ScheduledTask task = _gIntegr.GetScheduledTask();
      if (task != null)
      {
        bool mustRun = task.IsTimeToRun();

        //no hasta que el import se complete
        if(!mustRun)
        {
          RecordImporter.ImportContinuation importCont = new RecordImporter.ImportContinuation(_gIntegr);
          // A run that is not due is still forced when the previous import did not complete, so
          // the web API sync runs again on the next pass.
          if(!importCont.LastImportCompleted())
          {
            mustRun = true;
          }
        }

        if (mustRun)
        {
          VIZORWebAPIClient vwebClient = new VIZORWebAPIClient(_session);
          vwebClient.SyncGoogle(false);
          // Sync has no try block, so an exception from SyncGoogle skips FinishRun and reaches the
          // caller's handler.
          task.FinishRun();
        }
      }

    }
  }
}
