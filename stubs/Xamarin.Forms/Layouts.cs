// Stand-in for Xamarin.Forms (not served here): layouts with live Children that keep Parent (StackLayout, Grid with its
// attached properties and definitions, AbsoluteLayout), and the single-content views (ContentView, Frame, ScrollView).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	/// <summary>
	/// Mimics the Xamarin.Forms layouts without measuring or arranging anything. Layout&lt;T&gt;
	/// keeps its children in an ElementCollection, so adding or removing a child sets or clears its
	/// Parent. It also exposes them as logical children for BindingContext and resource
	/// propagation. Grid keeps row and column as attached properties. ContentView and ScrollView
	/// hold one Content child the same way.
	/// </summary>
	public abstract class Layout : View
	{
		public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create("IsClippedToBounds", typeof(bool), typeof(Layout), false);
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout), default(Thickness));

		public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

		internal virtual IList ChildList => null;

		public void RaiseChild(View view)
		{
			var list = ChildList as ObservableCollection<View>;
			int i = list?.IndexOf(view) ?? -1;
			if (i < 0 || i == list.Count - 1)
				return;
			list.Move(i, list.Count - 1);
		}
	}

	[ContentProperty("Children")]
	public abstract class Layout<T> : Layout where T : View
	{
		readonly ElementCollection<T> _children;

		protected Layout()
		{
			_children = CreateChildren();
		}

		internal virtual ElementCollection<T> CreateChildren() => new ElementCollection<T>(this);

		public IList<T> Children => _children;
		internal override IList ChildList => _children;
		internal override IEnumerable<Element> LogicalChildrenInternal => base.LogicalChildrenInternal.Concat(_children);
	}

	public class StackLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
		public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(StackLayout), 6d);

		public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
	}

	public class AbsoluteLayout : Layout<View>
	{
	}

	public class Grid : Layout<View>
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(Grid), 6d);
		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(Grid), 6d);
		public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(Grid), null, defaultValueCreator: b => new ColumnDefinitionCollection());
		public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(RowDefinitionCollection), typeof(Grid), null, defaultValueCreator: b => new RowDefinitionCollection());

		public interface IGridList<T> : IList<T> where T : View
		{
			void Add(View view, int left, int top);
		}

		sealed class GridChildren : ElementCollection<View>, IGridList<View>
		{
			readonly Grid _grid;

			public GridChildren(Grid grid) : base(grid) { _grid = grid; }

			/// <summary>
			/// Only this left/top overload exists here. The Xamarin.Forms list also has overloads
			/// taking right and bottom bounds, plus AddHorizontal and AddVertical.
			/// </summary>
			public void Add(View view, int left, int top)
			{
				SetRow(view, top);
				SetColumn(view, left);
				Add(view);
			}
		}

		internal override ElementCollection<View> CreateChildren() => new GridChildren(this);

		public new IGridList<View> Children => (IGridList<View>)base.Children;

		public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
		public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
		public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
		public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }

		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
		public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
		public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
		public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
		public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
	}

	public class DefinitionCollection<T> : ObservableCollection<T> where T : class
	{
	}

	public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
	{
	}

	public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
	{
	}

	public sealed class RowDefinition : BindableObject
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(RowDefinition), GridLength.Star);

		public RowDefinition() { }
		public RowDefinition(GridLength height) { Height = height; }

		public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
	}

	public sealed class ColumnDefinition : BindableObject
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

		public ColumnDefinition() { }
		public ColumnDefinition(GridLength width) { Width = width; }

		public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
	}

	[ContentProperty("Content")]
	public class ContentView : Layout
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentView), null,
			propertyChanged: (b, o, n) => { var e = (Element)b; e.RemoveLogicalChild(o as Element); e.AddLogicalChild(n as Element); });

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		internal override IEnumerable<Element> LogicalChildrenInternal => Content == null ? base.LogicalChildrenInternal : base.LogicalChildrenInternal.Append(Content);
	}

	public class Frame : ContentView
	{
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Frame), Color.Default);
		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(Frame), true);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(float), typeof(Frame), -1.0f);

		public Frame()
		{
			SetDefault(PaddingProperty, new Thickness(20));
		}

		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
		public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
	}

	[ContentProperty("Content")]
	public class ScrollView : Layout
	{
		public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
		public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

		View _content;

		public View Content
		{
			get => _content;
			set
			{
				if (_content == value)
					return;
				OnPropertyChanging();
				RemoveLogicalChild(_content);
				_content = value;
				AddLogicalChild(value);
				OnPropertyChanged();
			}
		}

		public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
		public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

		public event EventHandler<ScrolledEventArgs> Scrolled;

		internal override IEnumerable<Element> LogicalChildrenInternal => _content == null ? base.LogicalChildrenInternal : base.LogicalChildrenInternal.Append(_content);

		/// <summary>
		/// Only raises Scrolled with the requested x and y and completes at once, and animated is
		/// ignored. In Xamarin.Forms the view actually scrolls, updates ScrollX and ScrollY, and
		/// the task ends when scrolling does.
		/// </summary>
		public Task ScrollToAsync(double x, double y, bool animated)
		{
			Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
			return Task.CompletedTask;
		}

	}
}
