// Stand-in for the renderer and effect base classes of Xamarin.Forms.Platform.Android: a renderer
// is a view group that takes a Forms element (SetElement), raises OnElementChanged and forwards the
// element's property changes; view renderers make their native control and keep its text or value
// in step with the element. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; private set; }
		public TElement NewElement { get; private set; }
	}

	public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
	{
		public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
	}

	public interface IVisualElementRenderer : IRegisterable, IDisposable
	{
		VisualElement Element { get; }
		AViewGroup ViewGroup { get; }
		AView View { get; }
		void SetElement(VisualElement element);
		void UpdateLayout();
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color self) =>
			self.IsDefault ? global::Android.Graphics.Color.Black
				: new global::Android.Graphics.Color((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));

		public static global::Android.Graphics.Color ToAndroid(this Color self, Color defaultColor) => self.IsDefault ? defaultColor.ToAndroid() : self.ToAndroid();
	}

	public static class ContextExtensions
	{
		static float Density(Context context) => (context ?? global::Android.App.Application.Context).Resources.DisplayMetrics.Density;
		public static float ToPixels(this Context self, double dp) => (float)Math.Ceiling(dp * Density(self));
		public static double FromPixels(this Context self, double pixels) => pixels / Density(self);
	}

	public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
	{
		public VisualElementRenderer() : base(global::Android.App.Application.Context) { }
		public VisualElementRenderer(Context context) : base(context ?? global::Android.App.Application.Context) { }

		public virtual TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		public AViewGroup ViewGroup => this;
		public AView View => this;

		public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

		public void SetElement(VisualElement element) => SetElement((TElement)element);

		/// <summary>
		/// Here SetElement only swaps the element and its property-change handler, while
		/// Xamarin.Forms also makes a renderer for each child element and tracks the element's
		/// position and visibility.
		/// </summary>
		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null) element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
			ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(old, element));
			if (element != null) ((IElementController)element).EffectControlProvider = this;
		}

		/// <summary>Gives a platform effect (or a routing effect's platform effect) this renderer's views.</summary>
		void IEffectControlProvider.RegisterEffect(Effect effect)
		{
			if (effect is RoutingEffect routing)
				effect = (Effect)typeof(RoutingEffect).GetProperty("Inner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(routing);
			if (effect is PlatformEffect platformEffect)
			{
				platformEffect.SetContainer(this);
				platformEffect.SetControl(ChildCount > 0 ? GetChildAt(0) : null);
			}
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

		public void UpdateLayout()
		{
			if (Element == null) return;
			var bounds = Element.Bounds;
			Layout(0, 0, (int)Context.ToPixels(bounds.Width), (int)Context.ToPixels(bounds.Height));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (int i = 0; i < ChildCount; i++) GetChildAt(i).Layout(0, 0, r - l, b - t);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null) Element.PropertyChanged -= OnElementPropertyChanged;
			base.Dispose(disposing);
		}
	}

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer() { }
		protected ViewRenderer(Context context) : base(context) { }

		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null) RemoveView(Control);
			Control = control;
			if (control != null) AddView(control);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			if (Control == null && e.NewElement != null)
			{
				var control = CreateNativeControl();
				if (control != null) SetNativeControl(control);
			}
		}

		protected virtual TNativeView CreateNativeControl() => null;
	}

	public class FormsEditText : global::Android.Widget.EditText
	{
		public FormsEditText(Context context) : base(context) { }
	}

	/// <summary>Keeps an Entry's or Editor's Text and its edit text's Text in step.</summary>
	sealed class TextSync : Java.Lang.Object, global::Android.Text.ITextWatcher
	{
		readonly InputView _element;
		readonly BindableProperty _property;
		public TextSync(InputView element, BindableProperty property) { _element = element; _property = property; }
		public void AfterTextChanged(global::Android.Text.IEditable s)
		{
			if ((string)_element.GetValue(_property) != s.ToString()) ((IElementController)_element).SetValueFromRenderer(_property, s.ToString());
		}
		public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) { }
		public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count) { }
	}

	public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : AView
	{
		protected EntryRendererBase(Context context) : base(context) { }
		protected EntryRendererBase() { }
	}

	public class EntryRenderer : EntryRendererBase<FormsEditText>
	{
		public EntryRenderer() { }
		public EntryRenderer(Context context) : base(context) { }

		protected override FormsEditText CreateNativeControl()
		{
			var control = new FormsEditText(Context) { Text = Element.Text };
			control.AddTextChangedListener(new TextSync(Element, Entry.TextProperty));
			return control;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Entry.TextProperty.PropertyName && Control != null && Control.Text != (Element.Text ?? string.Empty)) Control.Text = Element.Text;
		}
	}

	public abstract class EditorRendererBase<TControl> : ViewRenderer<Editor, TControl> where TControl : AView
	{
		protected EditorRendererBase(Context context) : base(context) { }
		protected EditorRendererBase() { }
	}

	public class EditorRenderer : EditorRendererBase<FormsEditText>
	{
		public EditorRenderer() { }
		public EditorRenderer(Context context) : base(context) { }

		protected override FormsEditText CreateNativeControl()
		{
			var control = new FormsEditText(Context) { Text = Element.Text };
			control.AddTextChangedListener(new TextSync(Element, Editor.TextProperty));
			return control;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Editor.TextProperty.PropertyName && Control != null && Control.Text != (Element.Text ?? string.Empty)) Control.Text = Element.Text;
		}
	}

	public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
	{
		public LabelRenderer() { }
		public LabelRenderer(Context context) : base(context) { }

		protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context) { Text = Element.Text };

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// Only Text is carried to the TextView here, while Xamarin.Forms also applies the
			// label's font, colors and other properties.
			if (e.PropertyName == Label.TextProperty.PropertyName && Control != null) Control.Text = Element.Text;
		}
	}

	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer() { }
		public ButtonRenderer(Context context) : base(context) { }

		protected override global::Android.Widget.Button CreateNativeControl()
		{
			var button = new global::Android.Widget.Button(Context) { Text = Element.Text };
			button.Click += (s, e) => ((IButtonController)Element)?.SendClicked();
			return button;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Button.TextProperty.PropertyName && Control != null) Control.Text = Element.Text;
		}
	}

	public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
	{
		public PickerRenderer() { }
		public PickerRenderer(Context context) : base(context) { }
		/// <summary>
		/// Only the item selected at creation is shown. Later selection changes are not applied,
		/// and tapping opens no choice dialog, unlike Xamarin.Forms.
		/// </summary>
		protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context) { Text = Element.SelectedItem?.ToString() };
	}

	public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
	{
		public ProgressBarRenderer() { }
		public ProgressBarRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.ProgressBar CreateNativeControl() => new global::Android.Widget.ProgressBar(Context) { Max = 10000, Progress = (int)(Element.Progress * 10000) };
	}

	public class SliderRenderer : ViewRenderer<Slider, global::Android.Widget.SeekBar>
	{
		public SliderRenderer() { }
		public SliderRenderer(Context context) : base(context) { }
		/// <summary>
		/// In this stub the seek bar's progress is never set from Slider.Value, and moving the bar
		/// does not update the Slider, unlike Xamarin.Forms.
		/// </summary>
		protected override global::Android.Widget.SeekBar CreateNativeControl() => new global::Android.Widget.SeekBar(Context) { Max = 1000 };
	}

	public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
	{
		public ImageRenderer() { }
		public ImageRenderer(Context context) : base(context) { }
		/// <summary>
		/// No image is loaded from Image.Source here, unlike Xamarin.Forms.
		/// </summary>
		protected override global::Android.Widget.ImageView CreateNativeControl() => new global::Android.Widget.ImageView(Context);
	}

	public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
	{
		public ListViewRenderer() { }
		public ListViewRenderer(Context context) : base(context) { }
		/// <summary>
		/// The list gets no adapter, so ItemsSource rows are not shown, unlike Xamarin.Forms.
		/// </summary>
		protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);
		protected override void OnAttachedToWindow() => base.OnAttachedToWindow();
	}

	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		public WebViewRenderer() { }
		public WebViewRenderer(Context context) : base(context) { }

		protected override global::Android.Webkit.WebView CreateNativeControl()
		{
			var web = new global::Android.Webkit.WebView(Context);
			web.SetWebViewClient(new FormsWebViewClient(this));
			return web;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			// The source loads only when an element is set, and later Source changes are ignored,
			// while Xamarin.Forms reloads on them.
			if (e.NewElement?.Source is UrlWebViewSource url && Control != null) Control.LoadUrl(url.Url);
			else if (e.NewElement?.Source is HtmlWebViewSource html && Control != null) Control.LoadData(html.Html, "text/html", "UTF-8");
		}
	}

	/// <summary>
	/// This client raises no Navigating or Navigated events on the WebView, unlike the one in
	/// Xamarin.Forms.
	/// </summary>
	public class FormsWebViewClient : global::Android.Webkit.WebViewClient
	{
		readonly WebViewRenderer _renderer;
		public FormsWebViewClient(WebViewRenderer renderer) { _renderer = renderer; }
		protected FormsWebViewClient(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class PageRenderer : VisualElementRenderer<Page>
	{
		public PageRenderer() { }
		public PageRenderer(Context context) : base(context) { }
		public virtual bool OnKeyDown(global::Android.Views.Keycode keyCode, global::Android.Views.KeyEvent e) => false;
	}

	/// <summary>A ScrollView's renderer: the scroll container itself.</summary>
	public class ScrollViewRenderer : AViewGroup, IVisualElementRenderer
	{
		/// <summary>
		/// This is a plain view group here, not a scrolling one. It makes no renderer for the
		/// content, and its UpdateLayout does nothing, unlike Xamarin.Forms.
		/// </summary>
		public ScrollViewRenderer() : base(global::Android.App.Application.Context) { }
		public ScrollViewRenderer(Context context) : base(context) { }

		public VisualElement Element { get; private set; }
		public AViewGroup ViewGroup => this;
		public AView View => this;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			Element = element;
			OnElementChanged(new VisualElementChangedEventArgs(old, element));
		}

		protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }
		public void UpdateLayout() { }
	}

	public class ViewCellRenderer : CellRenderer
	{
		/// <summary>
		/// Only an empty or reused layout is returned, and the ViewCell's View gets no renderer,
		/// unlike Xamarin.Forms.
		/// </summary>
		protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) =>
			convertView as global::Android.Widget.LinearLayout ?? new global::Android.Widget.LinearLayout(context);
	}

	public class CellRenderer : IRegisterable
	{
		public AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);

		/// <summary>A text cell's view: [0] the cell (image, [text, detail]), [1] the divider.</summary>
		protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context)
		{
			var cell = new global::Android.Widget.LinearLayout(context);
			var texts = new global::Android.Widget.LinearLayout(context);
			texts.AddView(new global::Android.Widget.TextView(context) { Text = (item as TextCell)?.Text });
			texts.AddView(new global::Android.Widget.TextView(context) { Text = (item as TextCell)?.Detail });
			cell.AddView(new global::Android.Widget.ImageView(context));
			cell.AddView(texts);
			return cell;
		}
	}

	public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
	{
		public TableViewRenderer() { }
		public TableViewRenderer(Context context) : base(context) { }

		protected override global::Android.Widget.ListView CreateNativeControl()
		{
			var list = new global::Android.Widget.ListView(Context);
			list.Adapter = GetModelRenderer(list, Element);
			return list;
		}

		protected virtual TableViewModelRenderer GetModelRenderer(global::Android.Widget.ListView listView, TableView view) => new TableViewModelRenderer(Context, listView, view);
	}

	/// <summary>The table's rows: each section's title row, then its cells.</summary>
	public class TableViewModelRenderer : global::Android.Widget.BaseAdapter
	{
		readonly Context _context;
		readonly TableView _view;

		public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view) { _context = context; _view = view; }

		List<Cell> Rows() => _view.Root.SelectMany(section => new Cell[] { new TextCell { Text = section.Title } }.Concat(section)).ToList();

		public override int Count => Rows().Count;
		public override Java.Lang.Object GetItem(int position) => null;
		public override long GetItemId(int position) => position;
		protected virtual Cell GetCellForPosition(int position) => Rows()[position];

		public override AView GetView(int position, AView convertView, AViewGroup parent)
		{
			var wrapper = new global::Android.Widget.LinearLayout(_context);
			wrapper.AddView(new CellRenderer().GetCell(GetCellForPosition(position), null, wrapper, _context));
			wrapper.AddView(new AView(_context));
			return wrapper;
		}
	}

	public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView> { }
}
