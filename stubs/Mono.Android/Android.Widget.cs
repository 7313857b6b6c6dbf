// Stand-in for Android.Widget, Android.Text, Android.Util and Android.Media (players and sounds)
// of Mono.Android: widgets hold their text, state, listeners and adapters and raise their events;
// nothing is drawn. There is no video decoder here: a video is prepared at once and, once started,
// plays (one VIDEO line) until paused or stopped; a picture shown from a URI prints one IMAGE line.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();
		string _text = string.Empty;

		public TextView(Context context) : base(context) { }
		public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public string Text
		{
			get => _text;
			set
			{
				string old = _text, text = value ?? string.Empty;
				var before = new Java.Lang.String(old);
				foreach (var w in _watchers) w.BeforeTextChanged(before, 0, old.Length, text.Length);
				_text = text;
				var after = new Java.Lang.String(text);
				foreach (var w in _watchers) w.OnTextChanged(after, 0, old.Length, text.Length);
				foreach (var w in _watchers) w.AfterTextChanged(new Editable(text));
			}
		}

		public GravityFlags Gravity { get; set; }
		public PaintFlags PaintFlags { get; set; }
		public float TextSize { get; set; } = 14;
		public InputTypes InputType { get; set; } = InputTypes.ClassText;
		public ImeAction ImeOptions { get; set; }
		public Color CurrentTextColor { get; private set; } = Color.Black;
		public Color CurrentHintTextColor { get; private set; } = Color.Gray;
		public Typeface Typeface { get; private set; }
		public ActionMode.Callback2 CustomSelectionActionModeCallback { get; set; }
		public int MaxLines { get; private set; } = int.MaxValue;
		/// <summary>
		/// Counts only the newline-separated parts, capped at MaxLines. Android counts laid-out
		/// lines, so it includes wrapped lines.
		/// </summary>
		public int LineCount => Math.Min(_text.Split('\n').Length, MaxLines);
		internal string ImeActionLabel;
		internal bool SelectAllOnFocus, HorizontallyScrolling;
		internal int Lines, HeightPixels;

		public event EventHandler<EditorActionEventArgs> EditorAction;

		/// <summary>What the keyboard's action key does.</summary>
		public void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));

		public void SetTextColor(Color color) => CurrentTextColor = color;
		public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
		/// <summary>
		/// The given typeface is ignored and only the style is kept. Android applies the style to
		/// the given typeface.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(null, style);
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetLines(int lines) => Lines = lines;
		public void SetHeight(int pixels) => HeightPixels = pixels;
		public void SetHorizontallyScrolling(bool whether) => HorizontallyScrolling = whether;
		public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;
		public void SetImeActionLabel(string label, ImeAction actionId) => ImeActionLabel = label;
		public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}

		sealed class Editable : Java.Lang.Object, IEditable
		{
			readonly string _text;
			public Editable(string text) { _text = text; }
			public override string ToString() => _text;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
	}

	public class CompoundButton : Button
	{
		bool _checked;
		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked == value) return;
				_checked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public Android.Content.Res.ColorStateList ButtonTintList { get; set; }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public sealed class ScaleType
		{
			public static readonly ScaleType Matrix = new ScaleType(), FitCenter = new ScaleType(), CenterCrop = new ScaleType(), FitXy = new ScaleType();
		}

		public Drawable Drawable { get; private set; }
		public Matrix ImageMatrix { get; set; } = new Matrix();
		public int ImageAlpha { get; set; } = 255;
		internal ScaleType Scale = ScaleType.FitCenter;
		internal bool AdjustViewBounds;

		public virtual void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
		public void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId);
		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

		public void SetImageURI(Android.Net.Uri uri)
		{
			Console.WriteLine("IMAGE " + uri);
			SetImageBitmap(BitmapFactory.DecodeFile(uri?.Path ?? uri?.ToString()));
		}
		public void SetScaleType(ScaleType scaleType) => Scale = scaleType;
		public void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		/// <summary>
		/// The value is stored as given. Android clamps progress to the range zero to Max.
		/// </summary>
		public int Progress { get; set; }
		public int Max { get; set; } = 100;
	}

	public class SeekBar : ProgressBar
	{
		IOnSeekBarChangeListener _listener;
		public SeekBar(Context context) : base(context) { }
		public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => _listener = l;

		/// <summary>What a drag to a position does.</summary>
		public void Drag(int progress)
		{
			_listener?.OnStartTrackingTouch(this);
			Progress = progress;
			_listener?.OnProgressChanged(this, progress, true);
			_listener?.OnStopTrackingTouch(this);
		}

		public interface IOnSeekBarChangeListener
		{
			void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
			void OnStartTrackingTouch(SeekBar seekBar);
			void OnStopTrackingTouch(SeekBar seekBar);
		}
	}

	public class EdgeEffect : Java.Lang.Object
	{
		public EdgeEffect(Context context) { }
		public Color Color { get; private set; }
		public void SetColor(Color color) => Color = color;
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public GravityFlags Gravity { get; private set; }
		public void SetVerticalGravity(GravityFlags verticalGravity) => Gravity = verticalGravity;
		public Orientation Orientation { get; set; }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
	}

	public interface IListAdapter
	{
		int Count { get; }
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public event EventHandler DataSetChanged;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
	}

	public class AdapterView : ViewGroup
	{
		public AdapterView(Context context) : base(context) { }
		public AdapterView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public int SelectedItemPosition { get; private set; } = -1;
		public event EventHandler<ItemClickEventArgs> ItemClick;
		public virtual void SetSelection(int position) => SelectedItemPosition = position;

		/// <summary>What a tap on an item does.</summary>
		public bool PerformItemClick(View view, int position, long id)
		{
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
			return ItemClick != null;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		/// <summary>What a long press on an item does.</summary>
		public bool PerformItemLongClick(int position)
		{
			ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(position));
			return ItemLongClick != null;
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(int position) { Position = position; }
			public int Position { get; }
		}
	}

	public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

	public class AbsListView : AdapterView
	{
		internal IOnScrollListener ScrollListener;
		public AbsListView(Context context) : base(context) { }
		public AbsListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public bool StackFromBottom { get; set; }
		public Color CacheColorHint { get; set; }
		internal bool DrawSelectorOnTop;
		internal int Selector;
		public void SetOnScrollListener(IOnScrollListener l) => ScrollListener = l;
		public void SetDrawSelectorOnTop(bool onTop) => DrawSelectorOnTop = onTop;
		public void SetSelector(int resID) => Selector = resID;

		public interface IOnScrollListener
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
		}

		/// <summary>The position of the visible row under the point, or -1 (the rows laid out are the children, from position 0).</summary>
		public int PointToPosition(int x, int y)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				View row = GetChildAt(i);
				if (row.Visibility == ViewStates.Visible && x >= row.Left && x < row.Right && y >= row.Top && y < row.Bottom) return i;
			}
			return -1;
		}

		/// <summary>What a finger scrolling the list does: the listener hears the touch scroll, the rows it then shows, and its end.</summary>
		public void TouchScroll(int firstVisibleItem, int visibleItemCount, int totalItemCount)
		{
			ScrollListener?.OnScrollStateChanged(this, ScrollState.TouchScroll);
			ScrollListener?.OnScroll(this, firstVisibleItem, visibleItemCount, totalItemCount);
			ScrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public IListAdapter Adapter { get; set; }

		/// <summary>Lays its adapter's rows out as its children, one under the other from the top, at its width (nothing scrolls here).</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			RemoveAllViews();
			for (int i = 0, top = 0; Adapter != null && i < Adapter.Count; i++)
			{
				// Here convertView is always null, and every adapter row is built again on each
				// layout. Android builds only the visible rows and hands back recycled ones.
				View row = Adapter.GetView(i, null, this);
				row.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
				AddView(row);
				row.Layout(0, top, r - l, top + row.MeasuredHeight);
				top += row.MeasuredHeight;
			}
		}
	}

	public class GridView : AbsListView
	{
		public GridView(Context context) : base(context) { }
		public GridView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public IListAdapter Adapter { get; set; }
	}

	public class MediaController : FrameLayout
	{
		public MediaController(Context context) : base(context) { }
		public event EventHandler NextClick;
		public event EventHandler PreviousClick;
		public bool IsShowing { get; private set; }
		public void Show(int timeout) => IsShowing = true;
		public void Hide() => IsShowing = false;
	}

	public class VideoView : View
	{
		public VideoView(Context context) : base(context) { }
		public VideoView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public Android.Net.Uri VideoUri { get; private set; }
		public bool IsPlaying { get; private set; }
		/// <summary>
		/// CurrentPosition stays where SeekTo left it while the video plays. Android advances it
		/// with playback.
		/// </summary>
		public int CurrentPosition { get; private set; }
		internal MediaController Controller;

		public event EventHandler Prepared;
		public event EventHandler Completion;

		public void SetMediaController(MediaController controller) => Controller = controller;

		public void SetVideoURI(Android.Net.Uri uri)
		{
			VideoUri = uri;
			// The player passed as sender is new and empty, so its VideoWidth and VideoHeight are
			// 0. Android's player carries the video's real size.
			Post(() => Prepared?.Invoke(new Android.Media.MediaPlayer(), EventArgs.Empty));
		}

		public void Start()
		{
			Console.WriteLine("VIDEO " + VideoUri);
			IsPlaying = true;
		}

		public void Pause() => IsPlaying = false;
		public void SeekTo(int msec) => CurrentPosition = msec;
		public void StopPlayback() { IsPlaying = false; VideoUri = null; }
	}

	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context) { }
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, TextFlagCapCharacters = 4096, TextFlagCapWords = 8192, TextFlagCapSentences = 16384, TextFlagNoSuggestions = 524288 }

	public interface IEditable : Java.Lang.ICharSequence { }

	public interface ITextWatcher
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
		void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
	}

	public static class Html
	{
		/// <summary>The text of the markup: tags dropped, line breaks kept, entities decoded.</summary>
		public static Java.Lang.ICharSequence FromHtml(string source)
		{
			// Whitespace and newlines in the source are kept as they are. Android collapses them,
			// and it also returns styled text rather than plain text.
			string text = System.Text.RegularExpressions.Regex.Replace(source ?? string.Empty, @"<br\s*/?>|</p>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty);
			return new Java.Lang.String(System.Net.WebUtility.HtmlDecode(text));
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet { }

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 2400;
		public float Density { get; set; } = 2.625f;
	}

	/// <summary>The system log: one line per entry on standard error.</summary>
	public static class Log
	{
		/// <summary>
		/// Returns 0, whereas Android's Log returns the number of bytes written.
		/// </summary>
		static int Write(char level, string tag, string msg) { Console.Error.WriteLine($"{level}/{tag}: {msg}"); return 0; }
		public static int Debug(string tag, string msg) => Write('D', tag, msg);
		public static int Info(string tag, string msg) => Write('I', tag, msg);
		public static int Warn(string tag, string msg) => Write('W', tag, msg);
		public static int Error(string tag, string msg) => Write('E', tag, msg);
	}

	public class Size : Java.Lang.Object
	{
		public Size(int width, int height) { Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
	}

	public class SparseArray : Java.Lang.Object
	{
		readonly SortedDictionary<int, Java.Lang.Object> _values = new SortedDictionary<int, Java.Lang.Object>();
		public void Append(int key, Java.Lang.Object value) => _values[key] = value;
		public int Size() => _values.Count;
		public Java.Lang.Object ValueAt(int index) => new List<Java.Lang.Object>(_values.Values)[index];
	}

	public class SparseIntArray : Java.Lang.Object
	{
		readonly SortedDictionary<int, int> _values = new SortedDictionary<int, int>();
		public void Append(int key, int value) => _values[key] = value;
		public int Get(int key) => _values.TryGetValue(key, out int v) ? v : 0;
	}
}

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		public int VideoWidth { get; }
		public int VideoHeight { get; }
	}

	public enum MediaActionSoundType { ShutterClick = 0, FocusComplete = 1 }

	public class MediaActionSound : Java.Lang.Object
	{
		/// <summary>
		/// Both methods do nothing, so no sound is loaded or played, unlike Android.
		/// </summary>
		public void Load(MediaActionSoundType soundName) { }
		public void Play(MediaActionSoundType soundName) { }
	}

	public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

	public static class RingtoneManager
	{
		/// <summary>
		/// The type is ignored: ringtone and alarm requests get the same notification-sound URI.
		/// </summary>
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
	}
}
