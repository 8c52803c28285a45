/*
 * Runs the scheduled imports in a fixed order: first Azure AD users through MSGraphImporter, then
 * SCCM data by launching an external importer once per rule ID. Each step has its own try/catch
 * that writes to the event log, so a failure in the Azure step does not stop the SCCM step. The
 * SCCM runs happen only when a trusted session opens and the SCCM_Integrated setting equals 1.
 */
using System;
using System.Linq;
using MqCenCore;

using MqCenUtilsNET;
using MqUtilsNET;
using System.IO;
using System.Configuration;
using RecordImporter;

namespace RalmeVik
{
    class IntegrationsExecuter
    {
        /// <summary>
        /// The numeric value of each member is passed to the importer as its rule ID.
        /// </summary>
        private enum ImportRuleID
        {
            SCCM_Laptops=1,
            SCCM_Desktops=2,
            SCCM_Servers=5,
            SCCM_NetDevices=6,
            SCCM_InstallationsCatalog=7,
            SCCM_Installations=8
        }

        private const string IMPORTER_EXE = "MqAccounts.exe";
        /// <summary>
        /// Formatted with a rule ID, so SCCM_Servers gives " /RuleID 5".
        /// </summary>
        private const string IMPORTER_PARAMS = " /RuleID {0}";


        /// <summary>
        /// Do the normal operations to execute.
        /// </summary>
        public void ExecuteAll()
        {
            ImportAzureADUsers();
            ImportSCCM();
        }

        /// <summary>
        /// Execute Azure Ad Import
        /// </summary>
        private void ImportAzureADUsers()
        {
            try
            {
                MSGraphImporter lImporter = new MSGraphImporter();
                lImporter.GetAzureUsers();
            }
            catch (Exception e)
            {
                MqEventLog.LogError("IntegrationsExecuter.ImportAzureADUsers:" + e.ToString());
            }
        }

        private void ImportSCCM()
        {
            try
            {
                MqCensusSessionCore lSession = new MqCensusSessionCore();
                // Logon info supplies the user and session file; if the trusted session does not
                // open, the method ends without logging anything.
                VNLogonInfoFile lInfo = new VNLogonInfoFile(VNLogonInfoFile.GetServiceLogonInfoFile());
                //Open a user session to check.
                if (lSession.OpenTrustedSession(lInfo.User,
                    lInfo.CenSessionFile,
                    ConfigurationManager.AppSettings["TrustedSessionKey"]))
                {
                    //Check if we are reading from SCCM settings.
                    bool lSaveAndImportSCCM = 1 == MqCenUtils.IfNullL(
                        lSession.Settings.GetSettingValue(ConfigurationItemManager.Setting.SCCM_Integrated));
                    // Logged at DEBUG so the setting's value can be traced.
                    MqEventLog.LogInformation("IntegrationsExecuter.ImportSCCM SCCM Integration is enabled:" + lSaveAndImportSCCM,
                        MqEventLog.EventLogLevel.DEBUG);
                    if (lSaveAndImportSCCM)
                    {
                        string lAppPath = Path.Combine(BRAVOVIOInstallation.ToolsFolder(), IMPORTER_EXE);
                        VNProcess lProcess = new VNProcess();
                        // Runs desktops, laptops and servers, then the installations catalog
                        // before the installations themselves, always in this order.
                        lProcess.RunCommand(lAppPath, String.Format(IMPORTER_PARAMS, (long)ImportRuleID.SCCM_Desktops), true, true);
                        lProcess.RunCommand(lAppPath,String.Format(IMPORTER_PARAMS, (long)ImportRuleID.SCCM_Laptops), true, true);
                        lProcess.RunCommand(lAppPath,String.Format(IMPORTER_PARAMS, (long)ImportRuleID.SCCM_Servers), true, true);
                        lProcess.RunCommand(lAppPath,String.Format(IMPORTER_PARAMS, (long)ImportRuleID.SCCM_InstallationsCatalog), true, true);
                        lProcess.RunCommand(lAppPath,String.Format(IMPORTER_PARAMS, (long)ImportRuleID.SCCM_Installations), true, true);
                   }
                }
            }
            catch (Exception e)
            {
                // Catches any failure in the session, the settings lookup or a run, so nothing is
                // thrown to ExecuteAll.
                MqEventLog.LogError("IntegrationsExecuter.ImportSCCM:" + e.ToString());
            }
        }
    }
}
