using System;
using Android.Content;
using Android.Graphics;
using MineVik.MobileShared.Views;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
	/// <summary>
	/// The native view ShapeRenderer shows for a ShapeView: the view's ShapeType filled with its Color
	/// and outlined with its StrokeColor, StrokeWidth wide; boxes and rectangles are rounded by its
	/// CornerRadius. Sizes are in dp, scaled by the density given.
	/// </summary>
	public class Shape : global::Android.Views.View
	{
		readonly float density;

		public Shape(float density, Context context) : base(context)
		{
			this.density = density;
		}

		public ShapeView ShapeView { get; set; }

		protected override void OnDraw(Canvas canvas)
		{
			// The outline is drawn centred on the shape's edge, so the shape is inset by half the
			// outline to keep it inside the view. A width of 0 draws no outline.
			float stroke = ShapeView.StrokeWidth * density;
			var bounds = new RectF(stroke / 2, stroke / 2, Width - stroke / 2, Height - stroke / 2);
			DrawShape(canvas, bounds, new Paint { Color = ShapeView.Color.ToAndroid(Xamarin.Forms.Color.Transparent), AntiAlias = true });
			if (stroke > 0)
			{
				var outline = new Paint { Color = ShapeView.StrokeColor.ToAndroid(Xamarin.Forms.Color.Transparent), AntiAlias = true, StrokeWidth = stroke };
				outline.SetStyle(Paint.Style.Stroke);
				DrawShape(canvas, bounds, outline);
			}
		}

		void DrawShape(Canvas canvas, RectF bounds, Paint paint)
		{
			float radius = Math.Min(bounds.Width(), bounds.Height()) / 2;
			float x = bounds.Left + bounds.Width() / 2, y = bounds.Top + bounds.Height() / 2;
			switch (ShapeView.ShapeType)
			{
				case ShapeType.Circle:
				case ShapeType.CircleIndicator:
					canvas.DrawOval(new RectF(x - radius, y - radius, x + radius, y + radius), paint);
					break;
				case ShapeType.Oval:
				case ShapeType.OvalHorizontal:
					canvas.DrawOval(bounds, paint);
					break;
				case ShapeType.Star:
					// Five points on the circle, the first at the top, and the five inner corners
					// between them (a regular star's inner radius is 0.382 of its outer one).
					var star = new Path();
					for (int i = 0; i < 10; i++)
					{
						double angle = Math.PI * i / 5 - Math.PI / 2;
						float r = i % 2 == 0 ? radius : radius * 0.382f;
						if (i == 0)
							star.MoveTo(x, y - r);
						else
							star.LineTo(x + r * (float)Math.Cos(angle), y + r * (float)Math.Sin(angle));
					}
					star.Close();
					canvas.DrawPath(star, paint);
					break;
				default:
					float corner = (float)ShapeView.CornerRadius.TopLeft * density;
					canvas.DrawRoundRect(bounds, corner, corner, paint);
					break;
			}
		}
	}
}
