/*
 * Runs one full pass of the service's scheduled work for each timer tick. ExecuteAll blocks
 * reentry with a static flag and runs application setup. It then opens a trusted session from the
 * service logon file. Only if that session opens does it run, in order: expired logon cleanup,
 * user and asset imports, three connector managers, Google sync, asset maintenance, money
 * transactions, the location import, sample data removal, two scheduled tasks, web view generation
 * and OAuth2 token handling. Each private helper logs its own exceptions, so later steps still
 * run; an exception from an inline call ends the pass at the outer handler.
 */
using MqCenCore;
using MqHRITActionExec;
using MqUtilsNET;
using RecordImporter;
using System;
using System.Collections.Generic;
using System.Configuration;
using VNDBUtils;

namespace RalmeVik
{
  class ServiceTasksExecuter
  {
    /// <summary>
    /// The flag is static because each timer tick creates a new instance. It is set on entry and
    /// cleared at the end of the pass or in the catch; while it is set, calls only log and return.
    /// </summary>
    static bool _isRunning = false;

    public void ExecuteAll()
    {
      try
      {
        if (!_isRunning)
        {
          _isRunning = true;
          MqEventLog.LogInformation("Start RalmeVik.ExecuteAll",MqUtilsNET.MqEventLog.EventLogLevel.RegLevel_8);

          // Runs before the session is opened, whether or not the trusted session later succeeds.
          RunApplicationSetupTasks();
          MqCensusSessionCore session = new MqCensusSessionCore();
          VNLogonInfoFile serviceLogonFile = new VNLogonInfoFile(VNLogonInfoFile.GetServiceLogonInfoFile());
          // The key comes from the TrustedSessionKey app setting. When OpenTrustedSession returns
          // false, every step inside is skipped, but CloseSession still runs.
          if (session.OpenTrustedSession(serviceLogonFile.User,
                                         serviceLogonFile.CenSessionFile,
                                         ConfigurationManager.AppSettings["TrustedSessionKey"]))
          {
            RemoveExpiredLogonTokens(session); //no se ha hecho ningun call cuando el servicio inica, hay que inicializar el cache
            
            //Importaciones
            ImportAzureADUsers(session);
            ImportPowerSchoolUsers(session);
            ImportExcelUsers(session);
            ImportExcelAssets(session);

            // These calls have no local try block, so an exception escaping ExecuteImportTasks
            // skips the rest of the pass.
            BaseExtConnectorManager.ExecuteImportTasks<SCCMConnectorManager>(session);
            BaseExtConnectorManager.ExecuteImportTasks<VecDiscoveryConnectorManager>(session);
            BaseExtConnectorManager.ExecuteImportTasks<SolarWindsConnectorManager>(session);

            SyncGoogle(session);
            SyncMs(session);
            AssetsMaintenance(session);
            CrossProjectTasks(session);

            session.Projects.Get(VNProject.ProjTemplate.Locations_PROJ);
            session.Locations.Import();

            RemoveSampleData(session);

            VNProject configProj = session.Projects.Get(VNProject.ProjTemplate.rbusvr_SysConfig);

            // Both tasks are read from configuration records in the system configuration project.
            // Each calls SetEnabledFromInterval before ExecuteIfTimeToRun, which receives the
            // matching handler below as an ExecuteTask delegate.
            ScheduledTask tskSWDisc = new ScheduledTask(configProj, ConfigurationItem.RecordIDs.SW_DISC_ID);
            tskSWDisc.SetEnabledFromInterval();
            tskSWDisc.ExecuteIfTimeToRun(new ScheduledTask.ExecuteTask(ExecuteSWDisc));

            ScheduledTask tskHritAction = new ScheduledTask(configProj, ConfigurationItem.RecordIDs.HRITACTION_ID);
            tskHritAction.SetEnabledFromInterval();
            tskHritAction.ExecuteIfTimeToRun(new ScheduledTask.ExecuteTask(ExecuteActions));

            WebViewGenerator genHrit = new WebViewGenerator(session);
            genHrit.GeneratePending();

            RefreshOauth2Token(session);
          }

          // Reached whether or not the trusted session opened.
          session.CloseSession();
          _isRunning = false;
          MqEventLog.LogInformation("End RalmeVik.ExecuteAll",MqUtilsNET.MqEventLog.EventLogLevel.RegLevel_8);
        }
        else
        {
          MqEventLog.LogInformation("RalmeVik - Not running this time since it's already running", MqUtilsNET.MqEventLog.EventLogLevel.RegLevel_8);
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        // Clearing the flag here lets the next tick start a fresh pass after a failure.
        _isRunning = false;
      }
    }

    private void SyncMs(MqCensusSessionCore session)
    {
      try
      {
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex.Message);
      }
    }

    /// <summary>
    /// Selects the IDs of configuration records whose RefreshToken is not null and constructs an
    /// Oauth2 with the session for each one. Because a single try wraps the loop, an exception on
    /// one ID skips the rest.
    /// </summary>
    private void RefreshOauth2Token(MqCensusSessionCore session)
    {
      try
      {
        SQLStatementBuilder stBuilder = new SQLStatementBuilder();
        stBuilder.AddCondition_IsNotNull(ConfigurationItem.DtsFields.RefreshToken);

        VNProject configProj = session.Projects.Get(VNProject.ProjTemplate.rbusvr_SysConfig);
        int[] ids = configProj.Records.GetIDs(stBuilder);

        // A null or empty ID array skips the loop.
        if (ids != null && ids.Length > 0)
        {
          foreach (int confItemID in ids)
          { 
            Oauth2 oauth2 = new Oauth2(confItemID, session);
          }
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }


    private void RunApplicationSetupTasks()
    {
      try
      {
        ApplicationSetup appSetup = new ApplicationSetup();
        SetupParams pars = new SetupParams();
        // Sets ExecutedFromDailyTask = true on the setup parameters. A setup exception is logged,
        // and the pass goes on to open the session.
        pars.ExecutedFromDailyTask = true;
        appSetup.Setup(pars);
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }

    }

    private void ImportAzureADUsers(MqCensusSessionCore session)
    {
      try
      {
        // The session argument is not passed on; MSGraphImporter is built with no arguments.
        MSGraphImporter azureADImporter = new MSGraphImporter();
        azureADImporter.ImportUsers();
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    //ImportRules.A002_PowerSchool_Users
    private void ImportPowerSchoolUsers(MqCensusSessionCore session)
    {
      try
      {
        PowerSchoolConnector psConnector = new PowerSchoolConnector();
        psConnector.ImportUsers(session);
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    //ImportRules.E031_Excel_Upload
    private void ImportExcelUsers(MqCensusSessionCore session)
    {
      try
      {
        ExcelImporter excelImports = new ExcelImporter(session);
        excelImports.ImportUsers();
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    //ImportRules.E031_Excel_Upload
    private void ImportExcelAssets(MqCensusSessionCore session)
    {
      try
      {
        // A separate ExcelImporter is built for assets, after the users import, so a failure in
        // one does not block the other.
        ExcelImporter excelImports = new ExcelImporter(session);
        excelImports.ImportAssets();
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }



    /// <summary>
    /// Sync runs before Import, and then the web API client executes pending actions. A null
    /// session or a missing or disabled GSuite rule skips all three.
    /// </summary>
    private void SyncGoogle(MqCensusSessionCore session)
    {
      try
      {
        if (session != null)
        {
          GoogleConnectorManager gConnMan = new GoogleConnectorManager(session);
          if(gConnMan.IsEnabled)
          {
            gConnMan.Sync();
            gConnMan.Import();
            VIZORWebAPIClient vClient = new VIZORWebAPIClient(session);
            vClient.ExecutePendingActions();
          }
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    /// <summary>
    /// Delegates to CreateMoneyTransactions, which catches its own exceptions.
    /// </summary>
    private void CrossProjectTasks(MqCensusSessionCore session)
    {
      CreateMoneyTransactions(session);
    }

    private void CreateMoneyTransactions(MqCensusSessionCore session)
    {
      try
      {
        if (session != null)
        {
          MoneyTransactionMonitor mTransM = new MoneyTransactionMonitor();
          mTransM.Process(session);
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }


    private void UpdateAssetsFromTickets(MqCensusSessionCore session)
    {
      try
      {

      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    /// <summary>
    /// The steps share one try block: asset type cost, installation reconciliation, warranty
    /// update, then depreciation when its task is due. An exception stops the remaining steps here
    /// but not the pass. ReconcileInstallations catches its own errors, so its failure does not
    /// block the warranty and depreciation steps.
    /// </summary>
    private void AssetsMaintenance(MqCensusSessionCore session)
    {
      try
      {
        AssetMaintenance assetMaint = new AssetMaintenance(session);
        assetMaint.SetAssetTypeCost();

        ReconcileInstallations(session);

        //update warranty info
        WarrantyInfoUpdater warInfoUp = new WarrantyInfoUpdater(session.Projects.Get(VNProject.ProjTemplate.AssetTypes_PROJ));
        warInfoUp.Update();

        //calculate Depreciation
        ScheduledTask schedTask = session.Settings.GetScheduledTask(ConfigurationItem.RecordIDs.DEPRECIATION_CALCULATOR_ID);
        if (schedTask.IsTimeToRun())
        {
          DepreciationCalculator depreciationCalculator = new DepreciationCalculator(session);
          depreciationCalculator.Calculate();
          // FinishRun is skipped when Calculate throws.
          schedTask.FinishRun();
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    /// <summary>
    /// Returns true both when the task is not due and when it ran, and false only after logging an
    /// exception. AssetsMaintenance calls it and ignores the result.
    /// </summary>
    public bool ReconcileInstallations(MqCensusSessionCore session)
    {
      try
      {
        ScheduledTask schedTask = session.Settings.GetScheduledTask(ConfigurationItem.RecordIDs.MQCEN_RECONCILE_DEV_ID);
        if (schedTask.IsTimeToRun())
        {
          session.OpenProject(VNProject.ProjTemplate.BringYourOwnDevice);

          //las instalaciones a las que podemso asociar instancias de software
          string strFilter = " [" + SWInstallation.DtsFields.Asset_Type.Name + "] IS NOT NULL ";

          //USER_SW_PROJ
          SWInstallationsCollection installationsCollection = new SWInstallationsCollection(session, false);

          //Devicemanagement_PROJ
          installationsCollection.ReconcileWithAssetInstances(strFilter);
          MqEventLog.LogInformation("ReconcileInstallations, Finished reconciling installations vs software asset instance allocations.", MqEventLog.EventLogLevel.RegLevel_1);
          schedTask.FinishRun();
        }
        else
        {
          MqEventLog.LogInformation("ReconcileInstallations: it is not time to run.", MqEventLog.EventLogLevel.RegLevel_1);
        }

        return true;
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        return false;
      }
    }

    /// <summary>
    /// Launches MqSWDisc.exe from the common files folder with no arguments. It returns true once
    /// RunCommand returns and false after logging an exception.
    /// </summary>
    private bool ExecuteSWDisc(MqCensusSessionCore session)
    {
      try
      {
        MqEventLog.LogInformation("ServiceTasksExecuter.ExecuteSWDisc, Launching executeable.", MqEventLog.EventLogLevel.RegLevel_1);
        string exeFile = System.IO.Path.Combine(VIZORInstallationPaths.CommonFilesMQFolder(), "MqSWDisc.exe");
        VNProcess vnProcess = new VNProcess();
        vnProcess.RunCommand(exeFile, "", false, true, 0);
      
        return true;
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        return false;
      }
    }


    /// <summary>
    /// Delegate target for the HRIT action task; it returns false only when ExecuteActions throws.
    /// </summary>
    private bool ExecuteActions(MqCensusSessionCore session)
    {
      try
      {
        MqEventLog.LogInformation("ServiceTasksExecuter.ExecuteActions, Starting.", MqEventLog.EventLogLevel.RegLevel_1);
        MqHRITActionExec.MqHRITActionExec mqHritCore = new MqHRITActionExec.MqHRITActionExec();
        mqHritCore.ExecuteActions(session);

        return true;
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
        return false;
      }
    }

    private void RemoveSampleData(MqCensusSessionCore session)
    {
      try
      {
        ScheduledTask schedTask = session.Settings.GetScheduledTask(ConfigurationItem.RecordIDs.REMOVE_SAMPLE_DATA_TASK_ID);
        // This task checks RunNow rather than IsTimeToRun. FinishRun follows only a Remove that
        // returned without throwing.
        if (schedTask.RunNow)
        {
          SampleData sampleData = new SampleData(session);
          sampleData.Remove();
          schedTask.FinishRun();
        }
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    /// <summary>
    /// Loads view sessions whose dExpiration is earlier than DateTime.Now (local time) and removes
    /// each one's logon. An exception partway through stops the loop; remaining expired sessions
    /// still match on the next pass.
    /// </summary>
    private void RemoveExpiredLogonTokens(MqCensusSessionCore session)
    {
      try
      {
        ViewSessionMgr viewSessMgr = new ViewSessionMgr(session);
        SQLStatementBuilder stBuilder = new SQLStatementBuilder();
        stBuilder.AddLTCondition("dExpiration", System.DateTime.Now);
        //just to reduce data read
        stBuilder.AddCondition_IsNotNull("dExpiration");

        ViewSession[] viewSessionsToRemove = viewSessMgr.Load(stBuilder.WhereCondition);
        foreach(ViewSession theViewSess in viewSessionsToRemove)
        {
          theViewSess.Logon.Remove();
        }

      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }

    }
  }
}
