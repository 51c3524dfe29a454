/*
 * Lets the user pick a restore point for one drive and roll it back through management requests.
 * On load, after the user confirms, a prepare request is posted and a modal wait form blocks until
 * its progress callback fills the grid and closes the wait form. Selecting a grid row stores a
 * CRollbackPoint and enables OK, which posts the perform request. Cancel, or a failed load after
 * an empty result, posts the cancel request. Every progress callback follows one pattern: it maps
 * intermediate progress codes to wait-form status text, closes the wait form with true on DONE,
 * and closes it with false after reporting any error.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;

using LtfsMgmtRes.Properties;


namespace LtfsGuiRollback {
	public partial class CRollbackForm :CMgmtRequestForm {
		private String          m_strDriveLetter;
		/// <summary>
		/// When true, load adds three fixed restore points instead of posting the prepare request,
		/// and CancelRollback also shows a completion form.
		/// </summary>
		private Boolean         m_flgUseFake;
		/// <summary>
		/// Set only when the prepare request returns no restore points. The load handler clears it
		/// before calling CancelRollback, so the cancel request is sent once.
		/// </summary>
		private Boolean         m_flgNeedCancelRollback;
		/// <summary>
		/// Null until a row is selected. It is rebuilt from the grid on each single-row selection
		/// and read by the OK handler and the fake branch of CancelRollback.
		/// </summary>
		private CRollbackPoint  m_roSelectedRollbackPoint;


		public CRollbackForm( String strDriveLetter ) {
			InitializeComponent();
			// Must run after InitializeComponent, because it replaces the font of a label that
			// InitializeComponent creates.
			AdjustComponent();
			this.m_strDriveLetter = strDriveLetter;
		}


		/// <summary>
		/// ThrowIfError runs first, so a failed request never updates the status text. Progress
		/// codes that are not listed are ignored.
		/// </summary>
		protected void On_PerformRollbackRequest_Progress( CMgmtRequest roRequestResult ) {
			try {
				roRequestResult.ThrowIfError();
				CWaitFormState roWaitFormState = GetWaitFormState();
				switch( roRequestResult.Progress ) {
					case CMgmtRequest.EProgress.DONE: {
						CloseWaitForm( true );
						break;
					}
					case CMgmtRequest.EProgress.LTFS14079I: {
						roWaitFormState.StatusField = StringResources.formWait_Rollback_Rollingback_Status;
						SetWaitFormState( roWaitFormState );
						break;
					}
					case CMgmtRequest.EProgress.LTFS14077I: {
						roWaitFormState.StatusField = StringResources.formWait_Mounting_Status;
						SetWaitFormState( roWaitFormState );
						break;
					}
				}
			} catch( Exception e ) {
				this.HandleException( e, 0 );
				CloseWaitForm( false );
			}
		}


		/// <summary>
		/// Same shape as the perform callback, but it only shows the mounting status before DONE.
		/// </summary>
		protected void On_CancelRollbackRequest_Progress( CMgmtRequest roRequestResult ) {
			try {
				roRequestResult.ThrowIfError();
				CWaitFormState roWaitFormState = GetWaitFormState();
				switch( roRequestResult.Progress ) {
					case CMgmtRequest.EProgress.DONE: {
						CloseWaitForm( true );
						break;
					}
					case CMgmtRequest.EProgress.LTFS14077I: {
						roWaitFormState.StatusField = StringResources.formWait_Mounting_Status;
						SetWaitFormState( roWaitFormState );
						break;
					}
				}
			} catch( Exception e ) {
				this.HandleException( e, 0 );
				CloseWaitForm( false );
			}
		}


		/// <summary>
		/// Runs for each progress report of the prepare request. On DONE it refills the grid
		/// with the restore points found.
		/// </summary>
		protected void On_PrepareRollbackRequest_Progress( CMgmtRequest roRequestResult ) {
			try {
				roRequestResult.ThrowIfError();
				// This callback is passed only with a CPrepareRollbackRequest. A failed cast would
				// land in the catch below and close the wait form with false.
				CPrepareRollbackRequest roConcreteRequestResult = (CPrepareRollbackRequest)roRequestResult;
				CWaitFormState roWaitformState = GetWaitFormState();
				switch( roRequestResult.Progress ) {
					case CMgmtRequest.EProgress.DONE: {
						// Clearing first means a repeated DONE replaces the rows instead of
						// appending duplicates.
						m_roRollbackPointBindingSource.Clear();
						// An empty list is handled as an error: the flag is set first, then the
						// throw sends control to the catch, which shows the drive-specific message
						// and closes the wait form with false.
						if( roConcreteRequestResult.RollbackPointList.Count < 1 ) {
							this.m_flgNeedCancelRollback = true;
							throw new LtfsMgmtLib.Exceptions.CMgmtException( String.Format( MessageResources.LTFS60088I, m_strDriveLetter ) );
						}
						foreach( var roRollbackPoint in roConcreteRequestResult.RollbackPointList ) {
							m_roRollbackPointBindingSource.Add( roRollbackPoint );
						}
						CloseWaitForm( true );
						break;
					}
					case CMgmtRequest.EProgress.LTFS14076I: {
						roWaitformState.StatusField = StringResources.formWait_Unmounting_Status;
						SetWaitFormState( roWaitformState );
						break;
					}
					case CMgmtRequest.EProgress.LTFS14078I: {
						roWaitformState.StatusField = StringResources.formWait_Rollback_Retrieving_Status;
						SetWaitFormState( roWaitformState );
						break;
					}
				}
			} catch( Exception e ) {
				this.HandleException( e, 0 );
				CloseWaitForm( false );
			}
		}


		private void On_RollbackForm_Load( object sender, EventArgs e ) {
			Boolean flgOK = false;

			try {
				// If the user declines this confirmation, no request is posted and the form closes
				// below.
				flgOK = ShowModalConfirmationForm( new CConfirmationFormState( StringResources.formConfirm_Rollback_Title, StringResources.formConfirm_RollbackUnmount_Text ) );
				if( flgOK ) {
					if( m_flgUseFake ) {
						m_roRollbackPointBindingSource.Add( new CRollbackPoint( 1, "2011-06-29 11:43:09" ) );
						m_roRollbackPointBindingSource.Add( new CRollbackPoint( 2, "2011-06-30 19:25:54" ) );
						m_roRollbackPointBindingSource.Add( new CRollbackPoint( 3, "2011-06-30 19:26:59" ) );
					} else {
						var roRequest = new CPrepareRollbackRequest();
						roRequest.DriveLetter = m_strDriveLetter;
						// The request is posted before the modal wait form opens, and the callback
						// is what closes that form.
						PostRequest( roRequest, On_PrepareRollbackRequest_Progress );
						flgOK = ShowModalWaitForm( new CWaitFormState( StringResources.formWait_Rollback_Retrieving_Titile, StringResources.formWait_Rollback_Retrieving_Text ) );
					}
				}
			} catch( Exception sE ) {
				flgOK = false;
				this.HandleException( sE, 0 );
			}

			// Reached after a declined confirmation, a false wait result or an exception. The
			// rollback is cancelled only when the prepare step found no points.
			if( !flgOK ) {
				if( m_flgNeedCancelRollback ) {
					m_flgNeedCancelRollback = false;
					CancelRollback();
				}
				Close();
			}
		}


		private void On_OKButton_Click( object sender, EventArgs e ) {
			try {
				// The checkbox is read before the confirmation dialog opens.
				bool flgEraseRecentGenerations = m_roCheckBox1.Checked;

				if( ShowModalConfirmationForm( new CConfirmationFormState( StringResources.formConfirm_Rollback_Title,
				                                                           String.Format( StringResources.formConfirm_RollbackStart_Text,
				                                                                          m_roSelectedRollbackPoint.Generation,
				                                                                          m_roSelectedRollbackPoint.DateTime ) ) ) ) {
					CPerformRollbackRequest roRequest = new CPerformRollbackRequest();
					roRequest.DriveLetter = m_strDriveLetter;
					roRequest.EraseRecentGenerations = flgEraseRecentGenerations;
					roRequest.Generation = m_roSelectedRollbackPoint.Generation;
					PostRequest( roRequest, On_PerformRollbackRequest_Progress );
					// The dialog is hidden while the wait form runs. Once the user confirms, it
					// closes whatever the wait result is; the completion form appears only on
					// true.
					Visible = false;
					if( ShowModalWaitForm( new CWaitFormState( StringResources.formWait_Rollback_Rollingback_Title,
					                                           String.Format( StringResources.formWait_Rollback_Rollingback_Text,
					                                                          m_roSelectedRollbackPoint.Generation,
					                                                          m_roSelectedRollbackPoint.DateTime ) ) ) ) {
						ShowModalCompletionForm( new CCompletionFormState( StringResources.formComplete_Rollback_Title,
						                                                   String.Format( StringResources.formComplete_Rollback_Text,
						                                                                  m_roSelectedRollbackPoint.Generation,
						                                                                  m_roSelectedRollbackPoint.DateTime ) ) );
					}
					Close();
				}
			} catch( Exception sE ) {
				this.HandleException( sE, 0 );
			}
		}


		/// <summary>
		/// CancelRollback catches its own errors, so Close always runs afterwards.
		/// </summary>
		private void On_CancelButton_Click( object sender, EventArgs e ) {
			CancelRollback();
			Close();
		}


		/// <summary>
		/// Errors are reported here and not rethrown, so callers continue and close the form.
		/// </summary>
		private void CancelRollback() {
			try {
				CCancelRollbackRequest roRequest = new CCancelRollbackRequest();
				roRequest.DriveLetter = this.m_strDriveLetter;
				PostRequest( roRequest, On_CancelRollbackRequest_Progress );
				ShowModalWaitForm( new CWaitFormState( StringResources.formWait_Rollback_Canceling_Titile, StringResources.formWait_Rollback_Canceling_Text ) );
				if( m_flgUseFake ) {
					Visible = false;
					ShowModalCompletionForm( new CCompletionFormState( StringResources.formComplete_Rollback_Title,
					                                                   String.Format( StringResources.formComplete_Rollback_Text,
					                                                                  m_roSelectedRollbackPoint.Generation,
					                                                                  m_roSelectedRollbackPoint.DateTime ) ) );
				}
			} catch( Exception e ) {
				this.HandleException( e, 0 );
			}
		}


		private void On_DataGridView1_SelectionChange( object sender, EventArgs e ) {
			// With MultiSelect off, the count is 0 or 1. Zero disables OK.
			if( m_roDataGridView1.SelectedRows.Count == 1 ) {
				m_roOKButton.Enabled = true;
				int nRow = m_roDataGridView1.SelectedRows[0].Index;
				// Column 0 is Generation and column 1 is DateTime, in the order set by the
				// designer. For example, a row showing 2 and "2011-06-30 19:25:54" yields
				// CRollbackPoint(2, "2011-06-30 19:25:54").
				int nGeneration = Convert.ToInt32( m_roDataGridView1[0, nRow].Value );
				String strDateTime = m_roDataGridView1[1, nRow].Value.ToString();
				m_roSelectedRollbackPoint = new CRollbackPoint( nGeneration, strDateTime );
			} else {
				m_roOKButton.Enabled = false;
			}
		}


		private void AdjustComponent() {
			// Uses the system dialog font face at 12 points, bold, for the heading label.
			Font roFont = new Font( SystemFonts.DialogFont.Name, 12, FontStyle.Bold );
			m_roLabel1.Font = roFont;
		}
	}
}
