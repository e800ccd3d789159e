using System.ServiceProcess;

namespace GartisDNS_DDNS
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            // The process hosts a single service, Service1.
            ServicesToRun = new ServiceBase[] 
            { 
                new Service1() 
            };
            // Run blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
