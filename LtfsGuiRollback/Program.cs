using System;
using System.Windows.Forms;

namespace LtfsGuiRollback {
	static class Program {
		/// <summary>
		/// Runs the rollback dialog for the drive letter given as the only argument.
		/// </summary>
		[STAThread]
		static void Main( String[] args ) {
			Application.EnableVisualStyles();
			Application.Run( new CRollbackForm( args[0] ) );
		}
	}
}
