// Stand-in for the Windows service manager, which this machine hasn't (Mono's ServiceController
// throws NotImplementedException): it knows no services, and a service it does not know fails as
// the real one fails for a missing service. Only the members that the plug-in uses.
using System;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1
    }

    public class ServiceController : IDisposable
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get { throw NotFound(); }
        }

        public static ServiceController[] GetServices()
        {
            return new ServiceController[0];
        }

        public void Stop()
        {
            throw NotFound();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            throw NotFound();
        }

        public void Dispose()
        {
        }

        private InvalidOperationException NotFound()
        {
            return new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
        }
    }
}
