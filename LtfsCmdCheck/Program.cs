/*
 * Runs the check command and exits with its returned code.
 */
using System;

namespace LtfsCmdCheck
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Environment.Exit(new CCheckCmd().Run(args));
        }
    }
}
