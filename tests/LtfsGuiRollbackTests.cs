/*
 * Tests the rollback dialog through a subclass that answers every confirmation with OK and records
 * texts instead of showing them. The subclass also reads private controls by reflection. Showing
 * the form loads the tape's generations and leaves the drive pending a rollback; clicking OK then
 * runs the rollback and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using LtfsGuiRollback;
using LtfsMgmtSvcStub;

namespace Tests
{
  public class LtfsGuiRollbackTests
  {
    /// <summary>The dialog with its message boxes answered: OK to every confirmation, and the texts kept.</summary>
    private class CAnsweredRollbackForm : CRollbackForm
    {
      /// <summary>
      /// Confirmation, completion and exception texts, in the order they came.
      /// </summary>
      public List<string> Texts = new List<string>();

      public CAnsweredRollbackForm() : base("E")
      {
      }

      protected override bool ShowModalConfirmationForm(CConfirmationFormState roState)
      {
        Texts.Add(roState.TextField);
        return true;
      }

      protected override void ShowModalCompletionForm(CCompletionFormState roState)
      {
        Texts.Add(roState.TextField);
      }

      /// <summary>
      /// Exceptions are recorded, not shown, so their messages count in the order of Texts.
      /// </summary>
      public override void HandleException(Exception roExc, int nSkipStackFrame = 0)
      {
        Texts.Add(roExc.Message);
      }

      public T Field<T>(string strName)
      {
        // Reads a private instance field of CRollbackForm by name; a wrong name makes GetField
        // return null and this line throw.
        return (T)typeof(CRollbackForm).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
      }
    }

    [Fact]
    public void SelectedGenerationIsRolledBackWithRecentOnesErased()
    {
      CStandIn.Reset(3);
      var roForm = new CAnsweredRollbackForm();
      roForm.Show();
      var roGrid = roForm.Field<DataGridView>("m_roDataGridView1");
      Assert.Equal(3, roGrid.Rows.Count);
      Assert.True(CSimDrive.LoadAll()[0].RollbackPending);
      roGrid.ClearSelection();
      // Row 1 holds generation 2, as the completion text checked below shows.
      roGrid.Rows[1].Selected = true;
      // With the checkbox checked, generation 3 is erased, which leaves the count of two checked
      // below.
      roForm.Field<CheckBox>("m_roCheckBox1").Checked = true;
      roForm.Field<Button>("m_roOKButton").PerformClick();
      Assert.Contains("The volume was rolled back to generation 2 (", string.Join("|", roForm.Texts));
      Assert.True(roForm.IsDisposed);
      CSimDrive roDrive = CSimDrive.LoadAll()[0];
      Assert.Equal(2, roDrive.CurrentGeneration);
      Assert.Equal(2, roDrive.Generations.Count);
      Assert.True(roDrive.Mounted);
    }

    [Fact]
    public void TapeWithoutGenerationsTellsSoCancelsAndCloses()
    {
      CStandIn.Reset(0);
      var roForm = new CAnsweredRollbackForm();
      roForm.Show();
      // Texts[1] is the second recorded text, so the order of Texts matters here.
      Assert.StartsWith("LTFS60088I", roForm.Texts[1]);
      Assert.True(roForm.IsDisposed);
      CSimDrive roDrive = CSimDrive.LoadAll()[0];
      Assert.False(roDrive.RollbackPending);
      Assert.True(roDrive.Mounted);
    }
  }
}
