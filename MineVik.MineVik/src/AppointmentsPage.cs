/*
 * Builds a page that lists one entity's appointments as a table: a fixed row of column titles
 * above a ListView whose rows are AppointmentsCell grids. The page creates an
 * AppointmentsViewModel from the entity id and makes it the binding context. The list's items, the
 * count label under the list and the date-title sort tap all go through that view model. Each row
 * binds by property name to its item, and AppointmentItem has a property for every name the cell
 * binds. The header and row grids share column proportions so titles sit over their values.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;
using MineVik.Utility;
using MineVik.DataModel.Core;
using MineVik.DataModel;

namespace MineVik.MineVik
{
    public class AppointmentsPage : BaseContentPage
    {
        /// <summary>
        /// The entity id is passed on to the view model only; the page keeps no copy of it.
        /// </summary>
        public AppointmentsPage (string entity_id)
        {
            this.Title = Strings.title_appointments;
            // Setting the binding context here, before SetupLayout, gives every binding created
            // there a view model to resolve against from the start.
            this.BindingContext = new AppointmentsViewModel(entity_id);

            SetupLayout();
        }
    
        /// <summary>
        /// Builds the whole visual tree in code: header grid, list, count label, then the wrapping
        /// layouts, ending with the page's Content.
        /// </summary>
        void SetupLayout()
        {

            var dateTitle = new Label
            {
                Text = Strings.date_time,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The view model is looked up from BindingContext when the title is tapped, not
            // captured now, and SortCommand runs with a null parameter; the `as` cast means the
            // page's context must still be an AppointmentsViewModel at tap time.
            dateTitle.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
                    {
                        ( this.BindingContext as AppointmentsViewModel).SortCommand.Execute(null);
                    }) });


            var minTitle = new Label
            {
                Text = Strings.min,
                TextColor = Color.White,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };

            var typeTitle = new Label
            {
                Text = Strings.type,
                TextColor = Color.White,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };


            var locationTitle = new Label
            {
                Text = Strings.location,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };

            var orthodontistTitle = new Label
            {
                Text = Strings.orthodontist,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };

            var assistantTitle = new Label
            {
                Text = Strings.assistant,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };

            var patientStatusTitle = new Label
            {
                Text = Strings.status,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };



            var patiSpecialty = new Label
            {
                Text = Strings.spec_type,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center

            };


            // Widths are star-weighted 3,1,3,1,1,1,3, which is 13 shares. For example, a 660-wide
            // grid minus six 5-unit gaps leaves 630, so one share is about 48.5: date, type and
            // status get about 145 each, and the other columns get about 48.5 each.
            var cellHeader = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),

                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(25, GridUnitType.Absolute)}, 
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }, 

                }
            };

            // Column indexes here must stay in step with the cell's placement of its labels, or
            // titles will sit over the wrong values.
            cellHeader.Children.Add(dateTitle, 0, 0);
            cellHeader.Children.Add(minTitle, 1, 0);
            cellHeader.Children.Add(typeTitle, 2, 0);
            cellHeader.Children.Add(locationTitle, 3, 0);
            cellHeader.Children.Add(orthodontistTitle, 4, 0);
            cellHeader.Children.Add(assistantTitle, 5, 0);
            cellHeader.Children.Add(patientStatusTitle, 6, 0);
            // The specialty header is shown only when the feature is supported. The cell places
            // its specialty label under the same condition, so both grids keep matching columns.
            if (Program.FeatureSupported(enumAppFeature.MultiSpecialty))
            {
                cellHeader.Children.Add(patiSpecialty, 7, 0);
            }

            // With RecycleElement, cell instances are reused for different items as the list
            // scrolls. Every per-item value in AppointmentsCell therefore comes from a binding; a
            // value set directly on a cell would carry over to whatever item reuses it.
            var app_list = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                Footer = "",
                SeparatorColor = Color.Gray

            };


            app_list.ItemTemplate = new DataTemplate( typeof(AppointmentsCell));
            app_list.VerticalOptions = LayoutOptions.FillAndExpand;


            // Rows are not meant to stay selected: any selection is cleared at once, so tapping a
            // row leaves no highlight.
            app_list.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with a null item;
                // returning here stops that second call from doing anything.
                if (e.SelectedItem == null)
                {
                    return;
                }

                app_list.SelectedItem = null;

            };
                // Items come from the binding context's AppointmentList property, so replacing
                // that value on the view model refills the list.
                app_list.SetBinding(
                    ListView.ItemsSourceProperty,
                    new Binding("AppointmentList", BindingMode.Default, null, null, null)
                );

            var cnt = new Label()
            {
                Margin = 5,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };


            // The text comes from the binding context's TotalApps property and is right-aligned
            // under the list.
            cnt.SetBinding(
                Label.TextProperty,
                new Binding("TotalApps", BindingMode.Default, null, null, null)
            );

            var list_layout = new StackLayout
            {
                Spacing = 0,
      
                Children = { app_list , cnt}



            };
            list_layout.VerticalOptions = LayoutOptions.FillAndExpand;


            // The list and count label go inside the base page's ActivityIndicator container. The
            // header grid is placed beside it in page_layout, not inside it.
            ActivityIndicator.Content = list_layout;
            ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;
            var page_layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { cellHeader, ActivityIndicator }
            };


            this.Content = page_layout;
        }

    }

    /// <summary>
    /// One list row, laid out as a grid with the same columns as the page header; its binding
    /// context is the item it currently shows.
    /// </summary>
    public class AppointmentsCell :  ViewCell
    {
        public AppointmentsCell()
        {
           

            // The date text may wrap onto more lines inside the fixed row height, unlike the
            // status text, which is cut at the end.
            var dateTitle = new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };

            dateTitle.SetBinding(
                Label.TextProperty,
                new Binding("DateText", BindingMode.Default, null, null, null)
            );

            var mins = new Label {
                FontSize = 14, VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };

            mins.SetBinding(
                Label.TextProperty,
                new Binding("Mins", BindingMode.Default, null, null, null)
            );

            var type = new Label
            {
                FontSize = 14,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            type.SetBinding(
                Label.TextProperty,
                new Binding("Type", BindingMode.Default, null, null, null)
            );

            // The type label takes both its text and its text colour from the item, and its
            // container's background also comes from the item.
            type.SetBinding(
                Label.TextColorProperty,
                new Binding("TypeTextColor", BindingMode.Default, null, null, null)
            );

            // The red background is only a starting value; the TypeColor binding replaces it as
            // soon as an item is bound.
            var typeContainer = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Red,
                WidthRequest = 100,
                Content = type
            };
            typeContainer.SetBinding(
                ContentView.BackgroundColorProperty,
                new Binding("TypeColor", BindingMode.Default, null, null, null)
            );

            var location = new Label { FontSize = 14,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        VerticalTextAlignment = TextAlignment.Center };
            location.SetBinding(
                Label.TextProperty,
                new Binding("Location", BindingMode.Default, null, null, null)
            );

            var orthodontist = new Label { FontSize = 14,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            VerticalTextAlignment = TextAlignment.Center

                                            };
            orthodontist.SetBinding(
                Label.TextProperty,
                new Binding("Orthodontist", BindingMode.Default, null, null, null)
            );

            var assistant = new Label { FontSize = 14,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        VerticalTextAlignment = TextAlignment.Center
            
                                        };
            assistant.SetBinding(
                Label.TextProperty,
                new Binding("Assistant", BindingMode.Default, null, null, null)
            );

            // The status label uses a smaller font and truncates at the tail, so long statuses
            // stay on one line.
            var statuses = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            statuses.SetBinding(
                Label.TextProperty,
                new Binding("Status", BindingMode.Default, null, null, null)
            );


            statuses.SetBinding(
                Label.TextColorProperty,
                new Binding("StatusColor", BindingMode.Default, null, null, null)
            );

                       var specialty = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            specialty.SetBinding(
                Label.TextProperty,
                new Binding("PatSpecialty", BindingMode.Default, null, null, null)
            );

            // These column definitions mirror the header grid's, which keeps each value under its
            // title.
            var cell = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,

                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(40, GridUnitType.Absolute)}, 
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) } 
                }
            };

            cell.Children.Add(dateTitle, 0, 0);
            cell.Children.Add(mins, 1, 0);
            cell.Children.Add(typeContainer, 2, 0);
            cell.Children.Add(location, 3, 0);
            cell.Children.Add(orthodontist, 4, 0);
            cell.Children.Add(assistant, 5, 0);
            cell.Children.Add(statuses, 6, 0);
            // The same feature check decides the header's specialty title.
            if (Program.FeatureSupported(enumAppFeature.MultiSpecialty))
            {
                cell.Children.Add(specialty, 7, 0);
            }

            View = cell;
        }
    }

    /// <summary>
    /// Plain data for one row. The cell binds to DateText, Mins, Type, TypeTextColor, TypeColor,
    /// Location, Orthodontist, Assistant, Status, StatusColor and PatSpecialty. The class raises no
    /// change notifications, so editing an item already on screen does not update its cell.
    /// </summary>
    public class AppointmentItem
    {
        /// <summary>
        /// Holds the appointment time as a value, while DateText is the string the row actually
        /// shows.
        /// </summary>
        public DateTime DateTime { get; set;}
        public string DateText {get; set;}
        public string Mins { get; set; }
        public string Type { get; set; }

        public Color TypeTextColor { get; set; }
        public Color TypeColor { get; set; }
        public string Location { get; set; }
        public string Orthodontist { get; set; }
        public string Assistant { get; set; }
        public string Status { get; set; }
        public Color StatusColor { get; set; }
        public double StatusOpacity { get; set; }
        public string PatSpecialty { get; set; }
    }

}
