using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Shows one of its children at a time, over its whole area: SelectedItem, or the first child
	/// while nothing is selected. A swipe left or right selects the next or previous child unless
	/// DisableSwipe is set.
	/// </summary>
	public class CarouselLayout : Layout<View>
	{
		public static readonly BindableProperty SelectedItemProperty =
			BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselLayout), null, BindingMode.TwoWay,
				propertyChanged: (b, o, n) => ((CarouselLayout)b).ShowSelected());

		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		public bool DisableSwipe { get; set; }

		public CarouselLayout()
		{
			var next = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			next.Swiped += (sender, e) => Step(1);
			var previous = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			previous.Swiped += (sender, e) => Step(-1);
			GestureRecognizers.Add(next);
			GestureRecognizers.Add(previous);
		}

		View Shown
		{
			get { return SelectedItem as View ?? (Children.Count > 0 ? Children[0] : null); }
		}

		void Step(int step)
		{
			int index = Children.IndexOf(Shown) + step;
			if (!DisableSwipe && index >= 0 && index < Children.Count)
				SelectedItem = Children[index];
		}

		void ShowSelected()
		{
			var shown = Shown;
			foreach (var child in Children)
				child.IsVisible = child == shown;
		}

		protected override void OnAdded(View view)
		{
			base.OnAdded(view);
			ShowSelected();
		}

		protected override void OnRemoved(View view)
		{
			base.OnRemoved(view);
			ShowSelected();
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in Children)
			{
				if (child.IsVisible)
					LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
			}
		}
	}
}
