/*
 * Lists eight file formats: four image formats, then four text or document formats.
 */
namespace MineVik.MobileShared.Enumerations
{
	public enum FileType
	{
		JPG,
		PNG,
		BMP,
		GIF,
		TXT,
		XML,
		DOC,
		DOCX
	}
}
