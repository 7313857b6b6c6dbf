namespace MineVik.MineVik
{
	/// <summary>
	/// A BaseContentPage the Android renderer (PortraitContentPageRenderer) keeps in portrait while
	/// it is shown: the start, activation, sign-in, passcode and signing pages.
	/// </summary>
	public class PortraitContentPage : BaseContentPage
	{
	}
}
