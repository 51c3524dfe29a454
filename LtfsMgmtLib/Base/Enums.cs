namespace LtfsMgmtLib.Base
{
  /// <summary>Levels of log messages, lowest first.</summary>
  public enum EMessageLevel
  {
    TRACE,
    DEBUG,
    INFO,
    WARNING,
    ERROR,
  }

  /// <summary>State of a drive as the management service reports it.</summary>
  public enum EDriveState
  {
    Unknown,
    INITIALIZED,
    NO_MEDIUM,
    /// <summary>A cartridge is in the drive, not yet mounted.</summary>
    TAPE_LOADED,
    LOAD_IN_PROGRESS,
    NOT_FORMATTED,
    ONLINE,
    READ_ONLY,
    FORMAT_IN_PROGRESS,
    CHECK_IN_PROGRESS,
    MediaNotReady,
    FormatRequiredMediaNotReady,
  }

  /// <summary>State of the medium in a drive.</summary>
  public enum EMediaState
  {
    Unknown,
    NoCartridge,
    Loaded,
    CleaningCartridge,
    Ejected,
  }

  /// <summary>Result of a consistency check.</summary>
  public enum ECheckStatus
  {
    SUCCESS,
    WARNING,
    FAIL,
  }
}
