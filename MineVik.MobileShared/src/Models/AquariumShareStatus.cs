/*
 * Two states: an item is either not shareable or shareable.
 */
namespace MineVik.MobileShared.Models
{
	public enum AquariumShareStatus
	{
		None,
		Shareable
	}
}
