/*
 * Adds an installation check to the framework's service controller. It reads the service status,
 * which fails for a name that is not registered on the target machine.
 */
using System;
using System.Runtime.Versioning;
using System.ServiceProcess;
namespace telneno
{
    [SupportedOSPlatform("windows")]
    public class EnhancedServiceController : ServiceController
    {
        public EnhancedServiceController(string sName) : base(sName) { }

        public EnhancedServiceController(string sName, string sMachineName) : base(sName, sMachineName) { }

        public bool IsInstalled()
        {
            // Only InvalidOperationException means not installed; any other exception type reaches
            // the caller.
            try
            {
                ServiceControllerStatus nStatus = Status;
            }
            catch (InvalidOperationException)
            {
                return false; //Could not find service with this name
            }

            return true;
        }
    }
}
