/*
 * Slides a tooltip panel down from above and back up again. Show adds the given views and header,
 * then animates the panel in; Hide animates it out and then asks the owning dashboard page to
 * remove it.
 */
using FocusBox.Data;
using FocusBox.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace FocusBox.Controls.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tooltip : Frame
    {
        readonly DashboardPage dashboardPage;
        public Tooltip(DashboardPage dashboardPage)
        {
            this.dashboardPage = dashboardPage;
            InitializeComponent();
        }

        public async Task Show(string header, params View[] controls)
        {
            foreach (var c in controls)
            {
                TooltipContent.Children.Add(c);
            }
            TooltipHeader.Text = header;
            // The frame is placed 300 units up before it becomes visible, so the 250 ms slide runs
            // from -300 to 0, the same distance Hide moves it back.
            TooltipFrame.TranslationY = -300;
            TooltipFrame.IsVisible = true;
            await TooltipFrame.TranslateTo(0, 0, 250, Easing.SinInOut);
        }

        async void Hide(object sender, EventArgs e)
        {
            await TooltipFrame.TranslateTo(0, -300, 250, Easing.SinInOut);
            dashboardPage.HideTooltip(this);
        }
    }
}
