// Stand-in for Xamarin.Forms (not served here): the controls (Label with FormattedString/Span, Image, BoxView,
// ActivityIndicator, Entry, SearchBar, Switch, Slider, Picker, TimePicker), raising their real events when set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	[ContentProperty("Text")]
	public class Label : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), null);
		public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create("FormattedText", typeof(FormattedString), typeof(Label), null,
			propertyChanged: (b, o, n) => { var e = (Element)b; e.RemoveLogicalChild(o as Element); e.AddLogicalChild(n as Element); });
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), 14d);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Label), FontAttributes.None);
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Label), null);
		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
		public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create("LineBreakMode", typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
		public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create("TextDecorations", typeof(TextDecorations), typeof(Label), TextDecorations.None);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
		public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
		public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
		public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
		public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
		public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }

		internal override IEnumerable<Element> LogicalChildrenInternal => FormattedText == null ? base.LogicalChildrenInternal : base.LogicalChildrenInternal.Append(FormattedText);
	}

	public class GestureElement : Element
	{
		readonly ElementCollection<IGestureRecognizer> _gestureRecognizers;

		public GestureElement() { _gestureRecognizers = new ElementCollection<IGestureRecognizer>(this); }

		public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;

		internal override IEnumerable<Element> LogicalChildrenInternal => _gestureRecognizers.OfType<Element>();
	}

	[ContentProperty("Text")]
	public class Span : GestureElement
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Span), "");
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Span), Color.Default);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Span), -1d);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Span), FontAttributes.None);
		public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create("TextDecorations", typeof(TextDecorations), typeof(Span), TextDecorations.None);

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
		public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
	}

	[ContentProperty("Spans")]
	public class FormattedString : Element
	{
		readonly ElementCollection<Span> _spans;

		public FormattedString() { _spans = new ElementCollection<Span>(this); }

		public IList<Span> Spans => _spans;

		internal override IEnumerable<Element> LogicalChildrenInternal => _spans;

		public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };
		public static explicit operator string(FormattedString formatted) => formatted.ToString();

		public override string ToString() => string.Concat(_spans.Select(s => s.Text));
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image), null);

		public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
	}

	public abstract class ImageSource : Element
	{

		public static ImageSource FromFile(string file) => new FileImageSource { File = file };
		public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
		public static ImageSource FromResource(string resource, Type resolvingType) => FromResource(resource, resolvingType?.Assembly);
		public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
		{
			var asm = sourceAssembly ?? Assembly.GetCallingAssembly();
			return new StreamImageSource { ResourceId = resource, Stream = t => Task.FromResult(asm.GetManifestResourceStream(resource)) };
		}

		public static implicit operator ImageSource(string source) =>
			Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
	}

	public sealed class FileImageSource : ImageSource
	{
		public static readonly BindableProperty FileProperty = BindableProperty.Create("File", typeof(string), typeof(FileImageSource), null);

		public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }

		public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
		public static implicit operator string(FileImageSource file) => file?.File;

		public override string ToString() => File;
		public override bool Equals(object obj) => obj is FileImageSource f && f.File == File;
		public override int GetHashCode() => File?.GetHashCode() ?? 0;
	}

	public sealed class UriImageSource : ImageSource
	{
		/// <summary>
		/// Uri is a plain auto-property in this stub, so it raises no property-changed notification
		/// and cannot be the target of a binding; in Xamarin.Forms it is backed by a bindable
		/// property.
		/// </summary>
		public Uri Uri { get; set; }

		public override string ToString() => Uri?.ToString();
	}

	public class StreamImageSource : ImageSource
	{
		internal string ResourceId;

		/// <summary>
		/// Stream is a plain property here, while Xamarin.Forms backs it with a bindable property,
		/// so setting it in this stub notifies nothing.
		/// </summary>
		public Func<CancellationToken, Task<Stream>> Stream { get; set; }

		public override string ToString() => ResourceId ?? base.ToString();
	}

	public class BoxView : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(BoxView), Color.Default);

		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	}

	public class ActivityIndicator : View
	{
		public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", typeof(bool), typeof(ActivityIndicator), false);
		public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(ActivityIndicator), Color.Default);

		public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	}

	public class InputView : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(InputView), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(InputView), null);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(InputView), Color.Default);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(InputView), 14d);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(InputView), FontAttributes.None);

		internal InputView() { }

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

		public event EventHandler<TextChangedEventArgs> TextChanged;
	}

	public class Entry : InputView
	{
		public event EventHandler Completed;

		public void SendCompleted()
		{
			if (IsEnabled)
				Completed?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// SearchBar has only what InputView gives it in this stub; the Xamarin.Forms class also has
	/// its own members such as SearchButtonPressed and SearchCommand, which code written against
	/// this stub cannot reach.
	/// </summary>
	public class SearchBar : InputView
	{
	}

	public class Switch : View
	{
		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
		public static readonly BindableProperty OnColorProperty = BindableProperty.Create("OnColor", typeof(Color), typeof(Switch), Color.Default);
		public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create("ThumbColor", typeof(Color), typeof(Switch), Color.Default);

		public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
		public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
		public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }

		public event EventHandler<ToggledEventArgs> Toggled;
	}

	public class Slider : View
	{
		/// <summary>
		/// Minimum and Maximum accept any value in this stub, including Minimum at or above
		/// Maximum, whereas Xamarin.Forms validates that Minimum stays below Maximum and throws
		/// ArgumentException otherwise. Here an out-of-order pair only skews the coercion of Value
		/// toward Maximum: with Minimum 5 and Maximum 1, Math.Min(1, Math.Max(5, v)) is 1 for every
		/// v.
		/// </summary>
		public static readonly BindableProperty MinimumProperty = BindableProperty.Create("Minimum", typeof(double), typeof(Slider), 0d,
			propertyChanged: (b, o, n) => ((Slider)b).ClampValue());
		public static readonly BindableProperty MaximumProperty = BindableProperty.Create("Maximum", typeof(double), typeof(Slider), 1d,
			propertyChanged: (b, o, n) => ((Slider)b).ClampValue());
		public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(double), typeof(Slider), 0d, BindingMode.TwoWay,
			coerceValue: (b, v) => { var s = (Slider)b; return Math.Min(s.Maximum, Math.Max(s.Minimum, (double)v)); },
			propertyChanged: (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));
		public static readonly BindableProperty MinimumTrackColorProperty = BindableProperty.Create("MinimumTrackColor", typeof(Color), typeof(Slider), Color.Default);
		public static readonly BindableProperty MaximumTrackColorProperty = BindableProperty.Create("MaximumTrackColor", typeof(Color), typeof(Slider), Color.Default);
		public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create("ThumbColor", typeof(Color), typeof(Slider), Color.Default);

		public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
		public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
		public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
		public Color MinimumTrackColor { get => (Color)GetValue(MinimumTrackColorProperty); set => SetValue(MinimumTrackColorProperty, value); }
		public Color MaximumTrackColor { get => (Color)GetValue(MaximumTrackColorProperty); set => SetValue(MaximumTrackColorProperty, value); }
		public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }

		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		void ClampValue()
		{
			var v = Value;
			if (v < Minimum || v > Maximum)
				Value = v;
		}
	}

	public class Picker : View
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Picker), null);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Picker), Color.Default);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Picker), 14d);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Picker), FontAttributes.None);
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(Picker), null,
			propertyChanged: (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
			coerceValue: (b, v) => { var p = (Picker)b; return p.Items.Count == 0 ? -1 : Math.Max(-1, Math.Min((int)v, p.Items.Count - 1)); },
			propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(Picker), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));

		readonly ObservableCollection<string> _items = new ObservableCollection<string>();
		BindingBase _itemDisplayBinding;
		bool _syncing;

		public Picker()
		{
			_items.CollectionChanged += (s, e) => { if (!_syncing && ItemsSource == null) ClampAndSync(); };
		}

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
		/// <summary>
		/// Items is a plain ObservableCollection here, so it can be edited while ItemsSource is
		/// set; the CollectionChanged handler ignores such edits and the next ResetItems overwrites
		/// them. Xamarin.Forms locks Items while ItemsSource is set and throws
		/// InvalidOperationException on any edit.
		/// </summary>
		public IList<string> Items => _items;
		public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

		public BindingBase ItemDisplayBinding
		{
			get => _itemDisplayBinding;
			set
			{
				_itemDisplayBinding = value;
				if (ItemsSource != null)
					ResetItems();
			}
		}

		public event EventHandler SelectedIndexChanged;

		void OnItemsSourceChanged(IList oldValue, IList newValue)
		{
			if (oldValue is INotifyCollectionChanged o)
				o.CollectionChanged -= OnItemsSourceCollectionChanged;
			if (newValue is INotifyCollectionChanged n)
				n.CollectionChanged += OnItemsSourceCollectionChanged;
			ResetItems();
		}

		void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

		void ResetItems()
		{
			_syncing = true;
			_items.Clear();
			if (ItemsSource != null)
				foreach (var item in ItemsSource)
					_items.Add(GetDisplayMember(item));
			_syncing = false;
			ClampAndSync();
		}

		string GetDisplayMember(object item)
		{
			if (_itemDisplayBinding is Binding b)
				return b.Evaluate(item, typeof(string))?.ToString() ?? "";
			return item?.ToString() ?? "";
		}

		void ClampAndSync()
		{
			var i = SelectedIndex;
			var c = _items.Count == 0 ? -1 : Math.Max(-1, Math.Min(i, _items.Count - 1));
			if (c != i)
			{
				SelectedIndex = c;
				return;
			}
			_syncing = true;
			SelectedItem = c < 0 ? null : ItemsSource != null ? ItemsSource[c] : _items[c];
			_syncing = false;
		}

		void OnSelectedIndexChanged()
		{
			if (_syncing)
				return;
			_syncing = true;
			var i = SelectedIndex;
			if (i < 0)
				SelectedItem = null;
			else
				SelectedItem = ItemsSource != null ? (i < ItemsSource.Count ? ItemsSource[i] : null) : (i < _items.Count ? _items[i] : null);
			_syncing = false;
			SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
		}

		void OnSelectedItemChanged(object item)
		{
			if (_syncing)
				return;
			var i = ItemsSource != null ? ItemsSource.IndexOf(item) : (item is string s ? _items.IndexOf(s) : -1);
			SelectedIndex = i;
		}
	}

	public class TimePicker : View
	{
		public static readonly BindableProperty TimeProperty = BindableProperty.Create("Time", typeof(TimeSpan), typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay,
			validateValue: (b, v) => { var t = (TimeSpan)v; return t.TotalHours < 24 && t.TotalMilliseconds >= 0; });
		public static readonly BindableProperty FormatProperty = BindableProperty.Create("Format", typeof(string), typeof(TimePicker), "t");
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TimePicker), Color.Default);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(TimePicker), 14d);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(TimePicker), FontAttributes.None);

		public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
		public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
	}
}
