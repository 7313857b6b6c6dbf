/*
 * Unit tests that drive the shared mobile converters, views and collection types directly, with no
 * running app. Each test builds the object, feeds it ordinary inputs as well as null and empty
 * ones, and asserts on the output. The local Convert helper sends every converter call through the
 * invariant culture, so results do not depend on the machine's locale. The view test attaches
 * handlers that record what each view raises, then drives the view through its public members and
 * checks both the captured values and the view's own state.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using MineVik.MobileShared;
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xunit;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.Tests
{
    public class MobileSharedTests
    {
        /// <summary>
        /// Passes typeof(object) as the target type and no parameter, so each converter here must
        /// settle its result from the value alone.
        /// </summary>
        static object Convert(IValueConverter converter, object value)
        {
            return converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void Visibility_converters_hide_on_missing_or_empty_values()
        {
            var negate = new NegateBooleanConverter();
            Assert.Equal(false, Convert(negate, true));
            Assert.Equal(true, Convert(negate, false));
            // Null converts to true, so a binding to a missing flag acts as if the flag were
            // false.
            Assert.Equal(true, Convert(negate, null));
            // ConvertBack negates as well, so false goes back as true.
            Assert.Equal(true, negate.ConvertBack(false, typeof(bool), null, CultureInfo.InvariantCulture));

            // Both converters are held to one rule: null and "" give false (hidden), and any
            // non-empty text gives true.
            foreach (IValueConverter text_shown in new IValueConverter[] { new NonEmptyStringBoolConverter(), new StringNullConverter() })
            {
                Assert.Equal(false, Convert(text_shown, null));
                Assert.Equal(false, Convert(text_shown, ""));
                Assert.Equal(true, Convert(text_shown, "3"));
            }
        }

        [Fact]
        public void Colour_and_image_converters_fall_back_as_the_cells_expect()
        {
            var to_color = new StringToColorConverter();
            Assert.Equal(Color.White, Convert(to_color, "#FFFFFF"));
            // The leading "#" is optional, so "FF0000" still parses, to red.
            Assert.Equal(Color.FromRgb(255, 0, 0), Convert(to_color, "FF0000"));
            // Null gives Color.Default rather than throwing.
            Assert.Equal(Color.Default, Convert(to_color, null));

            // Only a value equal to the first argument (the unset colour) is swapped for black,
            // and any other colour passes through unchanged.
            var unset_to_black = new DefaultValueConverter(default(Color), Color.Black);
            Assert.Equal(Color.Black, Convert(unset_to_black, default(Color)));
            Assert.Equal(Color.Red, Convert(unset_to_black, Color.Red));

            // An empty byte array and null both fall back to the named placeholder file.
            var image = new ByteToImageFieldConverter("aquarium_no_thumbnail.png");
            Assert.Equal("aquarium_no_thumbnail.png", ((FileImageSource)Convert(image, new byte[0])).File);
            Assert.Equal("aquarium_no_thumbnail.png", ((FileImageSource)Convert(image, null)).File);
            // Only the source type is checked here, not whether the two bytes decode as an image.
            Assert.IsType<StreamImageSource>(Convert(image, new byte[] { 1, 2 }));
            // Without a placeholder name, null input gives null.
            Assert.Null(Convert(new ByteToImageFieldConverter(), null));
        }

        [Fact]
        public void Views_hand_over_what_they_were_given_and_keep_state_in_step()
        {
            var grid = new MediaGridView();
            object selected = null;
            grid.ItemSelected += (s, e) => selected = e.Content;
            var item = new AquariumPresentationItem();
            grid.OnItemSelected(item);
            Assert.Same(item, selected);

            // The document renderer casts the zoom request's Content to a Rectangle.
            var previewer = new WebViewFilePreviewer();
            object zoom = null;
            previewer.ZoomTo += (s, e) => zoom = e.Content;
            // The negative height is not normalised: the event carries exactly the rectangle that
            // was passed in.
            previewer.ZoomToRect(new Rectangle(10, 20, 200, -50));
            Assert.Equal(new Rectangle(10, 20, 200, -50), zoom);

            // IsSelected and IsChecked stay in step in both directions.
            var check = new CheckBox { IsSelected = true };
            Assert.True(check.IsChecked);
            check.IsChecked = false;
            Assert.False(check.IsSelected);

            var search = new BaseSearchBar { Text = "smith" };
            int cleared = 0, completed = 0;
            search.Cleared += (s, e) => cleared++;
            search.Completed += (s, e) => completed++;
            // Completed fires once for the button press, and shortening "smith" to "smit" does not
            // count as clearing. Only setting the text to "" raises Cleared, so each counter ends
            // at 1.
            search.OnSearchButtonPressed();
            search.Text = "smit";
            search.Text = "";
            Assert.Equal(1, completed);
            Assert.Equal(1, cleared);

            var button = new ViewButton { DisableClickAnimation = true };
            int clicks = 0;
            button.Clicked += (s, e) => clicks++;
            // The button's tap handling sits in its first gesture recognizer, and running that
            // command plays the part of a user tap. RemoveGesture then leaves the button with no
            // recognizers.
            var tap = (TapGestureRecognizer)button.GestureRecognizers[0];
            tap.Command.Execute(null);
            button.RemoveGesture();
            Assert.Equal(1, clicks);
            Assert.Empty(button.GestureRecognizers);
        }

        [Fact]
        public void Grouping_keeps_its_key_and_items_and_reports_changes()
        {
            // Items keep the order they were given (Bell before Abe) and are not sorted.
            var group = new Grouping<string, string>("Referred by", new[] { "Dr. Bell", "Dr. Abe" });
            Assert.Equal("Referred by", group.Key);
            Assert.Equal(new[] { "Dr. Bell", "Dr. Abe" }, group);

            NotifyCollectionChangedAction? change = null;
            group.CollectionChanged += (s, e) => change = e.Action;
            // Add raises CollectionChanged with the Add action, so a bound list sees the new item.
            group.Add("Dr. Cole");
            Assert.Equal(NotifyCollectionChangedAction.Add, change);
            Assert.Equal(3, group.Count);

            // Radio lists find the chosen option by the text its source shows.
            Assert.Equal("42", new RadioButtonItem { Source = 42 }.Title);
        }
    }
}
