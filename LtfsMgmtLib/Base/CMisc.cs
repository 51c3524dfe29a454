using System;
using System.Collections.Generic;
using Microsoft.Win32;
using LtfsMgmtLib.Properties;

namespace LtfsMgmtLib.Base
{
  /// <summary>Settings read from the registry.</summary>
  public static class CMisc
  {
    /// <summary>Whether the management service runs in Linear File System (LE) mode.</summary>
    public static bool IsLeMode()
    {
      var roDefaults = new Dictionary<string, object> { { InternalResources.REGVAL_LeMode, 0 } };
      return 0 != (int)GetRegistryValues(roDefaults, InternalResources.REGKEY_LTFS_Management)[InternalResources.REGVAL_LeMode];
    }

    /// <summary>Reads each value of the key, or its default where absent, in the default's type.</summary>
    /// <param name="roDefaults">value names with their defaults; a TimeSpan is read from its text form.</param>
    /// <param name="strKeyName">full registry key name, starting with HKEY_LOCAL_MACHINE.</param>
    /// <returns>value names with their values.</returns>
    public static Dictionary<string, object> GetRegistryValues(Dictionary<string, object> roDefaults, string strKeyName)
    {
      var roRet = new Dictionary<string, object>();
      foreach (KeyValuePair<string, object> roPair in roDefaults) {
        object roValue = Registry.GetValue(strKeyName, roPair.Key, null);
        if (null == roValue) {
          roRet[roPair.Key] = roPair.Value;
        }
        else if (roPair.Value is TimeSpan) {
          roRet[roPair.Key] = TimeSpan.Parse(roValue.ToString());
        }
        else {
          roRet[roPair.Key] = Convert.ChangeType(roValue, roPair.Value.GetType());
        }
      }
      return roRet;
    }
  }
}
