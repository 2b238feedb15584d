/*
 * Shows the purchasable products as a swipeable carousel, with a product selector and a sliding
 * underline above it and a month/year period selector. The constructor builds the model and hooks
 * its DataLoaded event before calling Init. When data arrives, the handler hides the loading
 * indicator, rebuilds the underline and animates the carousel in. It then starts syncing carousel
 * position and selector segment both ways. OnSizeChanged stays idle until the first OnAppearing
 * clears isFirstAppearing; after that it hides the selector whenever every card fits the page
 * width.
 */
using System;
using System.Linq;
using FocusBox.Controls.Purchase;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using FocusBox.Logic;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Plugin.Segmented.Event;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using FocusBox.Controls;
using FocusBox.Converters;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePage : BasePageWithUIBlocker
    {
        public PurchasePageModel PurchaseModel { get; private set; } 

        public DashboardModel Dashboard => (Application.Current as App)?.AppData.Dashboard;
        public AppData AppData => (Xamarin.Forms.Application.Current as App)?.AppData;

        /// <summary>
        /// Chosen by the caller; Tasks makes the carousel jump to card index 1 once data loads, and
        /// the value is part of a trace event name.
        /// </summary>
        private Feature selectedFeature = Feature.Synchronization;
        /// <summary>
        /// While true, OnSizeChanged returns at once, so no layout decisions run before the page
        /// first appears.
        /// </summary>
        private bool isFirstAppearing = true;
        uint AnimationDurationMilliseconds = 500;

        public PurchasePage(Feature selectedFeature = Feature.Synchronization) 
        {
            this.selectedFeature = selectedFeature;

            PurchaseModel = new PurchasePageModel(PeriodType.Month);

            InitializeComponent();
            
            // Subscribed before Init so that a DataLoaded raised during Init still reaches the
            // handler.
            PurchaseModel.DataLoaded += PurchaseModel_DataLoaded;
            PurchaseModel.Init();

            // Swipes anywhere in the scroll view are forwarded to the carousel, not just swipes on
            // the cards.
            MainScrollView.SwipeLeft += ProductCarousel.OnSwipedLeft;
            MainScrollView.SwipeRight += ProductCarousel.OnSwipedRight;

            // These delegates let the carousel show and hide this page's loading blocker.
            ProductCarousel.BlockParentUI = () => BlockUI(BlockType.Loading);
            ProductCarousel.UnblockParentUI = () => UnblockUI(BlockType.Loading);

            // Two events are traced: one per feature and one counting every opening.
            App.TraceCustomEvent($"{nameof(PurchasePage)}_Opened_{this.selectedFeature}");
            App.TraceCustomEvent($"{nameof(PurchasePage)}_Opened");

            DependencyService.Get<IFirebase>().SetScreenView(this.GetType().Name);
        }

        private void PurchaseModel_DataLoaded(object sender, System.EventArgs e)
        {
            ProductLoadingActivityIndicator.IsRunning = false;
            ProductLoadingActivityIndicator.IsVisible = false;

            ProductCarousel.UpdateIsAnyProductBoughtFlag();
            UpdateProductsControlsAndShowProductsCarousel();
            // Hooked only after data has loaded, so earlier carousel moves never touch the
            // selector.
            ProductCarousel.PositionChanged += ProductCarousel_PositionChanged;

            if (selectedFeature == Feature.Tasks)
            {
                // Waits 100 ms before scrolling; returning false makes the timer fire just once.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    ProductCarousel.ScrollTo(1);
                    return false;
                });
            }

            PeriodSelector.OnSegmentSelected += SwitchPeriod;
        }

        private void ShowCarouselViewWithAnimation()
        {
            // Resetting to zero first makes the carousel grow and fade in from nothing on every
            // call.
            ProductCarousel.Scale = 0;
            ProductCarousel.Opacity = 0;
            ProductCarousel.ScaleTo(1, AnimationDurationMilliseconds, Easing.SpringIn);
            ProductCarousel.FadeTo(1, AnimationDurationMilliseconds, Easing.SpringIn);
        }

        private void UpdateProductsControlsAndShowProductsCarousel()
        {
            ProductSelectorUnderLine.Opacity = 0;
            ProductSelectorUnderLine.FadeTo(1, AnimationDurationMilliseconds, Easing.SpringIn);

            ShowCarouselViewWithAnimation();

            // Builds one star column per selector segment, so the underline in column 0 is one
            // segment wide. For example, 3 segments on a 300-wide grid give a 100-wide underline.
            UnderlineGrid.Children?.Clear();
            UnderlineGrid.ColumnDefinitions?.Clear();
            ProductSelector.Children.ForEach(x => UnderlineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star }));
            // The offset returns to 0 before ScrollUnderLine slides it to the selected segment.
            ProductSelectorUnderLine.TranslationX = 0;
            UnderlineGrid.Children.Add(ProductSelectorUnderLine, 0, 0);
            ScrollUnderLine(ProductSelector.SelectedSegment);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            SetBackground();

            // The flag is cleared before the manual call so that OnSizeChanged does not return
            // early. The size handler is attached only once, however many times the page appears.
            if (isFirstAppearing)
            {
                isFirstAppearing = false;
                SizeChanged += OnSizeChanged;
                OnSizeChanged(this, new EventArgs());
            }

            await AppData.CheckDordaliaStoreVersion();
        }

        private void SwitchPeriod(object sender, SegmentSelectEventArgs e)
        {
            // Segment 0 means monthly; any other index means yearly.
            PurchaseModel.PeriodType = e.NewValue == 0 ? PeriodType.Month : PeriodType.Year;
            UpdateProductsControlsAndShowProductsCarousel();
            // The rebuild above re-shows the underline, so the fit check runs again to hide the
            // selector if every card fits.
            OnSizeChanged(this, new EventArgs());
        }

        public void SetBackground()
        {
            Color gradientStartColor, gradientEndColor;

            // With productivity enabled, the gradient follows the dashboard's current absolute
            // productivity; otherwise it uses the fixed idle colors.
            if (AppData.CurrentLevel.EnabledProductivity)
            {
                gradientStartColor = ProductivityColorConverter.GetColor(Dashboard.Current.ProductivityAbsolute, false);
                gradientEndColor = ProductivityColorConverter.GetAltColor(Dashboard.Current.ProductivityAbsolute);
            }
            else
            {
                gradientStartColor = Colors.IdleColor;
                gradientEndColor = Colors.IdleColorAlt;
            }

            MainStackBackground.StartColor = gradientStartColor;
            MainStackBackground.EndColor = gradientEndColor;
        }

        private void ProductCarousel_PositionChanged(object sender, int position)
        {
            // Unhooked while SelectedSegment is set, so that if the selector raises its event, it
            // does not scroll the carousel back in a loop.
            ProductSelector.OnSegmentSelected -= ProductSelector_OnSegmentSelected;
            ProductSelector.SelectedSegment = position;
            ScrollUnderLine(position);
            ProductSelector.OnSegmentSelected += ProductSelector_OnSegmentSelected;
        }

        private void ProductSelector_OnSegmentSelected(object sender, SegmentSelectEventArgs e)
        {
            AppData.RegisterSessionEvent($"SelectedItem: {PeriodSelector.SelectedItem}");
            ScrollUnderLine(e.NewValue);
            ProductCarousel.ScrollTo(e.NewValue);
        }

        private void ScrollUnderLine(int newPosition)
        {
            // The offset is the segment index times the underline width. For example, index 2 with
            // a 100-wide underline slides 200 units over 400 ms.
            var targetPosition = newPosition * ProductSelectorUnderLine.Width;
            ProductSelectorUnderLine.TranslateTo(targetPosition, 0, 400, Easing.SpringOut);
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Does nothing before the first appearance or before the product cards exist.
            if (isFirstAppearing || ProductCarousel?.ProductCardList == null) return;

            int productCount = ProductCarousel.ProductCardList.Count;
            // Every term of the sum is the same card width, so the total is count × width. For
            // example, 3 cards × 300 = 900, compared with the page width.
            double totalWidth = ProductCarousel.ProductCardList.Sum(x => ProductCarousel.ProductCardWidth);

            bool isProductCarouselFullyVisible = totalWidth <= Width;

            AppData.RegisterSessionEvent($"isProductCarouselFullyVisible: {isProductCarouselFullyVisible}");

            // When everything fits, the selector and underline are pointless, so they are hidden
            // and swiping is turned off.
            if (isProductCarouselFullyVisible)
            {
                ProductSelectorUnderLine.IsVisible = false;
                ProductSelector.IsVisible = false;

                // Centers the cards only when the carousel is no wider than the page and its width
                // is not both unmeasured and unrequested (-1).
                if (!((ProductCarousel.Width > Width) || (ProductCarousel.Width == -1 && ProductCarousel.WidthRequest == -1)))
                {
                    ProductCarousel.ScrollToCenter();
                }
                ProductCarousel.IsSwipeEnabled = false;
            }
            else
            {
                //reset ProductCarousel's WidthRequest, or you cant center the card
                ProductCarousel.WidthRequest = 338;

                // Some cards are off screen here, so the selector returns as the way to reach
                // them.
                ProductSelectorUnderLine.IsVisible = true;
                ProductSelector.IsVisible = true;

                //scroll to current position, or your carousel will scroll to the beginning when you rotate your iphone
                ProductCarousel.IsSwipeEnabled = true;
                ProductCarousel.ScrollTo(ProductCarousel.CurrentPosition);
            }
        }

        /// <summary>
        /// Swipe handlers only record the swipe direction as a session event.
        /// </summary>
        private void OnSwipedLeft(object sender, SwipedEventArgs e)
        {
            AppData.RegisterSessionEvent(nameof(OnSwipedLeft));
        }

        private void OnSwipedRight(object sender, SwipedEventArgs e)
        {
            AppData.RegisterSessionEvent(nameof(OnSwipedRight));
        }

        private void OnContactUsTapped(object sender, EventArgs args)
        {
            // Opens the support link with the system launcher without awaiting the result.
            Launcher.OpenAsync(Links.SupportUri);
        }
    }
}
