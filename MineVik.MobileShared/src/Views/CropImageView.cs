/*
 * Shows a picture under a crop rectangle the user can move and resize, and reports that rectangle
 * relative to the displayed picture. The picture, a touch overlay and a loading spinner are
 * stacked in one layout; in the overlay, dark panes, grid lines, corner dots and nine touch boxes
 * are placed from the crop rectangle's size and translation, so changing it moves them all. Pan
 * gestures on those boxes change the rectangle within bounds that SetupBoundaries derives from the
 * view size, margins, pixel size and orientation. Callers load bytes with SetupImage, switch
 * modes, then read GetCropRectStr or GetCurrentDimensions.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MobileShared.Views
{
    /// <summary>
    /// All state lives in fields. Every touch box shares one pan handler, and the crop rectangle's
    /// requested size and translation are the values the panes, grid, dots and touch boxes follow.
    /// </summary>
    public class CropImageView : ContentView
    {
        /// <summary>
        /// The displayed picture. Its Scale changes when the orientation turns sideways, and each
        /// change to its size or source runs OnImagePropertyChanged.
        /// </summary>
        Xamarin.Forms.Image image;
        /// <summary>
        /// Pixel size of the current image, read from the image-editing service in SetupImage. It
        /// stays null until an image with data is set, and while it is null SetupBoundaries and
        /// GetCurrentDimensions do nothing.
        /// </summary>
        ImageDimensions dimensions;
        /// <summary>
        /// Size supplied through SetupOriginalImageDimensions. GetCurrentDimensions scales its
        /// result by this width over the pixel width in dimensions.
        /// </summary>
        ImageDimensions original_dimensions;
        /// <summary>
        /// Holds the spinner that replaces the picture while no image data is set. It is added
        /// last, so it lies on top of everything else.
        /// </summary>
        ContentView ai_layout;
        /// <summary>
        /// Dark panes that cover everything outside the crop rectangle. They fade to 0.7 opacity
        /// while a pan runs and back to 0.9 when it completes.
        /// </summary>
        BoxView top_pane, bot_pane, left_pane, right_pane;
        /// <summary>
        /// Invisible touch boxes for the four edges and the middle third of the crop rectangle.
        /// OnPanUpdated compares the event sender to these fields to decide between moving and
        /// resizing.
        /// </summary>
        BoxView left_gest, right_gest, top_gest, bot_gest, center_gest;
        /// <summary>
        /// Invisible touch boxes covering the corner thirds of the crop rectangle; each resizes two
        /// edges at once.
        /// </summary>
        BoxView top_right_gest, top_left_gest, bot_right_gest, bot_left_gest;
        /// <summary>
        /// The crop rectangle. WidthRequest and HeightRequest give the crop size, and TranslationX
        /// and TranslationY give its offset from its laid-out X and Y.
        /// </summary>
        AbsoluteLayout gest_layout;
        /// <summary>
        /// Layer above the picture that holds the crop rectangle and every view placed from it.
        /// Outside crop mode it is fully transparent and lets touches pass through.
        /// </summary>
        RelativeLayout image_overlay;
        /// <summary>
        /// Rule-of-thirds lines drawn over the crop rectangle, visible only while a pan is running.
        /// </summary>
        View grid;
        double offset;//Keep track of the rotation offset
        double orientation;//Keep track of the orientation of the image
        //Keep track of the crop rectangle position
        double x;
        double y;
        /// <summary>
        /// Cumulative pan totals seen at the previous Running event of the current gesture, so each
        /// resize step applies only the increment since then. Both go back to 0 when a gesture
        /// completes.
        /// </summary>
        double last_x;
        double last_y;
        //Keep track of the boundaries for cropping
        double left_bound;
        double right_bound;
        double top_bound;
        double bot_bound;
        /// <summary>
        /// Hex colours for the grid lines and the corner dots.
        /// </summary>
        string grid_color = "#C0C0C0";
        string circle_color = "#2196F3";
        /// <summary>
        /// Smallest crop side, 60 by 60 in view units. A resize that would take a side below it
        /// sets that side to exactly 60 instead.
        /// </summary>
        int minimum_crop_dimen_width = 60;
        int minimum_crop_dimen_height = 60;

        /// <summary>
        /// Raised once for each completed pan gesture, after the new translation has been stored in
        /// x and y.
        /// </summary>
        public event EventHandler<EventArgs> Crop;
        /// <summary>
        /// Raised after every Running update of a pan, whether or not a bound or the minimum
        /// stopped the change.
        /// </summary>
        public event EventHandler<EventArgs> ChangedDimensions;

        /// <summary>
        /// original_dimensions is created before anything else, so SetupOriginalImageDimensions and
        /// GetCurrentDimensions can use it before any image is loaded.
        /// </summary>
        public CropImageView()
        {
            original_dimensions = new ImageDimensions();
            InitializeViews();
        }

        #region Public Methods
        /// <summary>Sets the orientation of the image to the given angle</summary>
        /// <param name="angle">Angle in degrees.</param>
        /// <param name="time">Duration of the rotation animation.</param>
        public void SetImageOrientation(double angle, uint time = 25)
        {
            // C# remainder keeps the sign of the angle, so -90 stays -90 here and the next line
            // turns it into 270; 450 becomes 90.
            angle = angle % 360;
            double local_offset = angle >= 0 ? angle : angle + 360;
            // Default ratio used to scale the crop rectangle below. The branches replace it only
            // when the orientation crosses between upright (0 or 180) and sideways (90 or 270).
            double Aspect_Ratio = image.Height / image.Width;
            // Sideways back to upright: the picture's scale returns to 1 and the bounds are
            // rebuilt from the unscaled width. The comparisons are exact, so only the four
            // quarter-turn angles can enter either branch.
            if ((local_offset.Equals(0) || local_offset.Equals(180)) && (orientation.Equals(90) || orientation.Equals(270)))
            {
                image.Scale = 1;
                SetupBoundaries(image.Width, local_offset);
                Aspect_Ratio = image.Height / image.Width;
            }
            else if ((local_offset.Equals(90) || local_offset.Equals(270)) && (orientation.Equals(0) || orientation.Equals(180)))
            {
                // Upright to sideways: the picture is scaled by width over height so it fits once
                // turned. For a view 300 wide and 400 high the scale is 0.75, the bounds are built
                // from a width of 225, and the ratio becomes 0.75.
                image.Scale = image.Width / image.Height;
                SetupBoundaries(image.Scale * image.Width, local_offset);
                Aspect_Ratio = image.Width / image.Height;
            }



            //Adjust the crop rectangle according to angle
            var temp_width = gest_layout.WidthRequest;
            var temp_height = gest_layout.HeightRequest;
            // Swaps the crop rectangle's width and height and scales each by the ratio. This runs
            // on every call, including those where neither branch above fired. A 200 by 100
            // rectangle with ratio 0.75 becomes 75 wide and 150 high.
            gest_layout.WidthRequest = temp_height * Aspect_Ratio;
            // Each size change in this class sets the matching minimum request to the same value
            // as the request.
            gest_layout.MinimumWidthRequest = gest_layout.WidthRequest;
            gest_layout.HeightRequest = temp_width * Aspect_Ratio;
            gest_layout.MinimumHeightRequest = gest_layout.HeightRequest;
            // Turns the translation vector a quarter turn and scales it: (x, y) becomes (y times
            // the ratio, minus x times the ratio). With ratio 0.75, a translation of (40, 20)
            // becomes (15, -30).
            var tempX = gest_layout.TranslationX;
            var tempY = gest_layout.TranslationY;
            gest_layout.TranslationX = tempY * Aspect_Ratio;
            gest_layout.TranslationY = tempX * Aspect_Ratio * -1;

            // Stored before rotating, so RotateTo receives the new orientation plus any extra
            // angle from SetImageRotation; the rotation animates over time milliseconds.
            orientation = local_offset;
            image.RotateTo(orientation + offset, time);
        }

        /// <summary>
        /// Finds the edges of the picture as shown, centred in this view inside the image margins.
        /// img_width is the displayed width, and the height follows from the pixel aspect ratio; at
        /// 90 or 270 the two swap. For a 400 by 600 view with no margins, width 400 and 1000 by 500
        /// pixels, the height is 200, giving top 200, left 0, right 400, bottom 400. At 90 the box
        /// is 200 wide and 400 high, giving left 100, top 100, right 300, bottom 500.
        /// </summary>
        void SetupBoundaries(double img_width, double angle)
        {
            // Without pixel dimensions the previous bounds stay, which are all zero before the
            // first image.
            if (dimensions != null)
            {
                var temp_height = img_width * dimensions.Height / dimensions.Width;

                if (angle.Equals(90) || angle.Equals(270))
                {
                    //Swap Width and Height
                    temp_height = img_width;
                    img_width = img_width * dimensions.Height / dimensions.Width;
                }
                //Find top boundary of image
                top_bound = (this.Height - image.Margin.Top - image.Margin.Bottom - temp_height) / 2 + image.Margin.Top;

                //Find left boundary of image
                left_bound = (this.Width - image.Margin.Left - image.Margin.Right - img_width) / 2 + image.Margin.Left;

                //Find right boundary of image
                right_bound = left_bound + img_width;

                //Find bottom boundary of image
                bot_bound = top_bound + temp_height;
            }
        }

        /// <summary>
        /// Gives the picture and the crop rectangle the same margin so both are laid out in the
        /// same area. SetupBoundaries subtracts the image margins when it centres the bounds, but
        /// the bounds are only rebuilt on the next size change or orientation switch, not here.
        /// </summary>
        public void SetImageMargin(double left, double top, double right, double bot)
        {
            image.Margin = new Thickness(left, top, right, bot);
            gest_layout.Margin = new Thickness(left, top, right, bot);
        }

        /// <summary>
        /// Sets an extra angle that is added on top of the orientation. It changes neither the
        /// bounds nor the crop rectangle; SetImageOrientation keeps adding it until DisableCropMode
        /// sets it back to 0.
        /// </summary>
        public void SetImageRotation(double angle, uint time = 25)
        {
            offset = angle;
            image.RotateTo(orientation + angle, time);
        }

        /// <summary>
        /// With data, hides the spinner and shows the picture. The stream factory builds a new
        /// MemoryStream over the same array each time it is called. Setting Source runs
        /// OnImagePropertyChanged, which moves the crop rectangle back to zero translation. Null or
        /// empty data shows the spinner again and keeps the previous pixel dimensions.
        /// </summary>
        public void SetupImage(byte[] image_data)
        {
            if (image_data != null && image_data.Length > 0)
            {
                ai_layout.IsVisible = false;
                image.IsVisible = true;
                image.Source = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(image_data);
                });

                // The pixel size returned here drives SetupBoundaries and GetCurrentDimensions
                // from now on.
                dimensions = DependencyService.Get<IImageEditing>().GetImageDimensions(image_data);
            }
            else
            {
                ai_layout.IsVisible = true;
                image.IsVisible = false;
            }
        }

        /// <summary>
        /// Stores the size GetCurrentDimensions scales its result to; while either value is zero
        /// that method returns an unfilled result.
        /// </summary>
        public void SetupOriginalImageDimensions(int width, int height)
        {
            original_dimensions.Width = width;
            original_dimensions.Height = height;
        }

        /// <summary>
        /// Shows the overlay and lets it take touches; the crop rectangle keeps its current size
        /// and position.
        /// </summary>
        public void EnableCropMode()
        {
            image_overlay.Opacity = 1;
            image_overlay.InputTransparent = false;
        }

        /// <summary>
        /// Undoes rotation at once (duration 0), hides the overlay and stops it taking touches, and
        /// sizes the crop rectangle to the whole view. The rectangle's translation and the
        /// committed x and y keep their values.
        /// </summary>
        public void DisableCropMode()
        {
            //Reset values
            offset = 0;
            orientation = 0;
            image.Scale = 1;
            image.RotateTo(0, 0);
            this.BackgroundColor = Color.Black;
            image_overlay.Opacity = 0;
            image_overlay.InputTransparent = true;
            gest_layout.WidthRequest = this.Width;
            gest_layout.MinimumWidthRequest = gest_layout.WidthRequest;
            gest_layout.HeightRequest = this.Height;
            gest_layout.MinimumHeightRequest = gest_layout.HeightRequest;
        }
        /// <summary>
        /// Estimates the crop size in the units of original_dimensions: the crop's share of the
        /// displayed picture, times the pixel size, times original width over pixel width. With
        /// 1000 by 500 pixels, an original of 2000 by 1000, a displayed picture of 400 by 200 and a
        /// 200 by 100 crop, the ratio is 2, both shares are 0.5, and the result is 1000 by 500.
        /// </summary>
        public ImageDimensions GetCurrentDimensions()
        {
            ImageDimensions dim = new ImageDimensions();

            if (dimensions != null)
            {
                if (!dimensions.Width.Equals(0)
                    && !dimensions.Height.Equals(0)
                    && !original_dimensions.Width.Equals(0)
                    && !original_dimensions.Height.Equals(0))
                {
                    // One ratio, taken from the widths, scales both sides.
                    var ratio = original_dimensions.Width / dimensions.Width;

                    var img_width = right_bound - left_bound;
                    var img_height = bot_bound - top_bound;

                    // These shares use the requested size, not the rendered one, and unlike
                    // GetCropRectStr they are not clamped.
                    float width_ratio = (float)(gest_layout.WidthRequest / img_width);
                    float height_ratio = (float)(gest_layout.HeightRequest / img_height);

                    dim.Width = ratio * (width_ratio * dimensions.Width);
                    dim.Height = ratio * (height_ratio * dimensions.Height);
                }
            }

            return dim;
        }

        /// <summary>
        /// Builds "x,y,width,height" as fractions of the displayed picture's bounds. The position
        /// is the laid-out X or Y plus the translation; with left bound 0, picture width 400, X 0
        /// and TranslationX 100, x is 0.25.
        /// </summary>
        public string GetCropRectStr()
        {
            // When both translations are exactly zero the result is an empty string, even if the
            // rectangle was resized.
            if (!gest_layout.TranslationX.Equals(0) || !gest_layout.TranslationY.Equals(0))
            {
                var img_width = right_bound - left_bound;
                var img_height = bot_bound - top_bound;

                var x_ratio = (float)(((gest_layout.X + gest_layout.TranslationX) - left_bound) / img_width);
                var y_ratio = (float)(((gest_layout.Y + gest_layout.TranslationY) - top_bound) / img_height);
                var width_ratio = (float)(gest_layout.WidthRequest / img_width);
                var height_ratio = (float)(gest_layout.HeightRequest / img_height);

                // Each value is clamped to 0..1 on its own, so x plus width can still be above 1.
                x_ratio = Clamp(x_ratio, 0, 1);
                y_ratio = Clamp(y_ratio, 0, 1);
                width_ratio = Clamp(width_ratio, 0, 1);
                height_ratio = Clamp(height_ratio, 0, 1);

                // Formatted with the invariant culture, so the number format does not depend on the
                // device settings.
                return x_ratio.ToString(CultureInfo.InvariantCulture) + "," + y_ratio.ToString(CultureInfo.InvariantCulture) + "," + width_ratio.ToString(CultureInfo.InvariantCulture) + "," + height_ratio.ToString(CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        #endregion

        #region UI Logic
        /// <summary>
        /// Shared handler for all nine touch boxes. Started dims the panes less and shows the grid;
        /// Running moves or resizes the crop rectangle depending on which box sent the event;
        /// Completed stores the translation, clears the per-gesture totals, restores the panes,
        /// hides the grid and raises Crop.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    top_pane.FadeTo(0.7, 100);
                    bot_pane.FadeTo(0.7, 100);
                    left_pane.FadeTo(0.7, 100);
                    right_pane.FadeTo(0.7, 100);
                    grid.FadeTo(1, 100);
                    break;
                case GestureStatus.Running:
                    // Moves by the committed translation plus the running pan, each axis checked
                    // on its own. If an edge would reach a bound, the translation is set so that
                    // edge lies exactly on it: X 50, left bound 20, x 0 and TotalX -40 give 10,
                    // which is not above 20, so the translation becomes -30.
                    if (sender == center_gest)
                    {
                        double total_x_left = 0;
                        double total_y_top = 0;

                        //Correct x translation if crop layout goes out of boundaries x wise
                        if (gest_layout.X + x + e.TotalX > left_bound && gest_layout.X + gest_layout.Width + x + e.TotalX < right_bound)
                        {
                            total_x_left = x + e.TotalX;
                        }
                        else if (gest_layout.X + x + e.TotalX <= left_bound)
                        {
                            total_x_left = -(gest_layout.X - left_bound);
                        }
                        else
                        {
                            // The right-side clamp uses the rendered Width, putting the
                            // rectangle's right edge exactly on right_bound.
                            total_x_left = right_bound - (gest_layout.X + gest_layout.Width);
                        }

                        //Correct y translation if crop layout goes out of boundaries y wise
                        if (gest_layout.Y + y + e.TotalY > top_bound && gest_layout.Y + gest_layout.Height + y + e.TotalY < bot_bound)
                        {
                            total_y_top = y + e.TotalY;
                        }
                        else if (gest_layout.Y + y + e.TotalY <= top_bound)
                        {
                            total_y_top = -(gest_layout.Y - top_bound);
                        }
                        else
                        {
                            total_y_top = bot_bound - (gest_layout.Y + gest_layout.Height);
                        }

                        // The move animates over 15 ms; x and y are only updated from the
                        // translation when the gesture completes.
                        gest_layout.TranslateTo(total_x_left, total_y_top, 15);
                    }
                    else if (sender == top_left_gest)
                    {
                        // added_height is the change in drag since the previous event; dragging up
                        // lowers TotalY, so a positive value grows the height. With last_y -10 and
                        // TotalY -25, the increment is 15: height grows by 15 and TranslationY
                        // drops by 7.5.
                        var added_height = last_y - e.TotalY;

                        // A change that would leave the side under the minimum sets it to 60 and
                        // leaves the translation alone.
                        if (gest_layout.HeightRequest + added_height < minimum_crop_dimen_width)
                        {
                            gest_layout.HeightRequest = minimum_crop_dimen_height;
                            gest_layout.MinimumHeightRequest = minimum_crop_dimen_height;
                        }
                        else
                        {
                            // While the check fails the growth is skipped, but last_y is still
                            // updated below, so that part of the drag is dropped rather than
                            // applied later.
                            if (CheckTopBoundary(e.TotalY))
                            {
                                gest_layout.HeightRequest += added_height;
                                gest_layout.MinimumHeightRequest += added_height;
                                // Only half the change goes into the translation: adding 20 to the
                                // height moves TranslationY by -10.
                                gest_layout.TranslationY += (-added_height / 2);
                            }
                        }
                        last_y = e.TotalY;

                        // Same step for the left edge: dragging left lowers TotalX and grows the
                        // width.
                        var added_width = last_x - e.TotalX;

                        if (gest_layout.WidthRequest + added_width < minimum_crop_dimen_width)
                        {
                            gest_layout.WidthRequest = minimum_crop_dimen_width;
                            gest_layout.MinimumWidthRequest = minimum_crop_dimen_width;
                        }
                        else
                        {
                            if (CheckLeftBoundary(e.TotalX))
                            {
                                gest_layout.WidthRequest += added_width;
                                gest_layout.MinimumWidthRequest += added_width;
                                gest_layout.TranslationX += (-added_width / 2);
                            }
                        }
                        last_x = e.TotalX;
                    }
                    else if (sender == top_right_gest)
                    {
                        // Top edge as for the top-left corner; the right edge grows when the drag
                        // goes right, so its width change is subtracted.
                        var added_height = last_y - e.TotalY;

                        if (gest_layout.HeightRequest + added_height < minimum_crop_dimen_width)
                        {
                            gest_layout.HeightRequest = minimum_crop_dimen_height;
                            gest_layout.MinimumHeightRequest = minimum_crop_dimen_height;
                        }
                        else
                        {
                            if (CheckTopBoundary(e.TotalY))
                            {
                                gest_layout.HeightRequest += added_height;
                                gest_layout.MinimumHeightRequest += added_height;
                                gest_layout.TranslationY += (-added_height / 2);
                            }
                        }

                        last_y = e.TotalY;

                        // Dragging right raises TotalX, making added_width negative; subtracting
                        // it grows the width and moves TranslationX right by half. With last_x 0
                        // and TotalX 20, the width grows by 20 and TranslationX by 10.
                        var added_width = last_x - e.TotalX;

                        if (gest_layout.WidthRequest - added_width < minimum_crop_dimen_width)
                        {
                            gest_layout.WidthRequest = minimum_crop_dimen_width;
                            gest_layout.MinimumWidthRequest = minimum_crop_dimen_width;
                        }
                        else
                        {
                            if (CheckRightBoundary(e.TotalX))
                            {
                                gest_layout.WidthRequest -= added_width;
                                gest_layout.MinimumWidthRequest -= added_width;
                                gest_layout.TranslationX -= (added_width / 2);
                            }
                        }
                        last_x = e.TotalX;
                    }
                    else if (sender == bot_left_gest)
                    {
                        // The bottom edge grows when dragging down, so the height change is
                        // subtracted and checked against bot_bound; the left edge follows the
                        // top-left rule.
                        var added_height = last_y - e.TotalY;

                        if (gest_layout.HeightRequest - added_height < minimum_crop_dimen_width)
                        {
                            gest_layout.HeightRequest = minimum_crop_dimen_height;
                            gest_layout.MinimumHeightRequest = minimum_crop_dimen_height;
                        }
                        else
                        {
                            if (CheckBotBoundary(e.TotalY))
                            {
                                gest_layout.HeightRequest -= added_height;
                                gest_layout.MinimumHeightRequest -= added_height;
                                gest_layout.TranslationY -= (added_height / 2);
                            }
                        }

                        last_y = e.TotalY;

                        var added_width = last_x - e.TotalX;

                        if (gest_layout.WidthRequest + added_width < minimum_crop_dimen_width)
                        {
                            gest_layout.WidthRequest = minimum_crop_dimen_width;
                            gest_layout.MinimumWidthRequest = minimum_crop_dimen_width;
                        }
                        else
                        {
                            if (CheckLeftBoundary(e.TotalX))
                            {
                                gest_layout.WidthRequest += added_width;
                                gest_layout.MinimumWidthRequest += added_width;
                                gest_layout.TranslationX += (-added_width / 2);
                            }
                        }
                        last_x = e.TotalX;
                    }
                    else if (sender == bot_right_gest)
                    {
                        // Both changes are subtracted, so dragging down and right grows the
                        // rectangle, limited by the bottom and right bounds.
                        var added_height = last_y - e.TotalY;

                        if (gest_layout.HeightRequest - added_height < minimum_crop_dimen_width)
                        {
                            gest_layout.HeightRequest = minimum_crop_dimen_height;
                            gest_layout.MinimumHeightRequest = minimum_crop_dimen_height;
                        }
                        else
                        {
                            if (CheckBotBoundary(e.TotalY))
                            {
                                gest_layout.HeightRequest -= added_height;
                                gest_layout.MinimumHeightRequest -= added_height;
                                gest_layout.TranslationY -= (added_height / 2);
                            }
                        }

                        last_y = e.TotalY;

                        var added_width = last_x - e.TotalX;

                        if (gest_layout.WidthRequest - added_width < minimum_crop_dimen_width)
                        {
                            gest_layout.WidthRequest = minimum_crop_dimen_width;
                            gest_layout.MinimumWidthRequest = minimum_crop_dimen_width;
                        }
                        else
                        {
                            if (CheckRightBoundary(e.TotalX))
                            {
                                gest_layout.WidthRequest -= added_width;
                                gest_layout.MinimumWidthRequest -= added_width;
                                gest_layout.TranslationX -= (added_width / 2);
                            }
                        }
                        last_x = e.TotalX;
                    }
                    else if (sender == bot_gest)
                    {
                        // Edge boxes change one axis only and leave the other running total
                        // untouched.
                        var added_height = last_y - e.TotalY;

                        if (gest_layout.HeightRequest - added_height < minimum_crop_dimen_width)
                        {
                            gest_layout.HeightRequest = minimum_crop_dimen_height;
                            gest_layout.MinimumHeightRequest = minimum_crop_dimen_height;
                        }
                        else
                        {
                            if (CheckBotBoundary(e.TotalY))
                            {
                                gest_layout.HeightRequest -= added_height;
                                gest_layout.MinimumHeightRequest -= added_height;
                                gest_layout.TranslationY -= (added_height / 2);
                            }
                        }

                        last_y = e.TotalY;
                    }
                    else if (sender == top_gest)
                    {
                        // Top edge only, with the same rule as the top half of the top corners.
                        var added_height = last_y - e.TotalY;

                        if (gest_layout.HeightRequest + added_height < minimum_crop_dimen_width)
                        {
                            gest_layout.HeightRequest = minimum_crop_dimen_height;
                            gest_layout.MinimumHeightRequest = minimum_crop_dimen_height;
                        }
                        else
                        {
                            if (CheckTopBoundary(e.TotalY))
                            {
                                gest_layout.HeightRequest += added_height;
                                gest_layout.MinimumHeightRequest += added_height;
                                gest_layout.TranslationY += (-added_height / 2);
                            }
                        }

                        last_y = e.TotalY;
                    }
                    else if (sender == right_gest)
                    {
                        // Right edge only: the width changes by the negated increment, checked
                        // against right_bound.
                        var added_width = last_x - e.TotalX;

                        if (gest_layout.WidthRequest - added_width < minimum_crop_dimen_width)
                        {
                            gest_layout.WidthRequest = minimum_crop_dimen_width;
                            gest_layout.MinimumWidthRequest = minimum_crop_dimen_width;
                        }
                        else
                        {
                            if (CheckRightBoundary(e.TotalX))
                            {
                                gest_layout.WidthRequest -= added_width;
                                gest_layout.MinimumWidthRequest -= added_width;
                                gest_layout.TranslationX -= (added_width / 2);
                            }
                        }
                        last_x = e.TotalX;
                    }
                    else if (sender == left_gest)
                    {
                        // Left edge only: a leftward drag grows the width, checked against
                        // left_bound.
                        var added_width = last_x - e.TotalX;

                        if (gest_layout.WidthRequest + added_width < minimum_crop_dimen_width)
                        {
                            gest_layout.WidthRequest = minimum_crop_dimen_width;
                            gest_layout.MinimumWidthRequest = minimum_crop_dimen_width;
                        }
                        else
                        {

                            if (CheckLeftBoundary(e.TotalX))
                            {
                                gest_layout.WidthRequest += added_width;
                                gest_layout.MinimumWidthRequest += added_width;
                                gest_layout.TranslationX += (-added_width / 2);

                            }
                        }
                        last_x = e.TotalX;
                    }
                    // For center moves this is raised while the TranslateTo animation is still
                    // running, since the call is not awaited.
                    OnChangedDimensions();                  
                    break;
                case GestureStatus.Completed:
                    // Reads the translation as it is now; if the 15 ms move is still animating,
                    // the value reached so far is stored.
                    x = gest_layout.TranslationX;
                    y = gest_layout.TranslationY;
                    // With the totals cleared, the first increment of the next gesture equals its
                    // first cumulative total.
                    last_x = 0;
                    last_y = 0;
                    top_pane.FadeTo(0.9, 100);
                    bot_pane.FadeTo(0.9, 100);
                    left_pane.FadeTo(0.9, 100);
                    right_pane.FadeTo(0.9, 100);
                    grid.FadeTo(0, 100);
                    
                    // Raised after x and y are stored, so a handler reading GetCropRectStr sees
                    // the settled position.
                    OnCrop();
                    break;
                default:
                    break;
            }
            // Relayout makes the panes, grid, dots and touch boxes reread the rectangle's new size
            // and translation through their constraints.
            image_overlay.ForceLayout();//Deals with weird overlay rendering bug
        }

        /// <summary>
        /// Builds the grid as a RelativeLayout sized by its parent: a 2-unit line on each side plus
        /// lines at one and two thirds of each axis. The constraints set the sizes, so the third
        /// lines come out 2 wide despite requesting 1. The grid starts invisible and input
        /// transparent, so it never takes the pan gestures.
        /// </summary>
        View BuildGrid()
        {
            var temp_top_line = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                HeightRequest = 2,
                MinimumHeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            
            var temp_bot_line = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                HeightRequest = 2,
                MinimumHeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            
            var temp_left_line = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                WidthRequest = 2,
                MinimumWidthRequest = 2,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            
            var temp_right_line = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                WidthRequest = 2,
                MinimumWidthRequest = 2,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            
            var temp_left_third = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                WidthRequest = 1,
                MinimumWidthRequest = 1,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            
            var temp_right_third = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                WidthRequest = 1,
                MinimumWidthRequest = 1,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            
            var temp_top_third = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                HeightRequest = 1,
                MinimumHeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            
            var temp_bot_third = new BoxView
            {
                BackgroundColor = Color.FromHex(grid_color),
                HeightRequest = 1,
                MinimumHeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            
            // combine all grid lines together and add to layout with default visibility
            RelativeLayout temp_grid = new RelativeLayout
            {
                Opacity = 0,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // The bottom and right lines start at the full height or width, so they lie just
            // outside the grid's area.
            temp_grid.Children.Add(temp_top_line, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(2));
            temp_grid.Children.Add(temp_bot_line, Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Height; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(2));
            temp_grid.Children.Add(temp_left_line, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(2), Constraint.RelativeToParent((parent) => { return parent.Height; }));
            temp_grid.Children.Add(temp_right_line, Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(0), Constraint.Constant(2), Constraint.RelativeToParent((parent) => { return parent.Height; }));
            // At a width of 400 the vertical third lines sit at about 133.3 and 266.7.
            temp_grid.Children.Add(temp_left_third, Constraint.RelativeToParent((parent) => { return parent.Width / 3; }), Constraint.Constant(0), Constraint.Constant(2), Constraint.RelativeToParent((parent) => { return parent.Height; }));
            temp_grid.Children.Add(temp_right_third, Constraint.RelativeToParent((parent) => { return parent.Width / 3 * 2; }), Constraint.Constant(0), Constraint.Constant(2), Constraint.RelativeToParent((parent) => { return parent.Height; }));
            temp_grid.Children.Add(temp_top_third, Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Height / 3; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(2));
            temp_grid.Children.Add(temp_bot_third, Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Height / 3 * 2; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(2));
            
            return temp_grid;
        }

        /// <summary>
        /// Later children draw over earlier ones: the overlay covers the picture and the spinner
        /// covers both. Inside the overlay the touch boxes, added last, lie above the panes, grid
        /// and dots, and every child after the crop rectangle is placed from its X, Y, size and
        /// translation.
        /// </summary>
        void InitializeViews()
        {
            // Aspect fit keeps the whole picture visible inside the view.
            image = new Xamarin.Forms.Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            image.PropertyChanged += OnImagePropertyChanged;
            
            image_overlay = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            gest_layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            
            image_overlay.Children.Add(gest_layout, Constraint.RelativeToParent((parent) => { return parent.X; }), Constraint.RelativeToParent((parent) => { return parent.Y; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));
            
            top_pane = new BoxView
            {
                Opacity = 0.9,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            bot_pane = new BoxView
            {
                Opacity = 0.9,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            left_pane = new BoxView
            {
                Opacity = 0.9,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            right_pane = new BoxView
            {
                Opacity = 0.9,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            
            // The panes frame the rectangle: the top pane runs from 0 to its top edge, the bottom
            // pane starts at its bottom edge and is as tall as the overlay, and the side panes
            // only span its height. A rectangle at x 100 and 200 wide in a 400-wide overlay gets a
            // left pane 100 wide and a right pane starting at 300 and 300 wide.
            image_overlay.Children.Add(top_pane, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }));
            image_overlay.Children.Add(bot_pane, Constraint.Constant(0), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height; }), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return parent.Height; }));
            image_overlay.Children.Add(left_pane, Constraint.Constant(0), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height; }));
            image_overlay.Children.Add(right_pane, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return parent.Width - (sibling.X + sibling.TranslationX); }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height; }));
            
            //Add grid
            grid = BuildGrid();
            // The grid follows the rectangle's position and size exactly.
            image_overlay.Children.Add(grid, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height; }));

            //Add corner detectors
            var top_left_corner = new BoxView
            {
                BackgroundColor = Color.FromHex(circle_color),
                HeightRequest = 10,
                MinimumHeightRequest = 10,
                WidthRequest = 10,
                MinimumWidthRequest = 10,
                CornerRadius = 5,
                TranslationX = -5,
                TranslationY = -5,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            var top_right_corner = new BoxView
            {
                BackgroundColor = Color.FromHex(circle_color),
                HeightRequest = 10,
                MinimumHeightRequest = 10,
                WidthRequest = 10,
                MinimumWidthRequest = 10,
                CornerRadius = 5,
                TranslationX = -5,
                TranslationY = -5,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            var bot_left_corner = new BoxView
            {
                BackgroundColor = Color.FromHex(circle_color),
                HeightRequest = 10,
                MinimumHeightRequest = 10,
                WidthRequest = 10,
                MinimumWidthRequest = 10,
                CornerRadius = 5,
                TranslationX = -5,
                TranslationY = -5,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            var bot_right_corner = new BoxView
            {
                BackgroundColor = Color.FromHex(circle_color),
                HeightRequest = 10,
                MinimumHeightRequest = 10,
                WidthRequest = 10,
                MinimumWidthRequest = 10,
                CornerRadius = 5,
                TranslationX = -5,
                TranslationY = -5,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            
            // Dots sit on the four corners at a fixed 10 by 10; with radius 5 and a -5
            // translation, each is a circle centred on its corner.
            image_overlay.Children.Add(top_left_corner, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }));
            image_overlay.Children.Add(top_right_corner, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }));
            image_overlay.Children.Add(bot_left_corner, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }));
            image_overlay.Children.Add(bot_right_corner, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return 10; }));

            // Each of the nine boxes gets its own PanGestureRecognizer, but all share
            // OnPanUpdated, which tells them apart by comparing the sender to these fields.
            center_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var center_gest_gesture = new PanGestureRecognizer();
            center_gest_gesture.PanUpdated += OnPanUpdated;
            center_gest.GestureRecognizers.Add(center_gest_gesture);
            
            top_left_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var top_left_gest_gesture = new PanGestureRecognizer();
            top_left_gest_gesture.PanUpdated += OnPanUpdated;
            top_left_gest.GestureRecognizers.Add(top_left_gest_gesture);

            top_right_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var top_right_gest_gesture = new PanGestureRecognizer();
            top_right_gest_gesture.PanUpdated += OnPanUpdated;
            top_right_gest.GestureRecognizers.Add(top_right_gest_gesture);

            bot_left_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var bot_left_gest_gesture = new PanGestureRecognizer();
            bot_left_gest_gesture.PanUpdated += OnPanUpdated;
            bot_left_gest.GestureRecognizers.Add(bot_left_gest_gesture);

            bot_right_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var bot_right_gest_gesture = new PanGestureRecognizer();
            bot_right_gest_gesture.PanUpdated += OnPanUpdated;
            bot_right_gest.GestureRecognizers.Add(bot_right_gest_gesture);

            left_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var left_gest_gesture = new PanGestureRecognizer();
            left_gest_gesture.PanUpdated += OnPanUpdated;
            left_gest.GestureRecognizers.Add(left_gest_gesture);

            right_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var right_gest_gesture = new PanGestureRecognizer();
            right_gest_gesture.PanUpdated += OnPanUpdated;
            right_gest.GestureRecognizers.Add(right_gest_gesture);

            top_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var top_gest_gesture = new PanGestureRecognizer();
            top_gest_gesture.PanUpdated += OnPanUpdated;
            top_gest.GestureRecognizers.Add(top_gest_gesture);

            bot_gest = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var bot_gest_gesture = new PanGestureRecognizer();
            bot_gest_gesture.PanUpdated += OnPanUpdated;
            bot_gest.GestureRecognizers.Add(bot_gest_gesture);

            //Add sides
            image_overlay.Children.Add(top_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(bot_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height / 3 * 2; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(left_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(right_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width / 3 * 2; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(center_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(top_left_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(top_right_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width / 3 * 2; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(bot_left_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height / 3 * 2; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));
            image_overlay.Children.Add(bot_right_gest, Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.X + sibling.TranslationX + sibling.Width / 3 * 2; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Y + sibling.TranslationY + sibling.Height / 3 * 2; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Width / 3; }), Constraint.RelativeToView(gest_layout, (parent, sibling) => { return sibling.Height / 3; }));

            var ai = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // While visible it covers the picture and overlay and, not being input transparent,
            // takes their touches.
            ai_layout = new ContentView
            {
                InputTransparent = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = ai
            };

            var abs_layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // All three layers fill the whole layout proportionally (0, 0, 1, 1 with all flags).
            abs_layout.Children.Add(image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            abs_layout.Children.Add(image_overlay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            abs_layout.Children.Add(ai_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.Content = abs_layout;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// The checks use the committed offset plus half the running drag, not the live
        /// translation. With Y 100, y 0 and TotalY -120 the value is 40, so growth continues only
        /// while top_bound is below 40.
        /// </summary>
        bool CheckTopBoundary(double total_y)
        {
            return gest_layout.Y + y + total_y / 2 > top_bound;
        }

        /// <summary>
        /// True while the bottom edge, offset by y and half the running drag, stays above
        /// bot_bound.
        /// </summary>
        bool CheckBotBoundary(double total_y)
        {
            return gest_layout.Y + gest_layout.Height + y + total_y / 2 < bot_bound;
        }

        /// <summary>
        /// True while the left edge, offset by x and half the running drag, stays right of
        /// left_bound.
        /// </summary>
        bool CheckLeftBoundary(double total_x)
        {
            return gest_layout.X + x + total_x / 2 > left_bound;
        }

        /// <summary>
        /// True while the right edge, offset by x and half the running drag, stays left of
        /// right_bound.
        /// </summary>
        bool CheckRightBoundary(double total_x)
        {
            return gest_layout.X + gest_layout.Width + x + total_x / 2 < right_bound;
        }

        /// <summary>
        /// A new Source puts the rectangle back at zero translation; the committed x and y keep
        /// their values.
        /// </summary>
        void OnImagePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(Xamarin.Forms.Image.SourceProperty.PropertyName))
            {
                //New image source. Reset the crop layout to the center
                gest_layout.TranslationX = 0;
                gest_layout.TranslationY = 0;
            }
            else if (args.PropertyName.Equals(VisualElement.WidthProperty.PropertyName)
                || args.PropertyName.Equals(VisualElement.HeightProperty.PropertyName))
            {
                // Sizes under 1 are ignored, which covers the 0 and -1 a view reports before
                // layout. The bounds are rebuilt from the scaled width and current orientation,
                // then the rectangle is sized to cover the whole picture without touching its
                // translation.
                if (!image.Width.Equals(0) && !image.Width.Equals(-1) && image.Width >= 1 && !image.Height.Equals(0) && !image.Height.Equals(-1) && image.Height >= 1)
                {
                    //Adjust the crop layout to the dimension of the image
                    SetupBoundaries(image.Scale * image.Width, orientation);

                    // The frame is set to the full displayed picture.
                    gest_layout.WidthRequest = right_bound - left_bound;
                    gest_layout.MinimumWidthRequest = gest_layout.WidthRequest;
                    gest_layout.HeightRequest = bot_bound - top_bound;
                    gest_layout.MinimumHeightRequest = gest_layout.HeightRequest;
                }
            }
        }

        /// <summary>
        /// Raised only when there are subscribers.
        /// </summary>
        void OnCrop()
        {
            if (Crop != null)
            {
                Crop(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised only when there are subscribers.
        /// </summary>
        void OnChangedDimensions()
        {
            if (ChangedDimensions != null)
            {
                ChangedDimensions(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns minimum when value compares below it, maximum when above, otherwise value; 1.3
        /// between 0 and 1 gives 1.
        /// </summary>
        T Clamp<T> (T value, T minimum, T maximum) where T : IComparable
        {
            if (value.CompareTo(minimum) < 0) return minimum;
            if (value.CompareTo(maximum) > 0) return maximum;
            return value;
        }
        #endregion
    }
}
