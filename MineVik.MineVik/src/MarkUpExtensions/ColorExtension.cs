using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineVik.MineVik.MarkUpExtensions
{
    /// <summary>
    /// Look up a color value from the colors resource
    /// </summary>
    [ContentProperty("Text")]
    public class ColorExtension : IMarkupExtension {
        /// <summary>
        /// Captured once per instance from the ILocalize service, which must be registered.
        /// </summary>
        readonly CultureInfo ci;
        private const string ResourceId = "MineVik.MineVik.Resources.Colors";

        public ColorExtension()
        {
            ci=DependencyService.Get<ILocalize> ().GetCurrentCultureInfo ();  
        }

        /// <summary>
        /// Name of color resource. 
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }
 
        /// <summary>
        /// Used by XAML compile. Returns the color value for the name provided in Text property.  
        /// </summary> 
        /// <param name="serviceProvider">Service provider.</param>
        public object ProvideValue (IServiceProvider serviceProvider)
        { 
            //look up 
            if (Text == null)
                return ""; 
            // Resolves the colors resource from the assembly that holds TranslateExtension.
            ResourceManager rm = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly); 
            // Returns the stored value as a string, not a Color, so the consumer must convert it.
            var translation = rm.GetString(Text, ci); 
            if (translation == null)
            {
                // An unknown name is handed back unchanged, so a literal colour value also passes
                // through.
                translation = Text; // return the Text key if lookup fails 
            }
            return translation; 
        } 
    } 
}
