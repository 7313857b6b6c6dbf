/*
 * Converts a document entry's type and extension into the icon shown for it. A folder gets one
 * image, and files get an image, PDF, document or generic icon by extension. The conversion works
 * one way only.
 */
using System;
using System.Globalization;
using MineVik.DataModel.Documents;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class FileTypeToImageSourceConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource source = null;
            if (value != null)
            {
                // The bound value must be a DocumentItem.TypeExt; any other type throws
                // InvalidCastException.
                DocumentItem.TypeExt type_ext = (DocumentItem.TypeExt)value;
                string type = type_ext.type;
                // The extension is upper-cased so that ".Png" or ".jpg" match the cases below.
                string extension = type_ext.extension.ToUpper();
            
                // Type "D" takes the folder icon whatever the extension is.
                if (type.Equals("D"))
                {
                    source = ImageSource.FromFile("folder.png");
                }
                else
                {
                    switch (extension)
                    {
                        case ".PNG":
                        case ".JPG":
                        case ".JPEG":
                        case ".BMP":
                        case ".GIF":
                            source = ImageSource.FromFile("ic_img.png");
                            break;

                        case ".PDF":
                            source = ImageSource.FromFile("ic_pdf.png");
                            break;

                        case ".TXT":
                        case ".DOC":
                        case ".DOCX":
                            source = ImageSource.FromFile("ic_doc.png");
                            break;

                        // Any extension not listed, including an empty one, falls back to the
                        // generic file icon.
                        default:
                            source = ImageSource.FromFile("ic_file.png");
                            break;
                    }
                }
            }
            
            // A null value returns a null source, so no image is shown.
            return source;            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
