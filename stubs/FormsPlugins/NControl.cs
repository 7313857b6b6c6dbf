// Stand-in for NControl / NControl.Controls (Forms side): NControlView and SvgImage as the app uses them.
// The SVG documents are named by assembly and resource (or given as text) and kept on the view for a
// platform renderer; nothing is drawn here.
using System;
using Xamarin.Forms;

namespace NControl.Abstractions
{
    public class NControlView : ContentView
    {
    }
}

namespace NControl.Controls
{
    public class SvgImage : NControl.Abstractions.NControlView
    {
        public static readonly BindableProperty SvgAssemblyTypeProperty =
            BindableProperty.Create(nameof(SvgAssemblyType), typeof(Type), typeof(SvgImage), null);

        public static readonly BindableProperty SvgResourceProperty =
            BindableProperty.Create(nameof(SvgResource), typeof(string), typeof(SvgImage), null);

        public static readonly BindableProperty SvgContentProperty =
            BindableProperty.Create(nameof(SvgContent), typeof(string), typeof(SvgImage), null);

        /// <summary>Colour substitution such as "#000000=#FFFFFF".</summary>
        public static readonly BindableProperty ColorMappingProperty =
            BindableProperty.Create(nameof(ColorMapping), typeof(string), typeof(SvgImage), null);

        /// <summary>Type whose assembly holds SvgResource as an embedded resource.</summary>
        public Type SvgAssemblyType
        {
            get { return (Type)GetValue(SvgAssemblyTypeProperty); }
            set { SetValue(SvgAssemblyTypeProperty, value); }
        }

        public string SvgResource
        {
            get { return (string)GetValue(SvgResourceProperty); }
            set { SetValue(SvgResourceProperty, value); }
        }

        /// <summary>SVG document text, used instead of SvgResource.</summary>
        public string SvgContent
        {
            get { return (string)GetValue(SvgContentProperty); }
            set { SetValue(SvgContentProperty, value); }
        }

        public string ColorMapping
        {
            get { return (string)GetValue(ColorMappingProperty); }
            set { SetValue(ColorMappingProperty, value); }
        }

        /// <summary>Asks for the image to be measured and drawn again.</summary>
        public void Refresh()
        {
            InvalidateMeasure();
        }
    }
}
