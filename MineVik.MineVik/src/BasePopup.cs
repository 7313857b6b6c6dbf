/*
 * A popup card whose width is fixed once at construction from screen orientation and device idiom.
 * Its top and bottom margins follow orientation afterwards through PageSizeChanged, which the
 * hosting page's size-changed event is meant to call.
 */
using System;
using MineVik.MobileShared.Views;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class BasePopup : Card
    {
        public BasePopup()
        {
            // In landscape, width comes from PageHeight with 10-unit margins. In portrait, width
            // comes from PageWidth with 70-unit margins.
            if (App.PageWidth > App.PageHeight)
            {
                Margin = new Thickness(0, 10, 0, 10);
                WidthRequest = App.PageHeight - 30;
            }
            else
            {
                Margin = new Thickness(0, 70, 0, 70);
                WidthRequest = App.PageWidth - 30;
            }

            // Phones are capped at Numbers.popup_width_size, and other idioms always get 450. For
            // example, portrait with PageWidth 360 gives 330, which is kept unless it exceeds the
            // cap.
            if (WidthRequest > Numbers.popup_width_size && Device.Idiom == TargetIdiom.Phone)
            {
                WidthRequest = Numbers.popup_width_size;
            }
            else if (Device.Idiom != TargetIdiom.Phone)
            {
                WidthRequest = 450;
            }

            width_request = WidthRequest;
        }

        /// <summary>
        /// The last seen page size, plus the constructor's width, which each size change reapplies.
        /// </summary>
        double _width, _height, width_request;

        /// <summary>
        /// Meant for the SizeChanged event of the page or of the popup layout that shows this
        /// popup.
        /// </summary>
        public void PageSizeChanged(object sender, EventArgs e)
        {
            // The sender must be a VisualElement or this cast throws. Margins are recomputed only
            // on a real size change, and they then read App.PageWidth and App.PageHeight.
            var page = (VisualElement)sender;
            WidthRequest = width_request;
            MinimumWidthRequest = width_request;
            if (_width != page.Width || _height != page.Height)
            {
                _width = page.Width;
                _height = page.Height;

                AdjustDimensions();
            }
        }

        private void AdjustDimensions()
        {
            if (App.PageWidth > App.PageHeight)
            {
                Margin = new Thickness(0, 10, 0, 10);
            }
            else
            {
                Margin = new Thickness(0, 70, 0, 70);
            }
        }
    }
}
