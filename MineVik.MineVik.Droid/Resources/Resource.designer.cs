// Resource ids of the files in this folder (layout/, drawable/, anim/, values/), as the Android build
// generates them for the app; Toolbar and Tabbar keep the values they had (MineVik.MobileShared.Droid's designer).
namespace MineVik.MineVik.Droid
{
	public partial class Resource
	{
		public partial class Animation
		{
			public const int enter_left = 2130771968;
			public const int enter_right = 2130771969;
			public const int exit_left = 2130771970;
			public const int exit_right = 2130771971;
			public const int push_left_in = 2130771972;
			public const int push_left_out = 2130771973;
			public const int push_right_in = 2130771974;
			public const int push_right_out = 2130771975;
		}

		public partial class Drawable
		{
			public const int ImageLoading = 2131165186;
			public const int fingerprint_anim = 2131165187;
			public const int no_image = 2131165188;
			public const int empty_picture = 2131165189;
		}

		public partial class Id
		{
			public const int imgImageViewer = 2131231054;
			public const int imgImageViewer2 = 2131231055;
			public const int imgToothChart = 2131231056;
			public const int ivImage = 2131231057;
			public const int mainLayout = 2131231058;
			public const int tvDescription = 2131231059;
			public const int videoPlayer = 2131231060;
			public const int watermarkLayout = 2131231061;
			public const int watermarkName = 2131231062;
			public const int imgImageViewer_Secondary = 2131231063;
		}

		public partial class Layout
		{
			public const int PatientImageViewer = 2131427449;
			public const int Tabbar = 2131427431;
			public const int Toolbar = 2131427446;
			public const int ToothChartViewerActivity = 2131427450;
			public const int AquariumPlayerActivity = 2131427451;
			public const int PatientImageGalleryPage = 2131427452;
		}

		public partial class String
		{
			public const int PatientImageViewer = 2131623936;
			public const int ToothChartImageViewer = 2131623937;
			public const int app_name = 2131623938;
			public const int Aquarium = 2131623939;
			public const int Downloading = 2131623940;
			public const int DownloadingPresentation = 2131623941;
			public const int DownloadingPresentationTimeRemaining = 2131623942;
			public const int WatermarkPresenter = 2131623943;
		}
	}
}
