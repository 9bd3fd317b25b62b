// Stand-in for ClickOnce (System.Deployment), a Windows host feature that does not run here. Copied next to
// Welvibex.exe, Mono loads it in place of the framework's: the program is not network-deployed.
namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("Application is not network deployed."); }
        }

        public Version CurrentVersion { get; private set; }
    }
}
