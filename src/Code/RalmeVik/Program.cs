using System.ServiceProcess;
using MqUtilsNET;

namespace RalmeVik
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main()
    {
      // The service and all work done in its process run below normal priority.
      VNProcess.ChangePriority(System.Diagnostics.ProcessPriorityClass.BelowNormal);

      ServiceBase[] ServicesToRun;
      ServicesToRun = new ServiceBase[]
      {
                new  RalmeVikService()
      };
      ServiceBase.Run(ServicesToRun);
    }
  }
}
