using System;

using LtfsCmdLib;

namespace LtfsCmdDrives
{
    class Program
    {
        /// <summary>
        /// The value returned by Run becomes the process exit code.
        /// </summary>
        static void Main(string[] args)
        {
            // Create instance of our command class
            var cmd = new CDrivesCmd();

            // All done. Pass final result to .NET
            Environment.Exit(cmd.Run(args));
        }
    }
}
