/*
 * Displays one progress column as a Grid holding a ProgressModel and a relative maximum. Updating
 * collapses the picture, swaps both values, raises change notices for several names, then grows
 * the picture back.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FocusBox.Helpers;
using FocusBox.ViewModel;

namespace FocusBox.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleCol : Grid
    {
        public ProgressModel Progress { get; private set; }
        public double MaxDordaliaRelative { get; private set; }
        public SimpleCol(ProgressModel progressModel, double maxDordaliaRelative)
        {
            Progress = progressModel;
            MaxDordaliaRelative = maxDordaliaRelative;
            InitializeComponent();
        }

        public void UpdateColumn(ProgressModel progressModel, double maxDordaliaRelative) 
        {
            // Flattening the picture first makes the closing animation grow it from zero height.
            ColumnPicture.ScaleY = 0;
            Progress = progressModel;
            MaxDordaliaRelative = maxDordaliaRelative;
            OnPropertyChanged(nameof(Progress));
            OnPropertyChanged("Title");
            OnPropertyChanged("Dordalia");
            OnPropertyChanged(nameof(MaxDordaliaRelative));
            OnPropertyChanged("ProductivityAbsolute");
            OnPropertyChanged("DordaliaRelative");
            // Runs from 0 to 1 over 250 ms; not awaited, so the method returns before it finishes.
            ColumnPicture.ScaleYTo(1, 250);       
        }

    }
}
