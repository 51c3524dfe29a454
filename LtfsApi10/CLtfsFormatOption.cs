using LtfsMgmtLib.Requests;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace LtfsApi10
{
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("LtfsApi10.LtfsFormatOption")]
	[Guid("9BE1688B-D974-4C18-8664-F596D45C4C5A")]
	public class CLtfsFormatOption : ILtfsFormatOption
	{
		/// <summary>
		/// Initializes an object instance of the format option class.
		/// </summary>
		public CLtfsFormatOption()
		{
			// Strings start empty rather than null; ToInternalOption passes SizeFilter to
			// Regex.Match, which throws on null.
			TapeSerialNumber = "";
			TapeVolumeName = "";
			SizeFilter = "";
			NameFilter = "";
			EjectAfterFormat = false;
			PreventPolicyUpdate = false;
			DisableCompression = false;
		}


		/// <summary>
		/// Specifies which tape serial number to format.
		/// A space is used as-is for a blank tape serial number.
		/// </summary>
		public string TapeSerialNumber
		{
			get;
			set;
		}


		/// <summary>
		/// Specifies the volume label and initial character string of the tape medium to be formatted.
		/// A space is used for a blank volume name.
		/// </summary>
		public string TapeVolumeName
		{
			get;
			set;
		}


		/// <summary>
		/// Specifies the file size standard to be used 
		/// when selecting a drive that loads a tape cartridge medium 
		/// that has unused space less than the capacity.
		/// </summary>
		public string SizeFilter
		{
			get;
			set;
		}


		/// <summary>
		/// Specifies the matching conditions for selecting a drive that 
		/// loads the tape cartridge medium that matches the volume label.
		/// </summary>
		public string NameFilter
		{
			get;
			set;
		}


		/// <summary>
		/// Specifies whether the tapes is ejected 
		/// after the format operation is performed.
		/// </summary>
		public bool EjectAfterFormat
		{
			get;
			set;
		}



		/// <summary>
		/// Prevents LTFS metadata from being written on an unused partition over the LTFS format.
		/// </summary>
		public bool PreventPolicyUpdate
		{
			get;
			set;
		}


		/// <summary>
		/// Specifies whether to disable data compression when formatting tapes.
		/// </summary>
		public bool DisableCompression
		{
			get;
			set;
		}



		/// <summary>
		/// Returns this object instance as an information string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sbText = new StringBuilder();
			sbText.AppendFormat("TSN='{0}'", TapeSerialNumber);
			sbText.AppendFormat(",TVN='{0}'", TapeVolumeName);
			sbText.AppendFormat(",SF={0}", SizeFilter);
			sbText.AppendFormat(",NF={0}", NameFilter);
			sbText.AppendFormat(",EAF={0}", EjectAfterFormat);
			sbText.AppendFormat(",PPU={0}", PreventPolicyUpdate);
			sbText.AppendFormat(",NC={0}", DisableCompression);
			return sbText.ToString();
		}

		/// <summary>
		/// Converts the source object instance passed as 
		/// the argument into an internal format option object. 
		/// </summary>
		/// <param name="roSrc">Specifies the source object instance to be converted.</param>
		/// <returns>The data converted into the internal format option object.</returns>
		internal static CFormatOptions ToInternalOption(ILtfsFormatOption roSrc)
		{
			CFormatOptions roDst = new CFormatOptions();
			roDst.TapeSerialNumber = roSrc.TapeSerialNumber;
			roDst.TapeVolumeName = roSrc.TapeVolumeName;
			roDst.NameFilter = roSrc.NameFilter;
			roDst.EjectAfterFormat = roSrc.EjectAfterFormat;
			roDst.PreventPolicyUpdate = roSrc.PreventPolicyUpdate;
			roDst.DisableCompression = roSrc.DisableCompression;

			roDst.SizeFilter = roSrc.SizeFilter;

			//Separate the size filter value into a number and a unit
			Regex roRegex = new Regex(@"^(?<num>[0-9]{1,10})(?<unit>[KMG]?)B?$",
				RegexOptions.IgnoreCase);
			Match roMatch = roRegex.Match(roSrc.SizeFilter);
			// On no match, SizeFilter stays the raw text and SizeFilterUnit is not set here, e.g.
			// an empty filter or "1.5GB".
			if (roMatch.Success)
			{
				GroupCollection roGroups = roMatch.Groups;

				roDst.SizeFilter = roGroups["num"].Value;
				roDst.SizeFilterUnit = roGroups["unit"].Value;

				//It becomes "KiB", "MiB", "GiB", "B" from the divided unit such as "" or "G" etc.
				if (string.IsNullOrEmpty(roDst.SizeFilterUnit))
				{
					// A bare number or "nB" means plain bytes. Example: "100" gives "100" and "B".
					roDst.SizeFilterUnit = "B";
				}
				else
				{
					// Binary unit names are formed from the captured letter, keeping its case:
					// "10M" gives "MiB", "10m" gives "miB".
					roDst.SizeFilterUnit += "iB";
				}
			}

			return roDst;
		}
	}
}
