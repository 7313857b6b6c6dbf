/*
 * Name/value parameter pairs serializable as data contracts, and a list of them whose AddNew
 * builds, appends and returns a pair in one call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MineVik.DataModel
{
	[DataContract(Name = "CmdParam", Namespace = "")]
	public class CmdParam
	{
		[DataMember]
		public string Name = String.Empty;

		[DataMember]
		public string Value = String.Empty;
	}

	public class CmdParams:List<CmdParam>
	{
		public CmdParam AddNew(string sName, string sValue)
		{
			CmdParam prm = new CmdParam();
			prm.Name = sName;
			prm.Value = sValue;
			base.Add(prm);
			return prm;
		}
	}
}
