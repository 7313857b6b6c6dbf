namespace MineVik.MineVik
{
	/// <summary>
	/// The list whose AddRange raises one change for many items: the Refractored.MvvmHelpers one,
	/// under the name the app uses (an open generic type takes no using alias).
	/// </summary>
	public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
	{
	}
}
