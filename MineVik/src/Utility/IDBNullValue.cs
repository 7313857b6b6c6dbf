namespace MineVik.Utility
{
	/// <summary>
	/// Platform service that hands out the platform's DBNull instance.
	/// </summary>
	public interface IDBNullValue
	{
		object Value();
	}
}
