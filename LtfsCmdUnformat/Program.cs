/*
 * Runs the unformat command and exits with its returned code.
 */
using System;

namespace LtfsCmdUnformat
{
	class Program
	{
		static void Main(string[] args)
		{
			Environment.Exit(new CUnformatCmd().Run(args));
		}
	}
}
