/*
 * Gives the auto-mount service a CLogger whose component registry location is the LtfsMgr Log key
 * and the value LogAtMntSvc; returning true reports that such a location exists.
 */
using LtfsMgmtLib.Base;

namespace LtfsAtMntSvc
{
    public class CLtfsAutoMountServiceLogger : CLogger
    {
	public CLtfsAutoMountServiceLogger() : base()
	{
	}

	public CLtfsAutoMountServiceLogger(EMessageLevel eLogLevel) : base(eLogLevel)
	{
	}	

        //-- LtfsMgmtLib.Base.CLogger Member

        public override bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName)
        {
            strKeyName = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LtfsMgr\Log";
            strValueName = "LogAtMntSvc";
            return true;
        }
    }//end class: CLtfsAutoMountServiceLogger
}//end namespace: LtfsAtMntSvc
