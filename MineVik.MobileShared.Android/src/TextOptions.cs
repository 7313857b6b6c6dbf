using System;

namespace MineVik.MobileShared.Android
{
    [Flags]
    public enum TextStyle
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }

    /// <summary>
    /// Text drawn onto an image by ImageEditing.CompositeText: what, where (X, Y in pixels, Y on
    /// the baseline), in which font, size, style and colour.
    /// </summary>
    public class TextOptions
    {
        public string Text { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public string Font { get; set; }
        public double FontSize { get; set; }
        public TextStyle Style { get; set; }
        public Xamarin.Forms.Color TextColor { get; set; }
    }
}
