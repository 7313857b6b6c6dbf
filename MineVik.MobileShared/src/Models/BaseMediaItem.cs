namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// An item a MediaGridView shows.
	/// </summary>
	public class BaseMediaItem : BaseModel
	{
	}
}
