/*
 * Reachability states: none, carrier data, WiFi, or an unknown network.
 */
namespace MineVik.MobileShared
{
	public enum NetworkStatus
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaWiFiNetwork,
		ReachableViaUnknownNetwork
	}
}
