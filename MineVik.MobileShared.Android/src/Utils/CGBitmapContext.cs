/*
 * Alignment and stretch options for placing a bitmap; AspectFit and AspectFill are aliases for
 * Uniform and UniformToFill.
 */
namespace MineVik.MobileShared.Android.Utils
{
	public enum BitmapAlignment {
		Start,
		Center,
		End
	}

	public enum BitmapStretch {
		None,
		Fill,
		Uniform,
		UniformToFill,
		AspectFit = Uniform,
		AspectFill = UniformToFill
	}
}
