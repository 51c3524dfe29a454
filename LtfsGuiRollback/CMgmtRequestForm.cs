using System;
using System.Drawing;
using System.Windows.Forms;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;


namespace LtfsGuiRollback {
	/// <summary>
	/// Receives one progress report of a posted request, on the form's thread.
	/// </summary>
	public delegate void DMgmtRequestProgressHandler( CMgmtRequest roRequestResult );


	/// <summary>
	/// Title, text and status line of the modal wait window.
	/// </summary>
	public class CWaitFormState {
		public String Title;
		public String TextField;
		public String StatusField = "";

		public CWaitFormState( String strTitle, String strText ) {
			Title = strTitle;
			TextField = strText;
		}
	}


	/// <summary>
	/// Title and question of a confirmation asked with OK and Cancel.
	/// </summary>
	public class CConfirmationFormState {
		public String Title;
		public String TextField;

		public CConfirmationFormState( String strTitle, String strText ) {
			Title = strTitle;
			TextField = strText;
		}
	}


	/// <summary>
	/// Title and text of the message shown when an operation completed.
	/// </summary>
	public class CCompletionFormState {
		public String Title;
		public String TextField;

		public CCompletionFormState( String strTitle, String strText ) {
			Title = strTitle;
			TextField = strText;
		}
	}


	/// <summary>
	/// A form that posts requests to the management service and shows their progress in a modal
	/// wait window, which the progress handler closes with the result of the wait.
	/// </summary>
	public class CMgmtRequestForm :Form, IBase, ILogging {
		private CMgmtRequester   m_roRequester;
		private Form             m_roWaitForm;
		private Label            m_roWaitText;
		private Label            m_roWaitStatus;
		private CWaitFormState   m_roWaitFormState;
		private Boolean          m_flgWaitClosed;
		private Boolean          m_flgWaitResult;


		public ILogger Logger { get; set; } = new CGuiLogger();


		/// <summary>
		/// Posts the request; the handler runs on the form's thread for each of its progress reports,
		/// and the next report is taken only after the handler returned.
		/// </summary>
		protected void PostRequest( CMgmtRequest roRequest, DMgmtRequestProgressHandler roHandler ) {
			if( m_roRequester == null ) {
				m_roRequester = new CMgmtRequester();
				m_roRequester.Open();
			}
			// A new request starts a new wait.
			m_flgWaitClosed = false;
			m_roRequester.PostRequest( roRequest, roAR => {
				CMgmtAsyncResult roResult = (CMgmtAsyncResult)roAR;
				CMgmtRequest roReport = roResult.RequestState.RequestResult;
				BeginInvoke( (MethodInvoker)( () => {
					try {
						roHandler( roReport );
					} finally {
						roResult.SetProcessed();
					}
				} ) );
			}, null, true );
		}


		/// <summary>
		/// Shows the wait window until the progress handler calls CloseWaitForm, and returns the
		/// value it passed. A close that came before the window is shown is kept.
		/// </summary>
		protected Boolean ShowModalWaitForm( CWaitFormState roState ) {
			m_roWaitFormState = roState;
			if( !m_flgWaitClosed ) {
				m_roWaitForm = new Form();
				m_roWaitForm.FormBorderStyle = FormBorderStyle.FixedDialog;
				m_roWaitForm.ControlBox = false;
				m_roWaitForm.StartPosition = FormStartPosition.CenterScreen;
				m_roWaitForm.ClientSize = new Size( 360, 90 );
				m_roWaitText = new Label() { Location = new Point( 12, 12 ), Size = new Size( 336, 36 ) };
				m_roWaitStatus = new Label() { Location = new Point( 12, 56 ), Size = new Size( 336, 20 ) };
				m_roWaitForm.Controls.Add( m_roWaitText );
				m_roWaitForm.Controls.Add( m_roWaitStatus );
				m_roWaitForm.Shown += ( roSender, roArgs ) => {
					if( m_flgWaitClosed ) {
						m_roWaitForm.Close();
					}
				};
				SetWaitFormState( roState );
				m_roWaitForm.ShowDialog();
				m_roWaitForm.Dispose();
				m_roWaitForm = null;
			}
			return m_flgWaitResult;
		}


		/// <summary>
		/// Ends the wait with the value that ShowModalWaitForm returns.
		/// </summary>
		protected void CloseWaitForm( Boolean flgResult ) {
			m_flgWaitResult = flgResult;
			m_flgWaitClosed = true;
			if( m_roWaitForm != null && m_roWaitForm.Visible ) {
				m_roWaitForm.Close();
			}
		}


		protected CWaitFormState GetWaitFormState() {
			return m_roWaitFormState;
		}


		protected void SetWaitFormState( CWaitFormState roState ) {
			m_roWaitFormState = roState;
			if( m_roWaitForm != null ) {
				m_roWaitForm.Text = roState.Title;
				m_roWaitText.Text = roState.TextField;
				m_roWaitStatus.Text = roState.StatusField;
			}
		}


		/// <summary>
		/// Asks with OK and Cancel; true on OK.
		/// </summary>
		protected virtual Boolean ShowModalConfirmationForm( CConfirmationFormState roState ) {
			return MessageBox.Show( roState.TextField, roState.Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question ) == DialogResult.OK;
		}


		protected virtual void ShowModalCompletionForm( CCompletionFormState roState ) {
			MessageBox.Show( roState.TextField, roState.Title, MessageBoxButtons.OK, MessageBoxIcon.Information );
		}


		/// <summary>
		/// Logs the error and shows its message to the user.
		/// </summary>
		public virtual void HandleException( Exception roExc, int nSkipStackFrame = 0 ) {
			CBase.HandleException( Logger, roExc, nSkipStackFrame + 1 );
			MessageBox.Show( roExc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error );
		}


		protected override void OnFormClosed( FormClosedEventArgs e ) {
			if( m_roRequester != null ) {
				m_roRequester.Close();
			}
			base.OnFormClosed( e );
		}


		/// <summary>
		/// Logger of the dialogs; its level and file are set under the LtfsMgr Log key.
		/// </summary>
		private class CGuiLogger :CLogger {
			public override bool GetComponentUniqueRegistryName( out String strKeyName, out String strValueName ) {
				strKeyName = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LtfsMgr\Log";
				strValueName = "LogGui";
				return true;
			}
		}
	}
}
