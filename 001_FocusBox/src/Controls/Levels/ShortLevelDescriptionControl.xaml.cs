/*
 * Shows a short description of one level and exposes values for its XAML bindings. When a hidden
 * label's property changes, it raises a change notice for the remaining-points value so bindings
 * read it again.
 */
using FocusBox.Logic;
using FocusBox.ViewModel;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Levels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShortLevelDescriptionControl : StackLayout
    {

        public AppData AppData => (Xamarin.Forms.Application.Current as App)?.AppData;
        public Level CurrentLevel { get; private set; }

        /// <summary>
        /// Subtracts the current total from the previous level's threshold, so a threshold of 100
        /// and a total of 70 gives 30.
        /// </summary>
        public int PointsToEndLevel => CurrentLevel.Previous.PointsToNextLevel - AppData.Dashboard.Total.Dordalia;

        public string LevelsExplanation_All_Part2_2 => Resx.XAMLResources.LevelsExplanation_All_Part2_2.Replace(':', '.');



        public ShortLevelDescriptionControl(Level level)
        {
            CurrentLevel = level;
            InitializeComponent();
        }



        private void NotVisibleLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The computed property raises no notice of its own, so this handler sends one.
            OnPropertyChanged(nameof(PointsToEndLevel)); 
        }
    }
}
