/*
 * Adds two bindable string values, a URI and a path, to the stock web view, both null until set.
 * The class itself loads neither one. It only stores them through the bindable-property system.
 */
using System;

using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(propertyName: "Uri", returnType: typeof(string), declaringType: typeof(CustomWebView), defaultValue: null);


        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public static readonly BindableProperty PathProperty =
            BindableProperty.Create(propertyName: "Path", returnType: typeof(string), declaringType: typeof(CustomWebView), defaultValue: null);

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
    }
}
