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
    /// Generate a localized text
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension {
        /// <summary>
        /// Captured once per instance; later culture changes do not affect this instance.
        /// </summary>
        readonly CultureInfo ci;
        private const string ResourceId = "MineVik.MineVik.Resources.Strings";

        /// <summary>
        /// Requires an ILocalize implementation registered with DependencyService.
        /// </summary>
        public TranslateExtension()
        {
            ci=DependencyService.Get<ILocalize> ().GetCurrentCultureInfo ();  
        }

        /// <summary>
        /// Name of translation resource. 
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }
 
        /// <summary>
        /// Used by XAML compile. Returns translated text for the name provided in Text property.  
        /// </summary> 
        /// <param name="serviceProvider">Service provider.</param>
        public object ProvideValue (IServiceProvider serviceProvider)
        { 
            //look up 
            if (Text == null)
                return ""; 
            // A new ResourceManager is built on every lookup.
            ResourceManager rm = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly); 
            var translation = rm.GetString(Text, ci); 
            // A missing key shows the key itself, so untranslated text stays visible rather than
            // blank.
            if (translation == null)
            {
                translation = Text; // return the Text key if lookup fails 
            }
            return translation; 
        } 
    } 
} 
