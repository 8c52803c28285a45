// Plain stand-ins of the product's MqCenCore logic and outside servers (VIZOR web API, Google, OAuth2, setup,
// asset maintenance, sample data, web views): each only logs its call and arguments.
using MqUtilsNET;

namespace MqCenCore
{
  public class VIZORWebAPIClient
  {
    public VIZORWebAPIClient(MqCensusSessionCore session)
    {
    }

    public void SyncGoogle(bool full)
    {
      MqEventLog.LogInformation("VIZORWebAPIClient.SyncGoogle(" + full + ")", MqEventLog.EventLogLevel.RegLevel_1);
    }

    public void ExecutePendingActions()
    {
      MqEventLog.LogInformation("VIZORWebAPIClient.ExecutePendingActions", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  // Refreshes the OAuth2 token of a configuration item.
  public class Oauth2
  {
    public Oauth2(int confItemID, MqCensusSessionCore session)
    {
      MqEventLog.LogInformation("Oauth2 token refresh: " + confItemID, MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class SetupParams
  {
    public bool ExecutedFromDailyTask { get; set; }
  }

  public class ApplicationSetup
  {
    public void Setup(SetupParams pars)
    {
      MqEventLog.LogInformation("ApplicationSetup.Setup(ExecutedFromDailyTask=" + pars.ExecutedFromDailyTask + ")",
                                MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class MoneyTransactionMonitor
  {
    public void Process(MqCensusSessionCore session)
    {
      MqEventLog.LogInformation("MoneyTransactionMonitor.Process", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class AssetMaintenance
  {
    public AssetMaintenance(MqCensusSessionCore session)
    {
    }

    public void SetAssetTypeCost()
    {
      MqEventLog.LogInformation("AssetMaintenance.SetAssetTypeCost", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class WarrantyInfoUpdater
  {
    public WarrantyInfoUpdater(VNProject project)
    {
    }

    public void Update()
    {
      MqEventLog.LogInformation("WarrantyInfoUpdater.Update", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class DepreciationCalculator
  {
    public DepreciationCalculator(MqCensusSessionCore session)
    {
    }

    public void Calculate()
    {
      MqEventLog.LogInformation("DepreciationCalculator.Calculate", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class SWInstallationsCollection
  {
    public SWInstallationsCollection(MqCensusSessionCore session, bool load)
    {
    }

    public void ReconcileWithAssetInstances(string filter)
    {
      MqEventLog.LogInformation("SWInstallationsCollection.ReconcileWithAssetInstances(" + filter.Trim() + ")",
                                MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class SampleData
  {
    public SampleData(MqCensusSessionCore session)
    {
    }

    public void Remove()
    {
      MqEventLog.LogInformation("SampleData.Remove", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }

  public class WebViewGenerator
  {
    public WebViewGenerator(MqCensusSessionCore session)
    {
    }

    public void GeneratePending()
    {
      MqEventLog.LogInformation("WebViewGenerator.GeneratePending", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }
}
