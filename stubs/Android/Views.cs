// Stand-in for the Mono.Android views ElraVo.Droid uses (Android.Views, Android.Widget, Android.Graphics, Android.Util, Android.Text): a view tree with ids, and a layout inflater reading the app's layout files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public interface IViewParent
	{
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
		{
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Context Context { get; }

		internal int Id { get; set; }

		public int Width { get; internal set; }

		public int Height { get; internal set; }

		public IViewParent Parent { get; internal set; }

		public View RootView => Parent is View parent ? parent.RootView : this;

		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

		public ViewGroup.LayoutParams LayoutParameters { get; internal set; }

		public Drawable Background { get; private set; }

		public void SetBackground(Drawable background)
		{
			Background = background;
		}

		public void SetBackgroundResource(int resid)
		{
			Background = Drawable.FromResource(resid);
		}

		// Drawing views draw on the main thread once it is free.
		public void Invalidate()
		{
			if (invalidated)
				return;
			invalidated = true;
			AndroidHost.Post(() => {
				invalidated = false;
				OnDraw();
			});
		}

		bool invalidated;

		// Sizes follow the parents for views laid out to match them.
		internal virtual void SetSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		private protected virtual void OnDraw()
		{
		}

		/// <summary>
		/// Does nothing here: no measure pass follows, unlike Android, where it schedules a new
		/// measure and layout.
		/// </summary>
		public void RequestLayout()
		{
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			Width = measuredWidth;
			Height = measuredHeight;
		}

		public T FindViewById<T>(int id) where T : View => (T)FindView(id);

		private protected virtual View FindView(int id) => Id == id ? this : null;

		// The keyboard is never up here, so the window shows the whole root view.
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			outRect.Top = 0;
			outRect.Bottom = RootView.Height;
		}

		public static class MeasureSpec
		{
			public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
		}
	}

	public abstract class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs) : base(context)
		{
		}

		internal void AddView(View child, LayoutParams @params = null)
		{
			children.Add(child);
			child.Parent = this;
			child.LayoutParameters = @params ?? child.LayoutParameters;
			Fit(child);
		}

		internal override void SetSize(int width, int height)
		{
			base.SetSize(width, height);
			children.ForEach(Fit);
		}

		void Fit(View child)
		{
			var @params = child.LayoutParameters;
			if (@params != null)
				child.SetSize(@params.Width == LayoutParams.MatchParent ? Width : child.Width, @params.Height == LayoutParams.MatchParent ? Height : child.Height);
		}

		public void RemoveView(View view)
		{
			if (children.Remove(view))
				view.Parent = null;
		}

		public View GetChildAt(int index) => index < children.Count ? children[index] : null;

		private protected override View FindView(int id) =>
			base.FindView(id) ?? children.Select(child => child.FindViewById<View>(id)).FirstOrDefault(view => view != null);

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			internal const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		// The window never changes its layout here (no keyboard pushes it up).
		public event EventHandler GlobalLayout
		{
			add { }
			remove { }
		}
	}

	[Flags]
	public enum SoftInput
	{
		AdjustResize = 0x10
	}

	public class Window : Java.Lang.Object
	{
		/// <summary>
		/// The mode is ignored.
		/// </summary>
		public void SetSoftInputMode(SoftInput mode)
		{
		}
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	// The phone is held upright.
	class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	public class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
	}

	public class Surface : Java.Lang.Object
	{
		public Surface(SurfaceTexture surfaceTexture)
		{
		}
	}

	// Its surface is ready as soon as someone listens for it.
	public class TextureView : View
	{
		ISurfaceTextureListener surfaceTextureListener;

		public TextureView(Context context, IAttributeSet attrs) : base(context)
		{
		}

		public TextureView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
		{
		}

		public ISurfaceTextureListener SurfaceTextureListener
		{
			get => surfaceTextureListener;
			set {
				surfaceTextureListener = value;
				AndroidHost.Post(() => {
					SurfaceTexture = new SurfaceTexture();
					surfaceTextureListener?.OnSurfaceTextureAvailable(SurfaceTexture, Width, Height);
				});
			}
		}

		public bool IsAvailable => SurfaceTexture != null;

		public SurfaceTexture SurfaceTexture { get; private set; }

		/// <summary>
		/// The transform is ignored.
		/// </summary>
		public void SetTransform(Matrix transform)
		{
		}

		public interface ISurfaceTextureListener
		{
			void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
			bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
			void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
			void OnSurfaceTextureUpdated(SurfaceTexture surface);
		}
	}

	// Builds the views that the app's layout file (Resources/layout/NAME.xml, embedded in the app) names, with their ids.
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		LayoutInflater(Context context)
		{
			this.context = context;
		}

		public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root)
		{
			var name = AppResources.Name("Layout", resource);
			using var stream = AppResources.Open("Resources.layout", name + ".xml")
				?? throw new InvalidOperationException("No layout file for " + name);
			var view = Build(XElement.Load(stream));
			if (root == null)
				return view;
			root.AddView(view);
			return root;
		}

		View Build(XElement element)
		{
			var tag = element.Name.LocalName;
			var type = Type.GetType("Android.Widget." + tag) ?? Type.GetType("Android.Views." + tag) ?? FindRegistered(tag)
				?? throw new InvalidOperationException("Unknown view in layout: " + tag);
			var view = (View)Activator.CreateInstance(type, context, null);
			view.LayoutParameters = new ViewGroup.LayoutParams(Dimension(element, "layout_width"), Dimension(element, "layout_height"));
			var id = (string)element.Attribute(AndroidNs + "id");
			if (id != null)
				view.Id = AppResources.Id("Id", id.Substring(id.IndexOf('/') + 1));
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Build(child));
			return view;
		}

		/// <summary>
		/// Only match_parent becomes MatchParent; every other value, fixed sizes and fill_parent
		/// included, becomes WrapContent, unlike Android, which keeps fixed sizes in pixels and
		/// treats fill_parent as match_parent.
		/// </summary>
		static int Dimension(XElement element, string name) =>
			(string)element.Attribute(AndroidNs + name) == "match_parent" ? ViewGroup.LayoutParams.MatchParent : ViewGroup.LayoutParams.WrapContent;

		static Type FindRegistered(string tag) =>
			AppDomain.CurrentDomain.GetAssemblies().SelectMany(AppResources.TypesOf)
				.FirstOrDefault(t => typeof(View).IsAssignableFrom(t)
					&& (t.FullName == tag || t.GetCustomAttribute<RegisterAttribute>()?.Name.Replace('/', '.') == tag));
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context)
		{
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context, IAttributeSet attrs) : base(context)
		{
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class TextView : View
	{
		public TextView(Context context) : base(context)
		{
		}

		/// <summary>
		/// These text settings are ignored.
		/// </summary>
		public void SetAutoSizeTextTypeUniformWithConfiguration(int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit)
		{
		}

		public void SetAllCaps(bool allCaps)
		{
		}

		public void SetHintTextColor(ColorStateList colors)
		{
		}

		public Android.Text.InputTypes InputType { get; set; }

		public void SetRawInputType(Android.Text.InputTypes type)
		{
			InputType = type;
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class ListView : ViewGroup
	{
		public ListView(Context context) : base(context)
		{
		}

		public Color CacheColorHint { get; set; }

		/// <summary>
		/// The selector is ignored.
		/// </summary>
		public void SetSelector(int resID)
		{
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		Color(int argb)
		{
			this.argb = argb;
		}

		public static Color Transparent => new Color(0);

		public static Color Silver => new Color(unchecked((int)0xFFC0C0C0));

		/// <summary>
		/// Takes hex digits with or without '#' and pads to eight with F, so six digits become
		/// opaque; color names such as red, which Android accepts, throw FormatException here.
		/// </summary>
		public static Color ParseColor(string colorString) =>
			new Color(unchecked((int)Convert.ToUInt32(colorString.TrimStart('#').PadLeft(8, 'F'), 16)));

		public static implicit operator int(Color color) => color.argb;
	}

	public class Matrix : Java.Lang.Object
	{
		/// <summary>
		/// Returns true without changing the matrix; PostRotate below does the same.
		/// </summary>
		public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf) => true;

		public bool PostRotate(float degrees, float px, float py) => true;

		public enum ScaleToFit
		{
			Fill = 0
		}
	}

	public class RectF : Java.Lang.Object
	{
		float left, top, right, bottom;

		public RectF(float left, float top, float right, float bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public float CenterX() => (left + right) / 2;

		public float CenterY() => (top + bottom) / 2;

		public void Offset(float dx, float dy)
		{
			left += dx;
			right += dx;
			top += dy;
			bottom += dy;
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Top;
		public int Bottom;
	}

	public class SurfaceTexture : Java.Lang.Object
	{
		public void SetDefaultBufferSize(int width, int height)
		{
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		// A drawable file whose root is a shape loads as a GradientDrawable.
		internal static Drawable FromResource(int resid)
		{
			var name = AppResources.Name("Drawable", resid);
			using var stream = AppResources.Open("Resources.drawable", name + ".xml")
				?? throw new InvalidOperationException("No drawable file for " + name);
			return XElement.Load(stream).Name.LocalName == "shape" ? new GradientDrawable() : new Drawable();
		}
	}

	public class GradientDrawable : Drawable
	{
		/// <summary>
		/// The color is ignored.
		/// </summary>
		public void SetColor(int argb)
		{
		}
	}

	public class Icon : Java.Lang.Object
	{
		public static Icon CreateWithResource(Context context, int resId)
		{
			Drawable.FromResource(resId);
			return new Icon();
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
	}

	public class Rational : Java.Lang.Object
	{
		public Rational(int numerator, int denominator)
		{
		}
	}

	public class Size : Java.Lang.Object
	{
		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }
	}

	public class SparseIntArray : Java.Lang.Object
	{
		readonly Dictionary<int, int> values = new Dictionary<int, int>();

		/// <summary>
		/// Values are stored but cannot be read back, since this class offers no getter.
		/// </summary>
		public void Append(int key, int value)
		{
			values[key] = value;
		}
	}

	public static class Log
	{
		/// <summary>
		/// Writes to standard error and returns 0, where Android's Log.d returns the number of
		/// bytes written.
		/// </summary>
		public static int Debug(string tag, string msg)
		{
			Console.Error.WriteLine($"D/{tag}: {msg}");
			return 0;
		}
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		TextFlagNoSuggestions = 0x80000
	}
}
