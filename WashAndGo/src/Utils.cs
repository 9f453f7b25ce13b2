/*
 * Restarts, logs off or shuts down Windows by launching a hidden cmd that runs shutdown with the
 * given flags.
 */
using System.Diagnostics;
using WashAndGo.Api.Entities;
using WashAndGo.Api;

namespace WashAndGo
{
    public class Utils
    {


        public static void SystemRestart()
        {
            // -f forces applications closed, -r restarts and -t 5 waits five seconds; SystemShut
            // uses -s to power off instead.
            SystemStartShutDown("-f -r -t 5");
        }
        public static void SystemLogOff()
        {
            SystemStartShutDown("-l");
        }
        public static void SystemShut()
        {
            SystemStartShutDown("-f -s -t 5");
        }


        static void SystemStartShutDown(string param)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.FileName = "cmd";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.Arguments = "/C shutdown " + param;

            Process.Start(startInfo);
        }
    }
}
