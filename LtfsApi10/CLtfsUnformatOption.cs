using LtfsMgmtLib.Requests;
using System.Runtime.InteropServices;
using System.Text;

namespace LtfsApi10
{
	/// <summary>
	/// COM class for unformat options. ClassInterfaceType.None exposes members only through
	/// ILtfsUnformatOption, so that interface is the contract COM clients bind to.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("LtfsApi10.LtfsUnformatOption")]
	[Guid("ED395DA2-D71A-45C5-810D-782625073B86")]
	public class CLtfsUnformatOption : ILtfsUnformatOption
	{
		/// <summary>
		/// Initializes an object instance of the unformat option class.
		/// </summary>
		public CLtfsUnformatOption()
		{
			LongErase = false;
			EjectAfterFormat = false;
		}


		/// <summary>
		/// This option is used to turn on or off the erasing 
		/// of volume and the middle sections.
		/// </summary>
		public bool LongErase
		{
			get;
			set;
		}


		/// <summary>
		/// Specifies whether the eject tape is carried out 
		/// after the format operation is completed.
		/// </summary>
		public bool EjectAfterFormat
		{
			get;
			set;
		}


		/// <summary>
		/// Returns this object instance as an information string.
		/// </summary>
		public override string ToString()
		{
			// Output starts with a comma, e.g. ",LW=False,EAF=True", so it can be appended after
			// other text without a separator.
			StringBuilder sbText = new StringBuilder();
			sbText.AppendFormat(",LW={0}", LongErase);
			sbText.AppendFormat(",EAF={0}", EjectAfterFormat);
			return sbText.ToString();
		}

		/// <summary>
		/// Converts the source object instance passed as 
		/// the argument into an internal unformat option object. 
		/// </summary>
		/// <param name="roSrc">Specifies the source object instance to be converted.</param>
		/// <returns>The data converted into the internal unformat option object.</returns>
		internal static CUnformatOptions ToInternalOption(ILtfsUnformatOption roSrc)
		{
			// Only the two flags are copied; roSrc must not be null.
			return new CUnformatOptions()
			{
				LongErase = roSrc.LongErase,
				EjectAfterFormat = roSrc.EjectAfterFormat
			};
		}
	}
}
