/*
 * Windows service host that runs the integration work on a one-minute timer. OnStart reports
 * start-pending to the service manager through the native SetServiceStatus call, creates and
 * starts the timer, and then reports running. OnStop reports stop-pending, stops the timer and
 * reports stopped. On each tick the handler stops the timer, runs ServiceTasksExecuter.ExecuteAll
 * synchronously, and then restarts the timer. As a result, the next minute is counted from the end
 * of the previous pass.
 */
using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using MqUtilsNET;
using MqCenCore;

namespace RalmeVik
{
  public partial class RalmeVikService : ServiceBase
  {
    /// <summary>
    /// OnStart converts this to milliseconds: 1 * 60 * 1000 = 60000.
    /// </summary>
    const int INTEGRATIONS_CHECK_INTERVAL_MINUTES = 1;

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

    public RalmeVikService()
    {
      InitializeComponent();
    }

    /// <summary>
    /// These values are the native SERVICE_STATUS current-state codes that SetServiceStatus
    /// expects.
    /// </summary>
    public enum ServiceState
    {
      SERVICE_STOPPED = 0x00000001,
      SERVICE_START_PENDING = 0x00000002,
      SERVICE_STOP_PENDING = 0x00000003,
      SERVICE_RUNNING = 0x00000004,
      SERVICE_CONTINUE_PENDING = 0x00000005,
      SERVICE_PAUSE_PENDING = 0x00000006,
      SERVICE_PAUSED = 0x00000007,
    }

    /// <summary>
    /// Sequential layout lets the struct marshal field by field onto the native SERVICE_STATUS
    /// passed by ref; fields that are not assigned stay zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ServiceStatus
    {
      public int dwServiceType;
      public ServiceState dwCurrentState;
      public int dwControlsAccepted;
      public int dwWin32ExitCode;
      public int dwServiceSpecificExitCode;
      public int dwCheckPoint;
      public int dwWaitHint;
    };

    protected override void OnStart(string[] args)
    {
      try
      {
        // Update the service state to Start Pending.
        ServiceStatus serviceStatus = new ServiceStatus();
        serviceStatus.dwCurrentState = ServiceState.SERVICE_START_PENDING;
        // The wait hint is in milliseconds and asks the service manager to allow up to 100 seconds
        // before the next status update.
        serviceStatus.dwWaitHint = 100000;
        SetServiceStatus(this.ServiceHandle, ref serviceStatus);

        timer = new System.Timers.Timer(INTEGRATIONS_CHECK_INTERVAL_MINUTES * 60 * 1000);
        timer.Elapsed += ExecuteAllIntegrations;
        timer.Start();

        // Update the service state to Running.
        serviceStatus.dwCurrentState = ServiceState.SERVICE_RUNNING;
        SetServiceStatus(this.ServiceHandle, ref serviceStatus);
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }


    /// <summary>
    /// The field is static so that the static Elapsed handler can stop and restart it. OnStart
    /// replaces this instance with one that carries the interval.
    /// </summary>
    private static System.Timers.Timer timer = new System.Timers.Timer();

    private static void ExecuteAllIntegrations(object source, System.Timers.ElapsedEventArgs e)
    {
      timer.Stop();
      ServiceTasksExecuter serviceExec = new ServiceTasksExecuter();
      serviceExec.ExecuteAll();
      // ExecuteAll catches and logs its own exceptions, so the timer is restarted even after a
      // failed pass.
      timer.Start();
    }


    protected override void OnStop()
    {
      try
      {
        // Update the service state to Stop Pending.
        ServiceStatus serviceStatus = new ServiceStatus();
        serviceStatus.dwCurrentState = ServiceState.SERVICE_STOP_PENDING;
        serviceStatus.dwWaitHint = 100000;
        SetServiceStatus(this.ServiceHandle, ref serviceStatus);

        timer.Stop();

        // Update the service state to Stopped.
        serviceStatus.dwCurrentState = ServiceState.SERVICE_STOPPED;
        SetServiceStatus(this.ServiceHandle, ref serviceStatus);
      }
      catch (Exception ex)
      {
        MqEventLog.LogError(ex);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
