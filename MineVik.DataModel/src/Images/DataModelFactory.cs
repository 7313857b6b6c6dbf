/*
 * Hands out new, empty instances of the image and timepoint model classes, typed only as their
 * Core interfaces, so callers never need the concrete types; each call builds a separate object.
 */
using MineVik.DataModel.Core.Images;


namespace MineVik.DataModel.Images
{
	public class DataModelFactory
	{
		public static IPatientTimepointImage GetPatientTimepointImage()
		{
			return new PatientTimepointImage();
		}

		public static IImageLayout GetImageLayout()
		{
			return new ImageLayout();
		}

		public static ILayoutImage GetLayoutImage()
		{
			return new LayoutImage();
		}

		public static IImageInfo GetImageInfo()
		{
			return new ImageInfo();
		}

		public static IImageInfo2 GetImageInfo2()
		{
			return new ImageInfo2();
		}

		public static ITimepoint GetTimepoint()
		{
			return new Timepoint();
		}
	}
}
