/*
 * Network contract: tests a server IP against the client's subnet and lists the client's IPs.
 */
using System.Collections.Generic;

namespace MineVik.MobileShared.Interfaces
{
	public interface INetHelper
	{
		bool IsInSameSubnet (string serverIp);
		List<string> ListOfClientIps ();
	}
}
