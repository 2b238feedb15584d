// Stand-in for Xamarin.Forms (not served here): ListView (one cell per item from ItemTemplate, following
// INotifyCollectionChanged), Cell/ViewCell, DataTemplate, gesture recognizers and Command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
	/// <summary>
	/// Mimics ListView by building one cell per item. Changing ItemsSource or ItemTemplate rebuilds
	/// every cell. An INotifyCollectionChanged source is followed, so an Add or Remove whose range
	/// fits the current items inserts or removes single cells, and any other change rebuilds. Each
	/// cell gets its item as BindingContext and becomes a logical child, next to a header that is a
	/// View. ViewCell, Command and the gesture recognizers turn taps and swipes into command calls
	/// and events.
	/// </summary>
	public class ListView : View
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
		public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header", typeof(object), typeof(ListView), null,
			propertyChanged: (b, o, n) => ((ListView)b).UpdateHeader());
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null, BindingMode.OneWayToSource);
		public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create("HasUnevenRows", typeof(bool), typeof(ListView), false);
		public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(int), typeof(ListView), -1);
		public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

		/// <summary>
		/// Cells exist for every item at once here. The Xamarin.Forms list creates them only for
		/// rows that come into view and may reuse them under its caching strategy.
		/// </summary>
		readonly List<Cell> _cells = new List<Cell>();
		readonly List<object> _items = new List<object>();
		Element _headerElement;

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
		public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
		public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
		public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
		public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
		public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

		// The materialized cells, one per item, in order.
		internal IReadOnlyList<Cell> Cells => _cells;
		internal Element HeaderElement => _headerElement;

		public event EventHandler<ScrolledEventArgs> Scrolled;

		internal override IEnumerable<Element> LogicalChildrenInternal
		{
			get
			{
				var l = base.LogicalChildrenInternal;
				if (_headerElement != null)
					l = l.Append(_headerElement);
				return l.Concat(_cells);
			}
		}

		public void SendScrolled(ScrolledEventArgs args) => Scrolled?.Invoke(this, args);

		void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (oldValue is INotifyCollectionChanged o)
				o.CollectionChanged -= OnCollectionChanged;
			if (newValue is INotifyCollectionChanged n)
				n.CollectionChanged += OnCollectionChanged;
			Rebuild();
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= _items.Count)
			{
				int i = e.NewStartingIndex;
				foreach (var item in e.NewItems)
					Insert(i++, item);
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _items.Count)
			{
				for (int k = 0; k < e.OldItems.Count; k++)
					RemoveAt(e.OldStartingIndex);
			}
			else
				Rebuild();
		}

		void Insert(int index, object item)
		{
			Cell cell = null;
			var content = ItemTemplate?.CreateContent();
			if (content is Cell c)
				cell = c;
			else if (content is View v)
				cell = new ViewCell { View = v };
			else
				cell = new ViewCell { View = new Label { Text = item?.ToString() } };
			_items.Insert(index, item);
			_cells.Insert(index, cell);
			cell.BindingContext = item;
			AddLogicalChild(cell);
		}

		void RemoveAt(int index)
		{
			var cell = _cells[index];
			_items.RemoveAt(index);
			_cells.RemoveAt(index);
			RemoveLogicalChild(cell);
		}

		void Rebuild()
		{
			while (_cells.Count > 0)
				RemoveAt(_cells.Count - 1);
			if (ItemsSource == null)
				return;
			foreach (var item in ItemsSource)
				Insert(_items.Count, item);
		}

		void UpdateHeader()
		{
			if (_headerElement != null)
				RemoveLogicalChild(_headerElement);
			_headerElement = null;
			var header = Header;
			if (header is View v)
				_headerElement = v;
			if (_headerElement != null)
				AddLogicalChild(_headerElement);
		}
	}

	public abstract class Cell : Element
	{
		public event EventHandler ForceUpdateSizeRequested;

		public void ForceUpdateSize() => ForceUpdateSizeRequested?.Invoke(this, EventArgs.Empty);
	}

	[ContentProperty("View")]
	public class ViewCell : Cell
	{
		View _view;

		public View View
		{
			get => _view;
			set
			{
				if (_view == value)
					return;
				OnPropertyChanging();
				RemoveLogicalChild(_view);
				_view = value;
				AddLogicalChild(value);
				OnPropertyChanged();
			}
		}

		internal override IEnumerable<Element> LogicalChildrenInternal => _view == null ? base.LogicalChildrenInternal : base.LogicalChildrenInternal.Append(_view);
	}

	public class ElementTemplate
	{
		internal ElementTemplate() { }

		internal ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }

		public Func<object> LoadTemplate { get; set; }

		public object CreateContent() => LoadTemplate?.Invoke();
	}

	public class DataTemplate : ElementTemplate
	{
		public DataTemplate() { }
		public DataTemplate(Type type) : base(() => Activator.CreateInstance(type)) { }
		public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
	}

	public interface IGestureRecognizer : INotifyPropertyChanged
	{
	}

	public class GestureRecognizer : Element, IGestureRecognizer
	{
	}

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TapGestureRecognizer), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(TapGestureRecognizer), null);
		public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create("NumberOfTapsRequired", typeof(int), typeof(TapGestureRecognizer), 1);

		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

		public event EventHandler Tapped;

		internal void SendTapped(Element sender)
		{
			var cmd = Command;
			if (cmd != null && cmd.CanExecute(CommandParameter))
				cmd.Execute(CommandParameter);
			Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
		}
	}

	public sealed class SwipeGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(SwipeGestureRecognizer), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(SwipeGestureRecognizer), null);
		public static readonly BindableProperty DirectionProperty = BindableProperty.Create("Direction", typeof(SwipeDirection), typeof(SwipeGestureRecognizer), default(SwipeDirection));

		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
		public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
		public SwipeDirection Direction { get => (SwipeDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }

		public event EventHandler<SwipedEventArgs> Swiped;

		public void SendSwiped(View sender, SwipeDirection direction)
		{
			if ((Direction & direction) == 0)
				return;
			var cmd = Command;
			if (cmd != null && cmd.CanExecute(CommandParameter))
				cmd.Execute(CommandParameter);
			Swiped?.Invoke(sender, new SwipedEventArgs(CommandParameter, direction));
		}
	}

	public class Command : ICommand
	{
		readonly Action<object> _execute;
		readonly Func<object, bool> _canExecute;

		public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
		public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
		public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
		public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }

		public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
		public void Execute(object parameter) => _execute(parameter);
		public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		public event EventHandler CanExecuteChanged;
	}
}
