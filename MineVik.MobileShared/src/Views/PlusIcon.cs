namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// A "+" of an upright and a level line; turned by 45 degrees it becomes an "X".
	/// </summary>
	public class PlusIcon : CrossIcon
	{
		public PlusIcon() : base(90)
		{
		}
	}
}
