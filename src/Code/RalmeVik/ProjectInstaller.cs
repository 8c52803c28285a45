/*
 * Installer class marked RunInstaller(true); its constructor builds the service installers through
 * the designer's InitializeComponent.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace RalmeVik
{
  [System.ComponentModel.RunInstaller(true)]
  public partial class ProjectInstaller : System.Configuration.Install.Installer
  {
    public ProjectInstaller()
    {
      InitializeComponent();
    }

    private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
    {

    }
  }
}
