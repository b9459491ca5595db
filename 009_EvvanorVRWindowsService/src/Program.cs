using System;
using System.ServiceProcess;

namespace Evvanor.VR.WindowsService
{
    public static class Program
    {
        /// <summary>
        /// Runs the service under the service control manager (or mono-service); started by a user, the service
        /// starts itself (see the VRMainService constructor) and runs until Enter is pressed.
        /// </summary>
        public static void Main()
        {
            var service = new VRMainService();
            if (Environment.UserInteractive)
            {
                Console.WriteLine("Evvanor VR service is running. Press Enter to stop it.");
                Console.ReadLine();
                service.Stop();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }
    }
}
