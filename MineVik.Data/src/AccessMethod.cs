/*
 * Serializable data-contract enum of four access modes, with None as the zero default.
 */
using System.Runtime.Serialization;

namespace MineVik.Data
{
	[DataContract(Name = "AccessMethod", Namespace = "http://tempuri.org/")]
	public enum AccessMethod : int
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		Online,
		[EnumMember]
		Offline,
		[EnumMember]
		Local
	}
}
