// Stand-in for Android.Views (+ .Animations, .Accessibility, .InputMethods) of Mono.Android: views
// hold their properties, children and events, measure and lay out, and post to the main thread;
// nothing is drawn on a screen. The layout inflater builds views from the apps' layout files
// (embedded Resources/layout/NAME.xml), giving each the id its designer class names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }
	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }
	public enum WindowFeatures { NoTitle = 1 }
	[Flags] public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 16 }
	[Flags] public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024, TranslucentStatus = 67108864, DrawsSystemBarBackgrounds = int.MinValue }
	[Flags] public enum GravityFlags { NoGravity = 0, Top = 48, Bottom = 80, Left = 3, Right = 5, CenterVertical = 16, CenterHorizontal = 1, Center = 17 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6, Mask = 255 }
	public enum Keycode { Back = 4, VolumeUp = 24, VolumeDown = 25, Enter = 66 }

	public interface IMenu { }
	public interface IMenuItem { }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(int action, Keycode code) { KeyCode = code; }
		public Keycode KeyCode { get; }
	}

	public class MotionEvent : Java.Lang.Object
	{
		readonly float[] _x, _y;
		public MotionEvent(MotionEventActions action, float[] x, float[] y) { Action = action; _x = x; _y = y; }
		public MotionEventActions Action { get; }
		public int PointerCount => _x.Length;
		public float GetX() => _x[0];
		public float GetY() => _y[0];
		public float GetX(int pointerIndex) => _x[pointerIndex];
		public float GetY(int pointerIndex) => _y[pointerIndex];
	}

	public class View : Java.Lang.Object
	{
		int _left, _top, _right, _bottom;

		public View(Context context) { Context = context; }
		public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; protected set; }
		public Android.Content.Res.Resources Resources => (Context ?? Android.App.Application.Context).Resources;
		/// <summary>
		/// Views start with Id 0 in this stub, while Android starts them at NO_ID (-1), so
		/// FindViewById(0) here returns the first view that was never given an id.
		/// </summary>
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		internal ViewGroup ParentGroup;
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewStates Visibility { get; set; }
		public Drawable Background { get; set; }
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public bool Enabled { get; set; } = true;
		public bool HorizontalScrollBarEnabled { get; set; } = true;
		public bool VerticalScrollBarEnabled { get; set; } = true;
		public float TranslationY { get; set; }
		public float Alpha { get; set; } = 1;
		/// <summary>The view's transform (no rotation or scale is set on views here).</summary>
		public Matrix Matrix { get; } = new Matrix();
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public int PaddingEnd => PaddingRight;
		public int PaddingStart => PaddingLeft;
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }
		public int Left => _left;
		public int Top => _top;
		public int Right => _right;
		public int Bottom => _bottom;
		public int Width => _right - _left;
		public int Height => _bottom - _top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		/// <summary>
		/// These are fixed at 0 in this stub; Android returns the larger of the view's minimum size
		/// and its background's minimum size.
		/// </summary>
		protected int SuggestedMinimumWidth => 0;
		protected int SuggestedMinimumHeight => 0;
		internal IOnTouchListener TouchListener;
		internal bool WillNotDraw;

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;

		/// <summary>What a tap on the view does.</summary>
		public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }

		public bool PerformLongClick()
		{
			var args = new LongClickEventArgs(true);
			LongClick?.Invoke(this, args);
			return LongClick != null;
		}

		/// <summary>Delivers a touch as Android does: listener first, then the Touch event, then the view.</summary>
		public bool DispatchTouchEvent(MotionEvent e)
		{
			// ViewGroup does not override this in the stub, so a touch given to a group stays with
			// the group and never reaches its children, unlike Android, which routes it to the
			// child under the touch point.
			if (TouchListener != null && TouchListener.OnTouch(this, e)) return true;
			if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
			return OnTouchEvent(e);
		}

		/// <summary>
		/// Always false in this stub; Android's View.onTouchEvent consumes touches on clickable
		/// views and calls PerformClick when the finger lifts.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		public void SetOnTouchListener(IOnTouchListener l) => TouchListener = l;
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundDrawable(Drawable d) => Background = d;
		public void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);
		public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;
		public virtual void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
		/// <summary>
		/// Does nothing in this stub; Android schedules a redraw that later calls OnDraw.
		/// </summary>
		public void Invalidate() { }
		/// <summary>
		/// Does nothing in this stub; Android schedules a new measure and layout pass.
		/// </summary>
		public virtual void RequestLayout() { }
		public void GetDrawingRect(Rect outRect) { outRect.Left = ScrollX; outRect.Top = ScrollY; outRect.Right = ScrollX + Width; outRect.Bottom = ScrollY + Height; }

		public bool Post(Action action) { new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(action); return true; }
		public bool Post(Java.Lang.IRunnable action) => Post(action.Run);

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
			SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));

		/// <summary>The measured sizes are read without the state bits (MEASURED_SIZE_MASK), as Android reads them.</summary>
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth & 0x00FFFFFF; MeasuredHeight = measuredHeight & 0x00FFFFFF; }

		public static int GetDefaultSize(int size, int measureSpec) =>
			MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

		public static int ResolveSize(int size, int measureSpec)
		{
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.Exactly: return MeasureSpec.GetSize(measureSpec);
				case MeasureSpecMode.AtMost: return Math.Min(size, MeasureSpec.GetSize(measureSpec));
				default: return size;
			}
		}

		public void Layout(int l, int t, int r, int b)
		{
			int oldW = Width, oldH = Height;
			bool changed = l != _left || t != _top || r != _right || b != _bottom;
			_left = l; _top = t; _right = r; _bottom = b;
			if (oldW != Width || oldH != Height) OnSizeChanged(Width, Height, oldW, oldH);
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
		protected virtual void OnDraw(Canvas canvas) { }
		protected virtual void DispatchDraw(Canvas canvas) { }
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnAnimationStart() { }
		protected virtual void OnAnimationEnd() { }

		Android.Views.Animations.Animation _animation;

		/// <summary>Nothing is drawn: the animation starts now and ends after its duration, on the main thread.</summary>
		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			_animation = animation;
			OnAnimationStart();
			new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() => { if (_animation == animation) { _animation = null; OnAnimationEnd(); } }, animation.Duration);
		}

		public void ClearAnimation() => _animation = null;
		protected virtual void OnWindowVisibilityChanged(ViewStates visibility) { }
		public virtual void OnPopulateAccessibilityEvent(Android.Views.Accessibility.AccessibilityEvent e) { }

		public virtual View FindViewById(int id) => id == Id ? this : null;
		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> _children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ChildCount => _children.Count;
		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

		/// <summary>
		/// This stub has no check for a parent; Android throws IllegalStateException when the child
		/// already has a parent.
		/// </summary>
		public virtual void AddView(View child)
		{
			_children.Add(child);
			child.ParentGroup = this;
		}

		public virtual void RemoveView(View child) { _children.Remove(child); child.ParentGroup = null; }
		public void RemoveAllViews() => _children.Clear();

		public override View FindViewById(int id) => base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			/// <summary>
			/// A null source gives WrapContent for both sizes in this stub, while Android throws
			/// NullPointerException.
			/// </summary>
			public LayoutParams(LayoutParams source) : this(source?.Width ?? WrapContent, source?.Height ?? WrapContent) { }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { }
			public int LeftMargin, TopMargin, RightMargin, BottomMargin;
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context _context;
		internal LayoutInflater(Context context) { _context = context; }

		public static LayoutInflater From(Context context) => (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var found = Android.Content.Res.ResourceTable.Find(resource, "Layout");
			var doc = found == null ? null : Android.Content.Res.ResourceTable.File(found.Value.Assembly, "layout/" + found.Value.Name + ".xml");
			if (doc == null) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
			var view = Create(doc.Root);
			// When attachToRoot is false, root is ignored here; Android uses it to build the
			// view's layout params.
			if (root != null && attachToRoot) { root.AddView(view); return root; }
			return view;
		}

		static readonly XNamespace s_android = "http://schemas.android.com/apk/res/android";
		static readonly string[] s_namespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

		View Create(XElement e)
		{
			string name = e.Name.LocalName;
			Type type = name.Contains('.') ? FindType(name) : s_namespaces.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null);
			if (type == null) throw new InvalidOperationException("Binary XML: error inflating class " + name);
			// Only the id, layout_width, layout_height and, on TextViews, the text attribute are
			// read; Android applies every attribute, and here the view's constructor gets a null
			// attribute set.
			var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) })?.Invoke(new object[] { _context, null })
				?? Activator.CreateInstance(type, _context));
			string id = (string)e.Attribute(s_android + "id");
			if (id != null) view.Id = Android.Content.Res.ResourceTable.FindId(id.Substring(id.IndexOf('/') + 1), "id");
			view.LayoutParameters = new ViewGroup.LayoutParams(Size((string)e.Attribute(s_android + "layout_width")), Size((string)e.Attribute(s_android + "layout_height")));
			if (view is Android.Widget.TextView text && e.Attribute(s_android + "text") != null) text.Text = (string)e.Attribute(s_android + "text");
			if (view is ViewGroup group)
				foreach (var child in e.Elements()) group.AddView(Create(child));
			return view;
		}

		static int Size(string value)
		{
			if (value == null || value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
			if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
			// Only the leading digits count, as pixels, so "16dp" gives 16 and "wrap" gives
			// WrapContent; Android converts dp and sp by the display density.
			return int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out int n) ? n : ViewGroup.LayoutParams.WrapContent;
		}

		static Type FindType(string name) =>
			AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
				.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	/// <summary>A portrait phone screen of 1080 x 2400 pixels.</summary>
	public class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;

		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			var m = Android.App.Application.Context.Resources.DisplayMetrics;
			outMetrics.WidthPixels = m.WidthPixels; outMetrics.HeightPixels = m.HeightPixels; outMetrics.Density = m.Density;
		}

		public void GetSize(Point outSize)
		{
			var m = Android.App.Application.Context.Resources.DisplayMetrics;
			outSize.X = m.WidthPixels; outSize.Y = m.HeightPixels;
		}
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public WindowManagerFlags Flags { get; set; }
		public SoftInput SoftInputMode { get; set; }
	}

	public class Window : Java.Lang.Object
	{
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public Color StatusBarColor { get; private set; }
		public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
		public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
		public void SetStatusBarColor(Color color) => StatusBarColor = color;
	}

	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener _listener;
		public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }

		MotionEvent _down;
		long _downAt;

		/// <summary>
		/// No input device delivers touches here; a caller may feed them through DispatchTouchEvent.
		/// An Up after a Down is a fling, at the speed the two arrived.
		/// </summary>
		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down) { _down = e; _downAt = System.Diagnostics.Stopwatch.GetTimestamp(); return _listener.OnDown(e); }
			if (e.Action != MotionEventActions.Up || _down == null) return false;
			MotionEvent down = _down;
			_down = null;
			float seconds = Math.Max((float)System.Diagnostics.Stopwatch.GetElapsedTime(_downAt).TotalSeconds, 0.001f);
			return _listener.OnFling(down, e, (e.GetX() - down.GetX()) / seconds, (e.GetY() - down.GetY()) / seconds);
		}

		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnDoubleTap(MotionEvent e) => false;
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
		}
	}

	public class ActionMode : Java.Lang.Object
	{
		public abstract class Callback2 : Java.Lang.Object
		{
			public abstract bool OnActionItemClicked(ActionMode mode, IMenuItem item);
			public abstract bool OnCreateActionMode(ActionMode mode, IMenu menu);
			public abstract void OnDestroyActionMode(ActionMode mode);
			public abstract bool OnPrepareActionMode(ActionMode mode, IMenu menu);
		}
	}

	public class Surface : Java.Lang.Object
	{
		public Surface(SurfaceTexture surfaceTexture) { }
	}

	/// <summary>No camera or screen feeds it, so its surface never becomes available.</summary>
	public class TextureView : View
	{
		public TextureView(Context context) : base(context) { }
		public bool IsAvailable => SurfaceTexture != null;
		public SurfaceTexture SurfaceTexture { get; }
		public ISurfaceTextureListener SurfaceTextureListener { get; set; }

		public interface ISurfaceTextureListener
		{
			void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
			bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
			void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
			void OnSurfaceTextureUpdated(SurfaceTexture surface);
		}
	}
}

namespace Android.Views.Accessibility
{
	public enum EventTypes { ViewClicked = 1, ViewFocused = 8, ViewAccessibilityFocused = 32768 }

	public class AccessibilityEvent : Java.Lang.Object
	{
		public AccessibilityEvent(EventTypes eventType) { EventType = eventType; }
		public EventTypes EventType { get; }
	}
}

namespace Android.Views.Animations
{
	public interface IInterpolator
	{
		float GetInterpolation(float input);
	}

	public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
	{
		public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0 + 0.5);
	}

	public class Animation : Java.Lang.Object
	{
		public int RepeatCount { get; set; }
		public long Duration { get; set; }
		public void Reset() { }
	}

	public static class AnimationUtils
	{
		/// <summary>
		/// The id is ignored and every call gives an animation with Duration 0; Android loads the
		/// animation resource and throws NotFoundException for an unknown id.
		/// </summary>
		public static Animation LoadAnimation(Context context, int id) => new Animation();
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
}
