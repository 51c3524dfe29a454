/*
 * Runs the rollback command and exits the process with its returned status.
 */
using System;

namespace LtfsCmdRollback
{
    class Program
    {
        static void Main(string[] args)
        {
            Environment.Exit((new CRollbackCmd ()).Run(args));
        }
    }
}
