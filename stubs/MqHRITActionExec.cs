// Stand-in for the product's MqHRITActionExec library (HR/IT actions): it only logs its call.
using MqCenCore;
using MqUtilsNET;

namespace MqHRITActionExec
{
  public class MqHRITActionExec
  {
    public void ExecuteActions(MqCensusSessionCore session)
    {
      MqEventLog.LogInformation("MqHRITActionExec.ExecuteActions", MqEventLog.EventLogLevel.RegLevel_1);
    }
  }
}
