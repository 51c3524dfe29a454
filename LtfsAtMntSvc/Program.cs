using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace LtfsAtMntSvc
{
    static class Program
    {
        /*
         * Debug
         *      To run as a debug process
         */
        #region Kernel32.dll API
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // An interactive launch runs the service in this process. AllocConsole provides
            // output, and pressing Enter stops it.
            if (Environment.UserInteractive)
            {    // Debug purpose
                AllocConsole();
                CLtfsAutoMountService service1 = new CLtfsAutoMountService();
                service1.StartDebug(args);
                Console.ReadLine();
                service1.StopDebug();
            }//end if
            else
            {    // service purpose
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new CLtfsAutoMountService() };

                System.IO.FileInfo roModuleFileInfo = new System.IO.FileInfo(Assembly.GetEntryAssembly().Location);

                // Services start with the system directory as their working directory, so relative
                // paths are resolved from the executable's folder instead.
                Directory.SetCurrentDirectory(roModuleFileInfo.DirectoryName);
                ServiceBase.Run(ServicesToRun);
            }//end else
        }
    }//end class: Program
}
