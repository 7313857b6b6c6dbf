/*
 * Plain JSON data holder that describes a server host, its local network endpoint, its user and
 * its web service version. Attributes pin each JSON name, so renaming a property keeps the wire
 * format.
 */
using System;
using MineVik.Data.Ocean;
using Newtonsoft.Json;

namespace MineVik.Data
{
	public class OceanServerInfo
	{
		[JsonProperty("ComputerName")]
		public string ComputerName { get; set; }

		[JsonProperty("LocalIpAddress")]
		public string LocalIpAddress { get; set; }

		[JsonProperty("LocalPort")]
		public int LocalPort { get; set; }

		[JsonProperty("UserName")]
		public string UserName { get; set; }

		[JsonProperty("Version")]
		public WebServiceVersion Version { get; set; }
	}
}
