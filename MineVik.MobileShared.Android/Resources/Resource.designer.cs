// Resource ids of the files in this folder (layout/, drawable/), as the Android build generates
// them for the library; the ids the library had keep their values.
namespace MineVik.MobileShared
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int aquarium_no_thumbnail = 2131165184;
			public const int icon = 2131165185;
		}

		public partial class Id
		{
			public const int chkBox = 2131230816;
			public const int mediaItemImage = 2131230890;
			public const int mediaItemTitle = 2131230891;
		}

		public partial class Layout
		{
			public const int MediaGridItem = 2131427378;
			public const int MediaGridView = 2131427379;
			public const int noBorderEditText = 2131427408;
			public const int rounded_edit_text = 2131427425;
		}
	}
}
