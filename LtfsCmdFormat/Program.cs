/*
 * Runs the format command on the arguments and exits with Run's result.
 */
using System;

namespace LtfsCmdFormat
{
    class Program
    {
        static void Main(string[] args)
        {
            CFormatCmd cmd = new CFormatCmd();
            Environment.Exit(cmd.Run(args));
        }
    }
}
