// Stand-in for Acr.XamForms.SignaturePad (Forms side): SignaturePadView, its strokes as DrawPoints and the
// image made of them (SkiaSharp draws the strokes and encodes the PNG or JPEG).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;

namespace Acr.XamForms.SignaturePad
{
    public enum ImageFormatType
    {
        Png,
        Jpg
    }

    /// <summary>A point of a stroke; DrawPoint.Empty ends a stroke.</summary>
    public struct DrawPoint
    {
        public static readonly DrawPoint Empty = new DrawPoint();

        public DrawPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }
        public bool IsEmpty => X == 0 && Y == 0;
    }

    /// <summary>
    /// This stub handles no touch input: strokes come only from DrawPoints, LoadDrawPoints or
    /// Clear, whereas the library's pad records what the user draws with a finger.
    /// </summary>
    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty = Create(nameof(StrokeColor), typeof(Color), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = Create(nameof(StrokeWidth), typeof(float), 2f);
        public static readonly BindableProperty SignatureLineColorProperty = Create(nameof(SignatureLineColor), typeof(Color), Color.Black);
        public static readonly BindableProperty CaptionTextProperty = Create(nameof(CaptionText), typeof(string), null);
        public static readonly BindableProperty ClearTextProperty = Create(nameof(ClearText), typeof(string), null);
        public static readonly BindableProperty ClearTextColorProperty = Create(nameof(ClearTextColor), typeof(Color), Color.Black);
        public static readonly BindableProperty PromptTextProperty = Create(nameof(PromptText), typeof(string), null);
        public static readonly BindableProperty PromptTextColorProperty = Create(nameof(PromptTextColor), typeof(Color), Color.Black);
        public static readonly BindableProperty DrawPointsProperty = Create(nameof(DrawPoints), typeof(IEnumerable<DrawPoint>), null);

        static BindableProperty Create(string name, Type type, object default_value)
        {
            return BindableProperty.Create(name, type, typeof(SignaturePadView), default_value);
        }

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Color SignatureLineColor { get => (Color)GetValue(SignatureLineColorProperty); set => SetValue(SignatureLineColorProperty, value); }
        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public string ClearText { get => (string)GetValue(ClearTextProperty); set => SetValue(ClearTextProperty, value); }
        public Color ClearTextColor { get => (Color)GetValue(ClearTextColorProperty); set => SetValue(ClearTextColorProperty, value); }
        public string PromptText { get => (string)GetValue(PromptTextProperty); set => SetValue(PromptTextProperty, value); }
        public Color PromptTextColor { get => (Color)GetValue(PromptTextColorProperty); set => SetValue(PromptTextColorProperty, value); }
        public IEnumerable<DrawPoint> DrawPoints { get => (IEnumerable<DrawPoint>)GetValue(DrawPointsProperty); set => SetValue(DrawPointsProperty, value); }

        public event EventHandler<EventArgs> Signed;
        public event EventHandler<EventArgs> Cleared;

        public SignaturePadView()
        {
            var clear = new Label { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = 10 };
            clear.SetBinding(Label.TextProperty, new Binding(nameof(ClearText), source: this));
            clear.SetBinding(Label.TextColorProperty, new Binding(nameof(ClearTextColor), source: this));
            clear.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Clear) });

            var prompt = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, Margin = new Thickness(20, 0, 0, 12) };
            prompt.SetBinding(Label.TextProperty, new Binding(nameof(PromptText), source: this));
            prompt.SetBinding(Label.TextColorProperty, new Binding(nameof(PromptTextColor), source: this));

            var line = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End, Margin = new Thickness(20, 0, 20, 10) };
            line.SetBinding(BoxView.ColorProperty, new Binding(nameof(SignatureLineColor), source: this));

            var caption = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
            caption.SetBinding(Label.TextProperty, new Binding(nameof(CaptionText), source: this));

            Content = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } },
                Children = { clear, prompt, line, { caption, 0, 1 } }
            };
        }

        public IEnumerable<DrawPoint> GetDrawPoints()
        {
            return DrawPoints ?? Enumerable.Empty<DrawPoint>();
        }

        /// <summary>Shows the given strokes as the signature and raises Signed.</summary>
        public void LoadDrawPoints(IEnumerable<DrawPoint> points)
        {
            DrawPoints = points.ToArray();
            Signed?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            DrawPoints = new DrawPoint[0];
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The strokes drawn over the pad's background at the pad's size, encoded.</summary>
        public Stream GetImage(ImageFormatType format)
        {
            var points = GetDrawPoints().ToList();
            int width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : points.Select(p => p.X).DefaultIfEmpty().Max() + StrokeWidth);
            int height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : points.Select(p => p.Y).DefaultIfEmpty().Max() + StrokeWidth);

            using (var surface = SKSurface.Create(new SKImageInfo(Math.Max(width, 1), Math.Max(height, 1))))
            using (var paint = new SKPaint { Color = ToSkia(StrokeColor, SKColors.Black), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true })
            using (var path = new SKPath())
            {
                surface.Canvas.Clear(ToSkia(BackgroundColor, SKColors.White));
                bool new_stroke = true;
                foreach (var point in points)
                {
                    if (point.IsEmpty)
                        new_stroke = true;
                    else if (new_stroke)
                    {
                        path.MoveTo(point.X, point.Y);
                        path.LineTo(point.X, point.Y);
                        new_stroke = false;
                    }
                    else
                        path.LineTo(point.X, point.Y);
                }
                surface.Canvas.DrawPath(path, paint);

                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == ImageFormatType.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                    return new MemoryStream(data.ToArray());
            }
        }

        static SKColor ToSkia(Color color, SKColor fallback)
        {
            if (color == Color.Default)
                return fallback;
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
