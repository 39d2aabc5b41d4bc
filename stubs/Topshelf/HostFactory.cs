// Stand-in for Topshelf, which is not served: HostFactory.Run constructs the service, starts it,
// runs until Ctrl+C (as Topshelf does from a console) and then stops it.
using System;
using System.Threading;

namespace Topshelf
{
    public class HostSettings
    {
        public string ServiceName { get; internal set; }
    }

    public class ServiceConfigurator<T>
    {
        internal Func<HostSettings, T> Factory { get; private set; }

        internal Action<T> Start { get; private set; }

        internal Action<T> Stop { get; private set; }

        public void ConstructUsing(Func<HostSettings, T> factory)
        {
            Factory = factory;
        }

        public void WhenStarted(Action<T> start)
        {
            Start = start;
        }

        public void WhenStopped(Action<T> stop)
        {
            Stop = stop;
        }
    }

    public class HostConfigurator
    {
        internal HostSettings Settings { get; } = new HostSettings();

        internal Action Run { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure)
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            Run = () =>
            {
                T instance = service.Factory(Settings);
                var stopped = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                service.Start(instance);
                Console.WriteLine("The {0} service is now running, press Control+C to exit.", Settings.ServiceName);
                stopped.WaitOne();
                service.Stop(instance);
                Console.WriteLine("The {0} service has stopped.", Settings.ServiceName);
            };
        }

        /// <summary>
        /// These three setters do nothing in this stub, whereas Topshelf keeps the account,
        /// description and display name for installing the service.
        /// </summary>
        public void RunAsLocalSystem()
        {
        }

        public void SetDescription(string description)
        {
        }

        public void SetDisplayName(string displayName)
        {
        }

        public void SetServiceName(string serviceName)
        {
            Settings.ServiceName = serviceName;
        }
    }

    public static class HostFactory
    {
        /// <summary>
        /// Configures the host and runs its service from the console
        /// </summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            // This stub always runs the service in the console, whereas Topshelf first parses
            // command-line verbs such as install and uninstall.
            host.Run();
        }
    }
}
