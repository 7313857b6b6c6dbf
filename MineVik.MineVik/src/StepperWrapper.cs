/*
 * Hosts a list of pages as a stepper, with a content area above a 55-high footer bar that holds
 * back and next controls. Every page is stacked full size in one absolute layout. The current page
 * is raised to the top at full scale and opacity, and the others shrink to 0.95 and fade to 0.
 * Replacing Pages rebuilds the stack from the current PageSelected. Changing PageSelected, either
 * from the footer taps or from outside, animates between pages. The footer taps also show or hide
 * the back and next controls at the first and last page.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class StepperWrapper : ContentView
    {
        private readonly StackLayout _layout;
        private Grid _footer;
        private AbsoluteLayout _content;

        private View _back_layout;
        private Label _back_lbl;

        private View _next_layout;
        private Label _next_lbl;

        private Button _back_button;
        private Button _next_button;

        /// <summary>
        /// The changed callback fires only when a different list is assigned; adding to or removing
        /// from the current list does not rebuild the pages.
        /// </summary>
        public static readonly BindableProperty PagesProperty =
            BindableProperty.Create ("Pages", typeof(List<ContentView>), typeof(StepperWrapper), new List<ContentView>(), BindingMode.OneWay, null, OnPagesChanged);

        public List<ContentView> Pages
        {
            get { return (List<ContentView>)GetValue (PagesProperty); }
            set { SetValue (PagesProperty, value); }
        }

        /// <summary>
        /// Set PageSelected before assigning Pages to choose the first page shown, because
        /// OnPagesChanged reads it to pick the active page.
        /// </summary>
        public static readonly BindableProperty PageSelectedProperty =
            BindableProperty.Create ("PageSelected", typeof(int), typeof(StepperWrapper), 0, BindingMode.OneWay, null, OnPageSelectedChanged);

        public int PageSelected
        {
            get { return (int)GetValue (PageSelectedProperty); }
            set { SetValue (PageSelectedProperty, value); }
        }

        public new View Content { get; set; }

        public StepperWrapper ()
        {
            _layout = new StackLayout () { Spacing = 0 };
            // The visible tree lives under base.Content; the content area and footer are children
            // of this stack.
            base.Content = _layout;

            _back_button = new Button ();
            
            _back_lbl = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            _back_layout = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(15, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    _back_button,
                    _back_lbl
                }

            };

            // Decrementing PageSelected runs OnPageSelectedChanged at once, which animates the
            // change. For example, on 3 pages at index 1, a tap goes to 0, keeps next visible and
            // hides back.
            _back_layout.GestureRecognizers.Add (new TapGestureRecognizer
            {
                Command = new Command(() => {
                    PageSelected--;

                    _next_layout.IsVisible = true;

                    if(PageSelected == 0) {
                        _back_layout.IsVisible = false;
                    }
                })
            });

            _next_button = new Button();

            _next_lbl = new Label
            {
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            _next_layout = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    _next_lbl,
                    _next_button
                }

            };


            // For example, on 3 pages at index 1, a tap goes to 2, which equals Count - 1, so next
            // is hidden and back is shown.
            _next_layout.GestureRecognizers.Add (new TapGestureRecognizer
            {
                Command = new Command(() => {
                    PageSelected++;

                    _back_layout.IsVisible = true;

                    if(PageSelected == Pages.Count-1) {
                        _next_layout.IsVisible = false;
                    }
                })
            });

            // Three equal star columns place back in the left column and next in the right one,
            // with the middle column empty. The style comes from the "Navbar" application
            // resource, which must exist for the indexer to succeed.
            _footer = new Grid {
                VerticalOptions = LayoutOptions.End,
                Style = (Style)App.Current.Resources ["Navbar"],
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                Opacity = .87,
                ColumnSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = 55 }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },

                }
            };

            _footer.Children.Add (_back_layout, 0, 0);
            _footer.Children.Add (_next_layout, 2, 0);

            _content = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            _layout.Children.Add(_content);
            _layout.Children.Add(_footer);
        }

        /// <summary>
        /// Hides both footer controls and empties the content area, so OnPagesChanged can rebuild
        /// it from the new list.
        /// </summary>
        private void Reset()
        {
            _back_layout.IsVisible = false;
            _next_layout.IsVisible = false;
            _content.Children.Clear();
        }

        /// <summary>
        /// Every page except page_index starts its shrink and fade together; the animations are not
        /// awaited, so they overlap the incoming page's animation.
        /// </summary>
        private void ResetPages(int page_index)
        {
            int i = 0;

            foreach (ContentView child in Pages)
            {
                if (i != page_index)
                {
                    child.ScaleTo(0.95, Constants.PAGE_TRANSITION_ANIM_MS);
                    child.FadeTo(0, Constants.PAGE_TRANSITION_ANIM_MS, Easing.CubicOut);
                }

                i++;
            }

        }

        /// <summary>
        /// The chosen page is raised above the others before it grows and fades in, so it draws on
        /// top while the rest fade out beneath it.
        /// </summary>
        private void SelectedPage(int page_index)
        {            
            ResetPages(page_index);

            _content.RaiseChild(Pages[page_index]);

            Pages[page_index].ScaleTo(1, Constants.PAGE_TRANSITION_ANIM_MS);
            Pages[page_index].FadeTo(1, Constants.PAGE_TRANSITION_ANIM_MS, Easing.CubicOut);
        }

        static void OnPageSelectedChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = obj as StepperWrapper;

            if (view != null)
            {
                var value = (int)newValue;

                var count = view.Pages.Count;

                // Out-of-range values and an empty list are ignored, so PageSelected can hold an
                // index with no visible effect.
                if (count != 0 && value >= 0 && value <= count - 1)
                {
                    view.SelectedPage(value);
                }
            }
        }

        static void OnPagesChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = obj as StepperWrapper;

            if (view != null)
            {
                view.Reset();

                ContentView active_page = null;

                List<ContentView> pages = (List<ContentView>)newValue;

                int i = 0;

                // Each page starts hidden at scale 0.95; only the page at PageSelected is set to
                // full scale and opacity.
                foreach (ContentView child in pages)
                {
                    child.Scale = 0.95;
                    child.Opacity = 0;

                    if (i == view.PageSelected)
                    {
                        child.Scale = 1;
                        child.Opacity = 1;

                        active_page = child;

                        // Next appears only when the active page is not the last. For example,
                        // with 3 pages and index 2, next stays hidden after Reset.
                        if(pages.Count > 1 && i < pages.Count - 1) {
                            view._next_layout.IsVisible = true;
                        }
                    }

                    // Proportional rectangle (0, 0, 1, 1) makes every page fill the content area,
                    // so pages overlap and z-order decides which one is seen.
                    view._content.Children.Add(child, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

                    i++;
                }

                if (active_page != null)
                {
                    // Later children draw above earlier ones, so the active page is raised to keep
                    // it on top of pages added after it.
                    view._content.RaiseChild(active_page);
                }
            }
        }
    }
}
