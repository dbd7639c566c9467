/*
 * Stops running processes and Windows services on the local machine by name, checking first that
 * they exist. DoesProcessExist, KillProcess and SendWMClose look processes up with
 * Process.GetProcessesByName, which matches the name without its extension. KillProcess strips
 * ".exe" itself, while the other two pass the name on as given. StopService uses ServiceIsExisted
 * and IsServiceStart to confirm the service is installed and not stopped before asking it to stop
 * and waiting for the Stopped status. Results come back as bools, except that a failure inside
 * IsServiceStart reaches the caller of StopService.
 */
using System.Diagnostics;
using System;
using System.ServiceProcess;

namespace CommonInstallPlugin
{
    public class ProcessTermination
    {
        // <summary>
        ///  Determine if process exists.
        /// </summary>
        /// <param name="processName">process name</param>
        /// <returns>true or false</returns>
        public static bool DoesProcessExist(string processName)
        {
            // An empty array means no running process has that name; any count above zero gives
            // true.
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
         // <summary>
        /// force process shutdown
        /// </summary>
        /// <param name="processName">process name</param>
        /// <returns>result</returns>
        public static bool KillProcess(string processName)
        {
            bool result = false;
            // GetProcessesByName expects a name without extension, so "setup.exe" becomes "setup";
            // the search is case-sensitive, so "SETUP.EXE" is passed on unchanged.
            int indexOfPoint = processName.IndexOf(".exe");
            if (indexOfPoint >= 0)
            {
                processName = processName.Substring(0, indexOfPoint);
            }

            Process[] processes = Process.GetProcessesByName(processName);
            // With no matching process the loop is skipped and false is returned.
            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    try
                    {
                        // Kill only starts termination, so the exit is waited for, up to three
                        // seconds; the result is true when at least one process exited in time.
                        process.Kill();
                        if (process.WaitForExit(3000))
                        {
                            result = true;
                        }
                    }
                    catch
                    {
                        // A failure on any one process ends the call at once with false, even if
                        // earlier processes were already killed, and any later matches are not
                        // touched.
                        return false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// stop a window service
        /// </summary>
        /// <param name="serviceName">servce name</param>
        /// <param name="timeoutMilliseconds">time to wait for the service to stop</param>
        /// <returns>result</returns>
        public static bool StopService(string serviceName, int timeoutMilliseconds = 3000)
        {
            bool ret = false;
            ServiceController service = new ServiceController(serviceName);
            // The service must appear among the installed services and must not be in the Stopped
            // state; otherwise no stop request is sent and false is returned.
            if (ServiceIsExisted(serviceName))
            {
                if (IsServiceStart(serviceName))
                {
                    try
                    {
                        TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                        service.Stop();
                        // On timeout WaitForStatus throws, and the catch turns that into false;
                        // without an argument the wait is 3000 ms.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        if (service.Status == ServiceControllerStatus.Stopped)
                        {
                            service.Dispose();
                            ret = true;
                        }
                        else
                        {
                            service.Dispose();
                            ret = false;
                        }
                    }
                    catch
                    {
                        service.Dispose();
                        ret = false;
                    }
                }
            }
            service.Dispose();
            return ret;
        }

        /// <summary>
        /// Send WM_Close message to kill target process
        /// </summary>
        /// <param name="processName">process name</param>
        /// <returns>result</returns>
        public static bool SendWMClose(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    try
                    {
                        // CloseMainWindow only asks the process to close through its main window,
                        // so true here means the request went to every match without an exception,
                        // not that any process has exited.
                        process.CloseMainWindow();
                    }
                    catch
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                // No matching process gives false; the name is used as given, without removing an
                // extension.
                return false;
            }
        }

        private static bool ServiceIsExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController sc in services)
            {
                // Exact, case-sensitive match against each service's short name, not its display
                // name.
                if (sc.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// To determine if the service is started
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <returns>start(true:started; false:stopped)</returns>
        private static bool IsServiceStart(string serviceName)
        {
            ServiceController serviceController = new ServiceController(serviceName);
            bool isServiceStart = false;
            try
            {
                // Any status other than Stopped counts as started, including StartPending,
                // StopPending and Paused.
                if (!serviceController.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    isServiceStart = true;
                }
                return isServiceStart;
            }
            catch (Exception e)
            {
                // A failure reading the status, such as an unknown service name, is rethrown as a
                // plain Exception with the same message.
                throw new Exception(e.Message);
            }
            finally
            {
                serviceController.Dispose();
            }
        }
    }
}
