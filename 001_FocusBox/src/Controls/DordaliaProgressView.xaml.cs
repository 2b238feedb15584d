/*
 * Draws a 5-by-10 grid of squares and colors them from a bindable Count of focused, distracted and
 * idle units. The constructor builds fixed-size rows, columns and one BoxView per cell. Setting
 * Progress triggers ProgressChanged, which repaints cells in index order: focused first, then
 * distracted, then idle, and the rest transparent. ChangeSize can resize the grid afterwards.
 */
using System;
using FocusBox.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DordaliaProgressView : ContentView
    {
        public const int Rows = 5;
        public const int Cols = 10;
        /// <summary>
        /// Only the constructor and ChangeSize read this field, so assigning it directly after
        /// construction does not resize the grid.
        /// </summary>
        public int Size = 10;
        
        public DordaliaProgressView()
        {
            InitializeComponent();
            
            // Add rows
            for (var i = 0; i < Rows; i++)
            {
                MainGrid.RowDefinitions.Add(new RowDefinition {Height = Size});
            }
            
            // Add cols
            for (var i = 0; i < Cols; i++)
            {
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = Size});
            }
            
            // Add views
            for (var row = 0; row < Rows; row++)
            {
                for (var col = 0; col < Cols; col++)
                {
                    // Cells are added row by row, so child index i sits at row i / Cols and column
                    // i % Cols; for example, index 23 is row 2, column 3.
                    MainGrid.Children.Add(new BoxView {BackgroundColor = Color.Transparent, HeightRequest = Size, WidthRequest = Size}, col, row);
                }
            }
        }
        
        /// <summary>
        /// The default value is a Count with all three fields zero.
        /// </summary>
        public static BindableProperty ProgressProperty
            = BindableProperty.Create(nameof(Progress), typeof(Count), typeof(DordaliaProgressView), new Count(),
                BindingMode.TwoWay, propertyChanged: ProgressChanged);

        public Count Progress
        {
            get => (Count) GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        /// <summary>
        /// Updates the spacing and every row and column definition. The BoxViews keep the size
        /// requests they were given in the constructor.
        /// </summary>
        public void ChangeSize(int itemSize, int betweenItemSize)
        {
            MainGrid.ColumnSpacing = betweenItemSize;
            MainGrid.RowSpacing = betweenItemSize;
            Size = itemSize;
            foreach (RowDefinition row in MainGrid.RowDefinitions)
            {
                row.Height = Size;
            }

            foreach (ColumnDefinition col in MainGrid.ColumnDefinitions)
            {
                col.Width = Size;
            }
        }
        
        public struct Count
        {
            public int Focused;
            public int Distracted;
            public int Idle;

            public Count(int focused, int distracted, int idle)
            {
                Focused = focused;
                Distracted = distracted;
                Idle = idle;
            }

            public override bool Equals(object obj)
            {
                var other = (Count) obj;
                return Focused == other.Focused && Distracted == other.Distracted && Idle == other.Idle;
            }
        }

        private static void ProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The property is registered for this class, so the bindable object passed in is a
            // DordaliaProgressView.
            var view = bindable as DordaliaProgressView;
            view.HandleProgressChanged((Count) oldValue, (Count) newValue);
        }

        void HandleProgressChanged(Count oldValue, Count newValue)
        {
            // Early return
            if (oldValue.Equals(newValue))
            {
                return;
            }

            // Holds the index of the next cell to paint, shared across the three colored passes.
            var goalCount = 0;
            
            for (var i = 0; i < newValue.Focused; i++)
            {
                // There are 50 cells. If the counts exceed that, the method returns here without
                // running the transparent pass. For example, Focused 45 and Distracted 10 gives
                // cells 0–44 the focus color and 45–49 the packing color, then it stops at i = 50.
                if (i >= MainGrid.RowDefinitions.Count * MainGrid.ColumnDefinitions.Count)
                {
                    return;
                }
                MainGrid.Children[i].BackgroundColor = Colors.FocusColor;
                goalCount++;
            }
            
            // Loop bounds are cumulative. With Focused 3, Distracted 2 and Idle 4, cells 0–2 get
            // the focus color, 3–4 packing, 5–8 neutral, and 9–49 transparent.
            for (var i = goalCount; i < newValue.Distracted + newValue.Focused; i++)
            {
                if (i >= MainGrid.RowDefinitions.Count * MainGrid.ColumnDefinitions.Count)
                {
                    return;
                }
                MainGrid.Children[i].BackgroundColor = Colors.PackingColor;
                goalCount++;
            }
            
            for (var i = goalCount; i < newValue.Idle + newValue.Distracted + newValue.Focused; i++)
            {
                if (i >= MainGrid.RowDefinitions.Count * MainGrid.ColumnDefinitions.Count)
                {
                    return;
                }
                MainGrid.Children[i].BackgroundColor = Colors.NeutralColor;
                goalCount++;
            }

            // Clears cells that were colored by an earlier, larger count.
            for (var i = goalCount; i < MainGrid.RowDefinitions.Count * MainGrid.ColumnDefinitions.Count; i++)
            {
                MainGrid.Children[i].BackgroundColor = Color.Transparent;
            }
        }
    }
}
