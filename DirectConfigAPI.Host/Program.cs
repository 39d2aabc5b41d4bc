/*
 * Runs DirectConfigService as a Windows service through Topshelf, which calls Start when the
 * service starts and Stop when it stops. Any exception escaping the host setup ends the process at
 * once.
 */
using System;
using Topshelf;

namespace DirectConfigAPI.Host
{
    internal class Program
    {
        static void Main()
        {
            try {
            
            HostFactory.Run(hostConfig =>
            {
                hostConfig.Service<DirectConfigService>(serviceConfig =>
                {
                    // Specify service construction explicitly
                    serviceConfig.ConstructUsing(hostSettings => new DirectConfigService());

                    // Configure service behavior
                    serviceConfig.WhenStarted(tc => tc.Start());
                    serviceConfig.WhenStopped(tc => tc.Stop());
                });

                hostConfig.RunAsLocalSystem(); // Run the service as LocalSystem
                hostConfig.SetDescription("This is a Direct Config API hosted in a Windows Service");
                hostConfig.SetDisplayName("DirectConfig Service");
                // The service name identifies the installed service to Windows, separate from the
                // display name.
                hostConfig.SetServiceName("DirectConfigService");
            });
            }
            catch (Exception ex) {
                // FailFast ends the process without unwinding, so the throw below is never
                // reached.
                Environment.FailFast("Program.cs", ex);
                throw;
            }
        }
    }
}
