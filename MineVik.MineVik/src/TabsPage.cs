/*
 * Tab host page: a row of tab labels sits above one area in which every tab view fills the same
 * space and only the selected one is visible. Assigning Pages rebuilds the content, giving each
 * tab label an equal-width column and a tap that carries its index and stacking the tab views at
 * full size, then selects the first tab. SelectedPage hides and dims the others, shows the chosen
 * one, updates current_index and writes PageSelected, and setting PageSelected from outside calls
 * SelectedPage when the index is in range.
 */
using System;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;
using System.Collections.Generic;
using MineVik.MobileShared;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{    
    //main panel that contains the tabs and the view presented by the tab created originally for the ImageAnalysisPage view
    public class TabsPage : BaseContentPage
    {
        /// <summary>
        /// Holds the tab label grid first and the tab area second, and sits inside the activity
        /// indicator.
        /// </summary>
        protected StackLayout _Content; //private element for the page title bar control
        /// <summary>
        /// OnPagesChanged runs when a different list is assigned, so adding to the current list in
        /// place does not rebuild the tabs.
        /// </summary>
        public static readonly BindableProperty PagesProperty = BindableProperty.Create("Pages", typeof(List<TabView>), typeof(StepperWrapper), new List<TabView>(), BindingMode.TwoWay, null, OnPagesChanged, null, null, null);
        /// <summary>
        /// The changed callback only fires when the value differs, so SelectedPage writing this
        /// back does not call itself again.
        /// </summary>
        public static readonly BindableProperty PageSelectedProperty = BindableProperty.Create("PageSelected", typeof(int), typeof(StepperWrapper), 0, BindingMode.TwoWay, null, OnPageSelectedChanged, null, null, null);
        public List<TabView> Pages { get { return (List<TabView>)GetValue(PagesProperty); } set { SetValue(PagesProperty, value); } }
        public int PageSelected { get { return (int)GetValue(PageSelectedProperty); } set { SetValue(PageSelectedProperty, value); } }
        public Color TabsColor { get; set; }
        public Color TabsTextColor { get; set; }

        /// <summary>
        /// The index that NextPage and PreviousPage step from.
        /// </summary>
        int current_index = 0;
        
        public TabsPage() : base()
        {
            _Content = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };
            ActivityIndicator.Content = _Content;
            Content = ActivityIndicator;
        }
        
        /// <summary>
        /// Hides and dims every tab except page_index; the fade is not awaited, so IsVisible is
        /// false at once.
        /// </summary>
        protected void ResetPages(int page_index)
        {
            int index = 0;
            foreach (var page in Pages)
            {
                if (index != page_index)
                {
                    page.FadeTo(0, Constants.PAGE_TRANSITION_ANIM_MS, Easing.CubicOut);
                    page.IsVisible = false; //need this else the value page is considered a tab stop of the page            
                    page.TabLabel.Opacity = 0.5f;
                }

                index++;
            }
        }
        protected void Reset()
        {
            _Content.Children.Clear();
        }
        /// <summary>
        /// Stops at the last tab; PreviousPage stops at the first.
        /// </summary>
        protected void NextPage()
        {
            if (current_index + 1 < Pages.Count)
            {
                current_index++;
                this.SelectedPage(current_index);
            }
        }
        protected void PreviousPage()
        {
            if (current_index != 0)
            {
                current_index--;
                this.SelectedPage(current_index);
            }
        }
        /// <summary>
        /// Expects page_index inside Pages; each caller here range-checks it, except the Pages
        /// rebuild, which selects index 0.
        /// </summary>
        protected virtual void SelectedPage(int page_index)
        {            
            //deselect all the other tabs
            ResetPages(page_index);

            //display the selected tab
            _Content.RaiseChild(Pages[page_index]);
            // current_index follows the shown page, so NextPage and PreviousPage step from it.
            current_index = page_index;
            Pages[page_index].ScaleTo(1.0f, Constants.PAGE_TRANSITION_ANIM_MS);
            Pages[page_index].FadeTo(1, Constants.PAGE_TRANSITION_ANIM_MS, Easing.CubicOut);
            Pages[page_index].TabLabel.Opacity = 1.0f;
            Pages[page_index].TabFocused();
            
            //need this else the value page is considered a tab stop of the page            
            Pages[page_index].IsVisible = true;

            //update the page selected value
            PageSelected = page_index;
        }
        /// <summary>
        /// A page that is not in Pages gives -1 and is ignored.
        /// </summary>
        protected void SelectedPage(TabView page)
        {
            //deselect all the other tabs
            int index = Pages.IndexOf(page);

            if (index >= 0)
                SelectedPage(index);
        }

        //events
        static void OnPageSelectedChanged(BindableObject obj, object oldValue, object newValue)
        {
            TabsPage page = obj as TabsPage;
            if (page != null)
            {
                int index = (int)(newValue);
                int size = page.Pages.Count;
                // An out-of-range value is stored in PageSelected but changes no tab.
                if (size > 0 && index >= 0 && index <= (size - 1))
                {
                    page.SelectedPage(index);
                }
            }
        }
        /// <summary>
        /// Clears the content and builds it again from the new list.
        /// </summary>
        static void OnPagesChanged(BindableObject obj, object oldValue, object newValue)
        {
            TabsPage view = obj as TabsPage;
            if (view != null)
            {
                view.Reset();
              
                List<TabView> tabs = (List<TabView>)newValue;
                int i = 0;

                var AbsoluteLayout = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,                    
                };
               
                var MainTabGrid = new Grid
                {
                    BackgroundColor = view.TabsColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 40,
                    MinimumHeightRequest=40,
                    ColumnSpacing = 2,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition  { Height = 40 }
                    }
                };
                
                for (int k = 0; k < tabs.Count; k++)
                {
                    TabView tab = tabs[k];

                    tab.TabLabel.TextColor = view.TabsTextColor;

                    var contentView = new ContentView()
                    {
                        Content = tab.TabLabel,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    // The handler reads the index from the tap parameter, so each label selects
                    // its own tab.
                    tap.CommandParameter = k;
                    tap.Tapped += (sender, e) =>
                    {                        
                        int pie_selected = (int)((TappedEventArgs)e).Parameter;
                        view.SelectedPage(pie_selected);
                    };
                    contentView.GestureRecognizers.Add(tap);

                    // Star columns share the width equally, so each tab label gets an equal share.
                    MainTabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainTabGrid.Children.Add(contentView, k, 0);

                    // The proportional rectangle (0, 0, 1, 1) with all flags makes each tab fill
                    // the whole area, stacked on the others.
                    AbsoluteLayout.Children.Add(tab,
                     new Rectangle(0, 0, 1, 1),
                       AbsoluteLayoutFlags.All);

                    //adjust the index for next tab
                    i++;
                }
                view._Content.Children.Add(MainTabGrid);
                view._Content.Children.Add(AbsoluteLayout);
                
                // Selects the first tab when the list is rebuilt.
                view.SelectedPage(0);
            }
        }
      }
}
