using System;

namespace LtfsMgmtLib.Base
{
  /// <summary>One generation on a tape that a rollback can return to.</summary>
  [Serializable]
  public class CRollbackPoint
  {
    /// <summary>Initializes a rollback point.</summary>
    /// <param name="nGeneration">generation number.</param>
    /// <param name="strDateTime">date and time the generation was written.</param>
    public CRollbackPoint(int nGeneration, string strDateTime)
    {
      Generation = nGeneration;
      DateTime = strDateTime;
    }

    /// <summary>Generation number.</summary>
    public int Generation { get; set; }

    /// <summary>Date and time the generation was written.</summary>
    public string DateTime { get; set; }
  }
}
