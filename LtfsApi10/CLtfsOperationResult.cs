/*
 * Records one operation's outcome for COM callers as strings: operation name, status, results and
 * a timestamp. Clear empties it, and Set fills it from a method code.
 */
using LtfsMgmtLib.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace LtfsApi10
{
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("LtfsApi10.LtfsOperationResult")]
	[Guid("8F57D66E-8F20-491B-84AC-CA891BD44D61")]
	public class CLtfsOperationResult : ILtfsOperationResult
	{
		public object[] Results
		{
			get;
			internal set;
		}

		public string Operation
		{
			get;
			internal set;
		}

		public string Status
		{
			get;
			internal set;
		}

		public string TimeStamp
		{
			get;
			internal set;
		}

		internal void Clear()
		{
			Results = new object[0];
			Operation = CLtfsObject.EMethodCode.None.ToString();
			TimeStamp = "";
		}

		internal void Set(CLtfsObject.EMethodCode eOperation,string strStatus = "",
		        	IEnumerable<object> roResults = null, string strTimeStamp = null)
		{
			Operation = eOperation.ToString();
			Status = strStatus;

			// A null sequence gives an empty array; otherwise each item is stored as its ToString
			// text, so results {1, 2} become {"1", "2"}.
			int iCount = (roResults != null) ? roResults.Count() : 0;
			Results = new object[iCount];
			for(int iIndex = 0; iIndex < iCount; iIndex++)
			{
				Results[iIndex] = roResults.ElementAt(iIndex).ToString();
			}

			// Only null selects the current local time; an empty string is kept as given.
			if (strTimeStamp == null)
			{
				TimeStamp = DateTime.Now.ToString();
			}
			else
			{
				TimeStamp = strTimeStamp;
			}
		}
	}
}
