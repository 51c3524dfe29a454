using LtfsMgmtLib.Base;
using System;
using System.Runtime.InteropServices;

namespace LtfsApi10
{
	/// <summary>
	/// COM class describing one drive. Instances are made only inside this assembly, since both
	/// constructors are internal.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("LtfsApi10.LtfsDrive")]
	[Guid("A057C8C5-F3B8-4ECC-8FC7-27D0A8FF4BFD")]
	public class CLtfsDrive : ILtfsDrive
	{
		/// <summary>
		/// Null when built by the parameterless constructor.
		/// </summary>
		protected CLtfsObject m_roLtfsObject = null;

		/// <summary>
		/// Initializes the object instance for exclusive use (not cannot be used by a .Net language).
		/// </summary>
		internal CLtfsDrive()
		{
			// Empty strings rather than null so COM clients never get a null string.
			DriveAddress = "";
			DriveId = "";
			DriveFirmware = "";
			DriveLetter = "";
			DriveSerial = "";
			// Unknown until a device record fills it.
			DriveState = EDriveState.Unknown.ToString();
			VolumeSerial = "";
			VolumeName = "";
			VolumeUuid = "";
		}

		/// <summary>
		/// Constructor for initializing in the internal drive device information management message of the exclusive LTFS management library.
		/// </summary>
		/// <param name="roLtfsObj">Specifies the upper-layer object for use.</param>
		/// <param name="roSrc">Specifies the internal drive device information management message.</param>
		internal CLtfsDrive(CLtfsObject roLtfsObj, CLtfsDeviceInfo roSrc)
		{
			//Save the dual[two-way] linking of this object
			m_roLtfsObject = roLtfsObj;

			DriveAddress = roSrc.DottedScsiNotation;
			DriveId = roSrc.ID;
			DriveFirmware = roSrc.DriveFirmware;
			DriveLetter = roSrc.DriveLetter;
			DriveSerial = roSrc.DriveSerial;
			VolumeSerial = roSrc.VolumeSerial;
			VolumeName = roSrc.VolumeName;
			VolumeUuid = roSrc.VolumeUUID;

			//State description are normalized in the same expression as LTO
			switch (roSrc.DriveState)
			{
			case EDriveState.MediaNotReady:
			case EDriveState.FormatRequiredMediaNotReady:
				DriveState = "MEDIA_NOT_READY";
				break;

			default:
				DriveState = roSrc.DriveState.ToString();
				break;
			}
		}

		public string DriveAddress
		{
			get;
			internal set;
		}

		public string DriveId
		{
			get;
			internal set;
		}

		public string DriveFirmware
		{
			get;
			internal set;
		}

		public string DriveLetter
		{
			get;
			internal set;
		}

		public string DriveSerial
		{
			get;
			internal set;
		}

		public string DriveState
		{
			get;
			internal set;
		}

		public string VolumeSerial
		{
			get;
			internal set;
		}

		public string VolumeName
		{
			get;
			internal set;
		}

		public string VolumeUuid
		{
			get;
			internal set;
		}
	}
}
