/*
 * Shows product cards side by side in a grid, one column of ProductCardWidth per card, and moves
 * between them by translating the whole grid horizontally in response to swipes. Assigning
 * ProductCardList rebuilds the columns and cards, and each card receives callbacks into this view
 * for refreshing purchase flags, looking up the bought product and toggling the busy state.
 * Purchase state is computed over AllProductCardList, which is a separate list from the displayed
 * ProductCardList. On Android a transparent copy of the current card is layered onto MainGrid and
 * rebuilt whenever the position or the list changes. Busy transitions are forwarded to the parent
 * through the BlockParentUI and UnblockParentUI actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FocusBox.Helpers;
using FocusBox.ViewModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Purchase
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselViewLight : ContentView
    {
        /// <summary>
        /// Raised with the new index only when CurrentPosition actually changes; assigning the same
        /// index again raises nothing.
        /// </summary>
        public event EventHandler<int> PositionChanged;
        /// <summary>
        /// Index into ProductCardList of the card on screen; CurrentProductCard yields null when it
        /// is at or past the end of the list.
        /// </summary>
        private int currentPosition = 0;

        private Boolean isBusy = false;
        public Boolean IsBusy
        {
            get => isBusy;
            private set
            {
                // Only a real transition calls a parent action, so repeated busy reports from
                // cards block or unblock the parent once.
                if(value == isBusy)
                {
                    return;
                }
                if(value == true)
                {
                    BlockParentUI?.Invoke();
                }
                else
                {
                    UnblockParentUI?.Invoke();
                }

                // The field is written after the parent action runs, so a handler reading IsBusy
                // during BlockParentUI still sees the previous value.
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Tracked so the previous transparent copy can be taken off MainGrid before a new one is
        /// added.
        /// </summary>
        private ProductCardView InvisibleCard { get; set; }

        /// <summary>
        /// Fallback width: with zero margins, a 330-wide page gets WidthRequest 338, while a
        /// 340-wide page leaves WidthRequest unchanged.
        /// </summary>
        private readonly int defaultWidth = 338;

        public CarouselViewLight()
        {
            InitializeComponent();

            // The page width is read once at construction, so Application.Current.MainPage must
            // already exist; later resizes do not reapply this.
            if (Application.Current.MainPage.Width <= defaultWidth + Margin.Right + Margin.Left)
            {
                WidthRequest = defaultWidth;
            }

            // When ProductCardList has not been set yet, CurrentProductCard is null and this
            // returns without adding a copy.
            UpdateInvisibleProductCard();
        }

        private void UpdateInvisibleProductCard()
        {
            using (new Benchmark())
            {
                // This overlap logic only works for Android. For other platforms we don't know exactly why this blocking is need.
                if (Device.RuntimePlatform != Device.Android || CurrentProductCard == null)
                {
                    return;
                }

                // Removing the old copy first keeps at most one invisible card on MainGrid.
                if (InvisibleCard != null)
                {
                    MainGrid.Children.Remove(InvisibleCard);
                }

                // Logs the serialized current model as a session event before its copy is built.
                AppData.RegisterSessionEvent("CurrentProductCard " + JsonConvert.SerializeObject(CurrentProductCard));
                // The copy gets MainGrid as its container, position 0, and the same three
                // callbacks as the visible cards.
                InvisibleCard = new ProductCardView(CurrentProductCard, MainGrid, 0,
                                                    UpdateIsAnyProductBoughtFlag, GetBoughtProduct, SetBusyFlag);
                InvisibleCard.Opacity = 0;

                // Hides the copy while IsSwipeEnabled is false; a DataTrigger's setter is undone
                // once its condition stops holding, so the copy returns when swiping is
                // re-enabled.
                var dataTrigger = new DataTrigger(typeof(ProductCardView))
                {
                    Binding = new Binding(nameof(IsSwipeEnabled), source: this),
                    Value = false
                };

                dataTrigger.Setters.Add(new Setter
                {
                    Property = IsVisibleProperty,
                    Value = false
                });

                InvisibleCard.Triggers.Add(dataTrigger);
                MainGrid.Children.Add(InvisibleCard);
            }
        }

        /// <summary>
        /// Handed to every card as its busy callback; going through the IsBusy setter means the
        /// parent actions fire only on a change.
        /// </summary>
        private void SetBusyFlag(Boolean isBusy)
        {
            IsBusy = isBusy;
        }

        /// <summary>
        /// Computes one shared flag that is true when any model in AllProductCardList is bought,
        /// writes it to every model in that list, then raises purchase-flag notifications for the
        /// models in ProductCardList and for the current card.
        /// </summary>
        public void UpdateIsAnyProductBoughtFlag()
        {
            using (new Benchmark())
            {
                if (AllProductCardList == null)
                {
                    return;
                }

                // Example: with three models of which only the second is bought, the first loop
                // stops at the second, and all three get IsAnyProductBought set to true.
                var isAnyProductBought = false;
                foreach (var productCard in AllProductCardList)
                {
                    if (productCard.IsProductBought)
                    {
                        isAnyProductBought = true;
                        break;
                    }
                }
                foreach (var productCard in AllProductCardList)
                {
                    productCard.IsAnyProductBought = isAnyProductBought;
                }

                foreach (var productCard in ProductCardList)
                {
                    productCard.InvokeOnPropertyChangedForPurchaseFlags();
                }

                // Also raises change events for this view's CurrentProductCard and InvisibleCard
                // properties so bindings to them are reevaluated.
                if (CurrentProductCard != null)
                {
                    CurrentProductCard.IsAnyProductBought = isAnyProductBought;
                    CurrentProductCard.InvokeOnPropertyChangedForPurchaseFlags();
                    OnPropertyChanged(nameof(CurrentProductCard));
                    OnPropertyChanged(nameof(InvisibleCard));
                }
            }
        }

        /// <summary>
        /// Returns the first bought model in AllProductCardList, or null when the list is unset or
        /// nothing is bought.
        /// </summary>
        public ProductCardModel GetBoughtProduct()
        {
            return AllProductCardList?.FirstOrDefault(p => p.IsProductBought);
        }

        /// <summary>
        /// A new value notifies bindings, raises PositionChanged, then rebuilds the Android copy
        /// for the new card; the grid itself is only moved by ScrollTo.
        /// </summary>
        public int CurrentPosition
        {
            get => currentPosition;
            set
            {
                if (currentPosition == value)
                {
                    return;
                }

                currentPosition = value;
                OnPropertyChanged(nameof(CurrentPosition));
                PositionChanged?.Invoke(this, currentPosition);
                UpdateInvisibleProductCard();
            }
        }

        /// <summary>
        /// Null when the list is unset or the position is at or past its end, e.g. position 3 with
        /// a three-item list.
        /// </summary>
        public ProductCardModel CurrentProductCard =>
            ProductCardList != null && currentPosition < ProductCardList.Count ? ProductCardList[currentPosition] : null;

        /// <summary>
        /// Only assigning a different list triggers the rebuild in OnProductCardModelChanged;
        /// adding to or removing from the same list instance does not.
        /// </summary>
        public static readonly BindableProperty ProductCardListProperty = BindableProperty.Create(
            propertyName: nameof(ProductCardList),
            returnType: typeof(IList<ProductCardModel>),
            declaringType: typeof(CarouselViewLight),
            defaultValue: null,
            propertyChanged: OnProductCardModelChanged);
        public IList<ProductCardModel> ProductCardList
        {
            get => (IList<ProductCardModel>)GetValue(ProductCardListProperty);
            set => SetValue(ProductCardListProperty, value);
        }

        /// <summary>
        /// Assigning a non-null list recomputes the purchase flags; a null assignment leaves the
        /// flags as they were.
        /// </summary>
        public static readonly BindableProperty AllProductCardListProperty = BindableProperty.Create(
            propertyName: nameof(AllProductCardList),
            returnType: typeof(IList<ProductCardModel>),
            declaringType: typeof(CarouselViewLight),
            defaultValue: null,
            propertyChanged: OnAllProductCardModelChanging);
        public IList<ProductCardModel> AllProductCardList
        {
            get => (IList<ProductCardModel>)GetValue(AllProductCardListProperty);
            set => SetValue(AllProductCardListProperty, value);
        }

        private static void OnAllProductCardModelChanging(
            BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            var carouselView = bindable as CarouselViewLight;
            carouselView.UpdateIsAnyProductBoughtFlag();
        }

        public double ProductCardWidth
        {
            get => (double)GetValue(ProductCardWidthProperty);
            set => SetValue(ProductCardWidthProperty, value);
        }
        /// <summary>
        /// Read when cards are built and when scrolling, so changing it later does not resize
        /// columns that already exist.
        /// </summary>
        public static readonly BindableProperty ProductCardWidthProperty = BindableProperty.Create(
            propertyName: nameof(ProductCardWidth),
            returnType: typeof(double),
            declaringType: typeof(CarouselViewLight),
            defaultValue: 300.0);

        public Action BlockParentUI
        {
            get => (Action)GetValue(BlockParentUIProperty);
            set => SetValue(BlockParentUIProperty, value);
        }
        public static readonly BindableProperty BlockParentUIProperty = BindableProperty.Create(
            propertyName: nameof(BlockParentUI),
            returnType: typeof(Action),
            declaringType: typeof(CarouselViewLight),
            defaultValue: null);

        public Action UnblockParentUI
        {
            get => (Action)GetValue(UnblockParentUIProperty);
            set => SetValue(UnblockParentUIProperty, value);
        }
        public static readonly BindableProperty UnblockParentUIProperty = BindableProperty.Create(
            propertyName: nameof(UnblockParentUI),
            returnType: typeof(Action),
            declaringType: typeof(CarouselViewLight),
            defaultValue: null);

        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }
        /// <summary>
        /// Checked by both swipe handlers and bound by the invisible copy's trigger.
        /// </summary>
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsSwipeEnabled),
            returnType: typeof(bool),
            declaringType: typeof(CarouselViewLight),
            defaultValue: true);

        public int ProductCardSpacing
        {
            get => (int)GetValue(ProductCardSpacingProperty);
            set => SetValue(ProductCardSpacingProperty, value);
        }
        public static readonly BindableProperty ProductCardSpacingProperty = BindableProperty.Create(
            propertyName: nameof(ProductCardSpacing),
            returnType: typeof(int),
            declaringType: typeof(CarouselViewLight),
            defaultValue: 5);

        /// <summary>
        /// Horizontal space left on each side of one centered card: a 400-wide view with 300-wide
        /// cards gives 50.
        /// </summary>
        public double Peekareainsets => (Width - ProductCardWidth) / 2;

        private static void OnProductCardModelChanged(
            BindableObject bindable, object oldValue, object newValue)
        {
            using (new Benchmark())
            {
                if (newValue == null)
                {
                    return;
                }

                var carouselView = bindable as CarouselViewLight;

                // The old copy is removed here and re-created by UpdateInvisibleProductCard at the
                // end of this handler.
                if (carouselView.InvisibleCard != null)
                {
                    carouselView.MainGrid.Children.Remove(carouselView.InvisibleCard);
                }

                // Clearing both children and columns gives the new list exactly one column per
                // model, with nothing left from the previous list.
                carouselView.CarouselGrid.Children.Clear();
                carouselView.CarouselGrid.ColumnDefinitions.Clear();

                var position = 0;
                foreach (var productCardModel in newValue as IList<ProductCardModel>)
                {
                    carouselView.CarouselGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = carouselView.ProductCardWidth });
                    // Each card goes into the column matching its index, in row 0, and is given
                    // this view's callbacks.
                    carouselView.CarouselGrid.Children.Add(new ProductCardView(productCardModel, 
                                                                               carouselView.CarouselGrid, 
                                                                               position, 
                                                                               carouselView.UpdateIsAnyProductBoughtFlag, 
                                                                               carouselView.GetBoughtProduct, 
                                                                               carouselView.SetBusyFlag), 
                                                                               position, 
                                                                               0);
                    position++;
                }

                // Flags are refreshed only after every card exists; CurrentPosition is not reset,
                // so the copy is built for whatever index was current before.
                carouselView.UpdateIsAnyProductBoughtFlag();
                carouselView.UpdateInvisibleProductCard();
            }
        }

        /// <summary>
        /// Advances one card and stops at the last index; ScrollTo then assigns the same position
        /// again, which the setter ignores.
        /// </summary>
        public void OnSwipedLeft(object sender, SwipedEventArgs e)
        {
            if (!IsSwipeEnabled || CurrentPosition == ProductCardList.Count - 1)
            {
                return;
            }

            CurrentPosition += 1;
            ScrollTo(CurrentPosition);
        }

        /// <summary>
        /// Goes back one card and stops at index 0.
        /// </summary>
        public void OnSwipedRight(object sender, SwipedEventArgs e)
        {
            if (!IsSwipeEnabled || CurrentPosition == 0)
            {
                return;
            }

            CurrentPosition -= 1;
            ScrollTo(CurrentPosition);
        }

        public void ScrollTo(int position)
        {
            // Shifts the grid left by whole card widths: position 2 with 300-wide cards gives
            // -600.
            var translationX = -position * ProductCardWidth;
            // The 400 ms animation is not awaited, so CurrentPosition changes immediately while
            // the grid is still moving.
            CarouselGrid.TranslateTo(translationX, 0, 400, Easing.SpringOut);
            CurrentPosition = position;
        }

        public void ScrollToCenter()
        {
            // Example: 4 cards of width 300 with insets of 50 give 4 * 300 / 4 - 50 = 250, so the
            // grid moves to -250; CurrentPosition is left unchanged.
            var translationX = (ProductCardList.Count * ProductCardWidth) / 4 - Peekareainsets;
            CarouselGrid.TranslateTo(-translationX, 0, 400, Easing.SpringOut);
        }
    }
}
