using Xamarin.Forms;

namespace System
{
	internal static class DBNull
	{
		/// <summary>
		/// Represents the only instance of the DBNull class.
		/// </summary>
		/// <filterpriority>1</filterpriority>
		public static readonly object Value = DependencyService.Get<MineVik.Utility.IDBNullValue>().Value();
	}
}
