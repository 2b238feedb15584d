/*
 * Shows two progress fractions as a 10 by 10 grid of colored squares. The constructor builds the
 * rows, columns and one BoxView per cell. Setting Progress runs ProgressChanged, which recolors
 * the cells in child order: the focus share first, then the packing share, then the rest in
 * neutral. ChangeSize can later resize the cells and gaps without rebuilding the grid.
 */
using FocusBox.Data;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FocusBox.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TetrisProgressView : ContentView
    {
      public const int Rows = 10;

      public const int Cols = 10;

      /// <summary>
      /// Cell width and height, read once when the constructor builds the definitions; assigning it
      /// directly doesn't resize existing rows or columns, so use ChangeSize.
      /// </summary>
      public int Size = 5;

        /// <summary>
        /// Item1 is the focus fraction and Item2 the packing fraction; each hundredth maps to one
        /// square.
        /// </summary>
        public static BindableProperty ProgressProperty =
            BindableProperty.Create(
                nameof(Progress),
                typeof(Tuple<Double,Double>),
                typeof(TetrisProgressView),
                defaultBindingMode : BindingMode.TwoWay,
                propertyChanged : ProgressChanged, // bindable is the TetrisProgressView
                defaultValue: new Tuple<double, double>(0,0));

    public TetrisProgressView()
        {
            InitializeComponent();

            for (int row = 0; row < Rows; row++)
            {
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = Size });
            }

            for (int col = 0; col < Cols; col++)
            {
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = Size });
            }

            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    // Cells are added as column j, row i, so a child's index is i * Cols + j;
                    // filling children in order paints row by row from the top left.
                    MainGrid.Children.Add(new BoxView { BackgroundColor = Colors.NeutralColor }, j, i);
                }
            }
        }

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

        private static void ProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TetrisProgressView).HandleProgressChanged((Tuple<double,double>)oldValue, (Tuple<double,double>)newValue);
        }

        private void HandleProgressChanged(Tuple<double,double> oldValue, Tuple<double,double> newValue)
        {
            // Equal values skip recoloring.
            if (oldValue.Item1 == newValue.Item1 && oldValue.Item2 == newValue.Item2)
                return;

            // For example, (0.234, 0.1) gives 23 focus squares (children 0 to 22) and 10 packing
            // squares (23 to 32), leaving 33 to 99 neutral.
            int focusGridSquares = (int)Math.Round(newValue.Item1 * 100);
            int packedGridSquares = (int)Math.Round(newValue.Item2 * 100);

            int i = 0;
            for (; i < focusGridSquares; ++i)
            {
                MainGrid.Children[i].BackgroundColor = Colors.FocusColor;
            }

            for (; i < focusGridSquares + packedGridSquares; ++i)
            {
                MainGrid.Children[i].BackgroundColor = Colors.PackingColor;
            }

            // Resetting the remaining cells clears colors left from a larger earlier value.
            for (; i < 100; ++i)
            {
                MainGrid.Children[i].BackgroundColor = Colors.NeutralColor;
            }
        }

        public Tuple<Double,Double> Progress
        {
            get { return (Tuple<Double,Double>)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
    }
}
