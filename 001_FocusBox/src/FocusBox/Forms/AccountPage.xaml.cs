/*
 * Runs the account screen: choosing a sign-in provider, signing in and out, showing subscription
 * status, restoring store purchases and starting a data sync. The constructor resolves its
 * services, builds the XAML tree, then calls Refresh, which sets which panels are visible from the
 * login state and stored provider in DeviceParameters. SelectProvider stores a chosen provider and
 * shows its panel; SignIn calls AppData.TrySignIn and hands the result to UpdateUIAndSync, which
 * refreshes and then restores purchases and syncs. SetProviderUI records the shown provider in
 * DisplayedProvider, which Refresh reads afterwards, and InitSubscriptionUI sets storeLink, which
 * OnDetailsTapped opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FocusBox.Dependencies;
using FocusBox.Controls.Tooltips;
using FocusBox.Data;
using FocusBox.Logic;
using FocusBox.Resx;
using FocusBox.Store;
using FocusBox.Store.DordaliaClient;
using FocusBox.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Code Quality", "IDE0044: Add readonly modifier\n",
        Justification = "Designer bind properties need them not to be readonly.")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : BasePageWithUIBlocker
    {
        /// <summary>
        /// Null until SetProviderUI first runs; Refresh reads it afterwards to hide the user name
        /// when Apple is shown.
        /// </summary>
        private MobileServiceAuthenticationProviderExtended? DisplayedProvider { set; get; }

        private readonly IStoreService store;
        private readonly IStorage storage;
        private readonly IFeatureManager featureManager;
        /// <summary>
        /// Set only when the latest purchase is not active and came from the Microsoft Store or
        /// Google Play; otherwise it stays null.
        /// </summary>
        private string storeLink;

        /// <summary>
        /// Filled at the end of the constructor, after InitializeComponent has created the frames,
        /// and read only in OnAppearing.
        /// </summary>
        private List<View> providerButtonList;
        /// <summary>
        /// Title texts for SetProviderUI; Apple has none because its title label is hidden.
        /// </summary>
        private string MicrosoftAccountTitle = "Microsoft", GoogleTitle = "Google", TwitterTitle = "Twitter", FacebookTitle = "Facebook";

        public AccountPage()
        {
            store = Startup.ServiceProvider.GetService<IStoreService>();
            storage = Startup.ServiceProvider.GetService<IStorage>();
            featureManager = DependencyService.Get<IFeatureManager>();

            App.EnsureAccentColorIsSet(); //required
            InitializeComponent();
            InitDebugItems();
            // Refresh and the lines below set named XAML elements, so they must follow
            // InitializeComponent.
            Refresh();
            // The sync info panel is shown only while the trial of Synchronization is active;
            // otherwise it keeps its XAML visibility.
            if (featureManager.TrialFeatureIsActive(Feature.Synchronization))
            {
                SyncInfoStack.IsVisible = true;
            }
            DependencyService.Get<IFirebase>().SetScreenView(GetType().Name); 

            InitSubscriptionUI();
            providerButtonList = new List<View>()
            {
                AppleFrame,
                GoogleFrame,
                TwitterFrame,
                FacebookFrame,
                MicrosoftFrame
            };
        }

        /// <summary>
        /// Takes the largest laid-out Width and requests it for every provider frame, so widths
        /// 180, 200 and 190 all become 200.
        /// </summary>
        private void AlignSignInButtonWidthToWidest()
        {
            var maxWidth = providerButtonList.Max(b => b.Width);
            providerButtonList.ForEach(b => b.WidthRequest = maxWidth);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AlignSignInButtonWidthToWidest();
        }

        private void InitSubscriptionUI()
        {
            // Among subscriptions and durables, sorting by end date ascending and taking the last
            // picks the latest end date; a null Purchases list gives null and falls to the trial
            // or no-subscription panel.
            var lastActivePurchase = storage.Purchases?
                .Where(p => p.ProductType == ProductType.Subscription || p.ProductType == ProductType.Durable)
                .OrderBy(p => p.EndLifeTimeDateUtc)
                .LastOrDefault();

            if (lastActivePurchase != null) 
            {
                DateTime? expireTime = lastActivePurchase.EndLifeTimeDateUtc;
                // Active only if the end date exists, lies after AppData.Now and the state is
                // Purchased; each branch blanks the other branch's status label so one status text
                // remains.
                if ((expireTime != null && expireTime > AppData.Now) && lastActivePurchase.State == PurchaseState.Purchased)
                {
                    SubStatusExpired.Text = string.Empty;
                } 
                else 
                {
                    SubStatusActive.Text = string.Empty;

                    if (lastActivePurchase.StoreType == StoreType.MicrosoftStore || lastActivePurchase.StoreType == StoreType.GooglePlay)
                    {
                        // The enclosing condition admits only these two store types, so the
                        // throwing arm cannot be reached here.
                        storeLink = lastActivePurchase.StoreType switch
                        {
                            StoreType.MicrosoftStore => "https://account.microsoft.com/services/<store-product-id>/billing",
                            StoreType.GooglePlay => "https://play.google.com/store/account/subscriptions",
                            _ => throw new InvalidOperationException()
                        };

                        // On Android a Microsoft Store purchase gets no details link; every other
                        // case shows it.
                        if (Device.RuntimePlatform == "Android" && lastActivePurchase.StoreType == StoreType.MicrosoftStore)
                        {
                            StoreStatusDetails.IsVisible = false;
                        }
                        else
                        {
                            StoreStatusDetails.IsVisible = true;
                        }
                    }
                }

                // Expired purchases show the start date plus seven days instead of the end date; a
                // start on day 1 shows day 8. StartLifeTimeDateUtc must have a value then, or
                // .Value throws.
                EndLifeTimeDateUtc.Text = lastActivePurchase.State != PurchaseState.Expired 
                    ? lastActivePurchase.EndLifeTimeDateUtc.ToString()
                    : lastActivePurchase.StartLifeTimeDateUtc.Value.AddDays(7).ToString();

                ProductName.Text = lastActivePurchase.ProductName;
                ActiveSubInfoStack.IsVisible = true;
            }
            else if (featureManager.IsTrialActivated)
            {
                // Reached only with no matching purchase, when a trial was activated.
                Pre6TrialInfoStack.IsVisible = true;
            }
            else
            {
                NoSubInfoStack.IsVisible = true;
            }
        }

        /// <summary>
        /// Picks one of three layouts: signed in, provider chosen but signed out (sign-in button
        /// and change option), or no provider (provider picker only).
        /// </summary>
        private void Refresh()
        {
            if (DeviceParameters.IsLoggedIn)
            {
                UserName.Text = DeviceParameters.UserName;
                SelectProviderUI.IsVisible = false;
                SignInButton.IsVisible = false;
                SignInActivityIndicator.IsVisible = false;
                ProviderUI.IsVisible = true;
                UserInfo.IsVisible = true;
                SubscriptionUI.IsVisible = true;
                SyncSettingsUI.IsVisible = true;

                // The null-forgiving operator assumes a provider is always stored while signed in;
                // .Value throws if it is not.
                SetProviderUI(DeviceParameters.AuthProvider!.Value);
            }
            else
            {
                if (DeviceParameters.AuthProvider != null)
                {
                    SelectProviderUI.IsVisible = false;
                    UserInfo.IsVisible = false;
                    SubscriptionUI.IsVisible = false;
                    SyncSettingsUI.IsVisible = false;

                    SignInButton.IsVisible = true;
                    SignInActivityIndicator.IsVisible = true;
                    ProviderUI.IsVisible = true;
                    ProviderChangeButton.IsVisible = true;
                    ProviderNoChange.IsVisible = false;

                    SetProviderUI(DeviceParameters.AuthProvider.Value);
                }
                else
                {
                    SelectProviderUI.IsVisible = true;
                    UserInfo.IsVisible = false;
                    SubscriptionUI.IsVisible = false;
                    SyncSettingsUI.IsVisible = false;
                    SignInButton.IsVisible = false;
                    SignInActivityIndicator.IsVisible = false;
                    ProviderUI.IsVisible = false;
                }
            }
            // Runs after SetProviderUI, so it reflects the provider just shown; in the no-provider
            // layout DisplayedProvider keeps its earlier value. Refresh always hides the back
            // button; only SelectProvider shows it.
            UserName.IsVisible = DisplayedProvider != MobileServiceAuthenticationProviderExtended.Apple;
            BackToSelectButton.IsVisible = false;
        }

        private async void SelectProvider(object sender, EventArgs e)
        {
            // The tapped view's StyleId must equal an enum member name exactly, or Enum.Parse
            // throws.
            var authProvider = (MobileServiceAuthenticationProviderExtended) Enum.Parse(
                typeof(MobileServiceAuthenticationProviderExtended), ((View) sender).StyleId);

            // The choice is stored before the panel switches, so a later Refresh finds this
            // provider.
            await AppData.SetAuthProvider(authProvider);
            
            SetProviderUI(authProvider);
            SelectProviderUI.IsVisible = false;
            ProviderUI.IsVisible = true;
            // A freshly picked provider shows the fixed-provider label instead of the change
            // button, with the back button as the way out.
            ProviderNoChange.IsVisible = true;
            ProviderChangeButton.IsVisible = false;
            SignInButton.IsVisible = true;
            SignInActivityIndicator.IsVisible = true;
            BackToSelectButton.IsVisible = true;
        }

        /// <summary>
        /// For Azure Active Directory or any other value the title text and icon keep their earlier
        /// content.
        /// </summary>
        private void SetProviderUI(MobileServiceAuthenticationProviderExtended authProvider)
        {
            DisplayedProvider = authProvider;
            ProviderTitle.IsVisible = true;
            ProviderIcon.HorizontalOptions = LayoutOptions.Start;

            switch (authProvider)
            {
                case MobileServiceAuthenticationProviderExtended.MicrosoftAccount:
                    ProviderTitle.Text = MicrosoftAccountTitle;
                    ProviderIcon.Source = "ic_microsoft_48.png";
                    break;
                case MobileServiceAuthenticationProviderExtended.Google:
                    ProviderTitle.Text = GoogleTitle;
                    ProviderIcon.Source = "ic_google_48.png";
                    break;
                case MobileServiceAuthenticationProviderExtended.Twitter:
                    ProviderTitle.Text = TwitterTitle;
                    ProviderIcon.Source = "ic_twitter_48.png";
                    break;
                case MobileServiceAuthenticationProviderExtended.Facebook:
                    ProviderTitle.Text = FacebookTitle;
                    ProviderIcon.Source = "ic_facebook_48.png";
                    break;
                case MobileServiceAuthenticationProviderExtended.Apple:
                    ProviderTitle.IsVisible = false;
                    ProviderIcon.Source = "ic_apple_48.png";
                    ProviderIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    break;
                case MobileServiceAuthenticationProviderExtended.WindowsAzureActiveDirectory:
                    break;
                default:
                    break;
            }
        }

        private async void SignIn(object sender, EventArgs e)
        {
            SignInButton.IsEnabled = false;
            // The original label is saved so UpdateUIAndSync can restore it after the loading
            // text.
            var originalSignInText = SignInButtonLabel.Text;
            SignInButtonLabel.Text = AppResources.Loading;
            SignInActivityIndicator.IsRunning = true;

            var isAuthenticated = await AppData.TrySignIn();

            await UpdateUIAndSync(isAuthenticated, originalSignInText);
        }

        private async System.Threading.Tasks.Task UpdateUIAndSync(bool isAuthenticated, string originalSignInText)
        {
            // The button is reset whatever the outcome; Refresh and the purchase restore with sync
            // run only after a successful sign-in, with no callback.
            SignInActivityIndicator.IsRunning = false;
            SignInButton.IsEnabled = true;
            SignInButtonLabel.Text = originalSignInText;

            if (isAuthenticated)
            {
                Refresh();
                await AppData.RestorePurchaseAndSyncData(null);
            }
        }

        private async void SignOut(object sender, EventArgs e)
        {
            // Refresh runs after sign-out completes so the layout matches the new login state.
            await AppData.SignOut();
            Refresh();
        }

        /// <summary>
        /// Only swaps the change button for the fixed-provider label; the stored provider is not
        /// touched.
        /// </summary>
        private void ChangeProvider(object sender, EventArgs e)
        {
            ProviderNoChange.IsVisible = true;
            ProviderChangeButton.IsVisible = false;
        }

        private void GoToSelectProvider(object sender, EventArgs e)
        {
            // Re-derives all panels from DeviceParameters, which also hides the back button.
            Refresh();
        }

        private async void SyncDevice(object sender, EventArgs e)
        {
            // The tooltip flag is taken before syncing: true when the Synchronization trial is not
            // active. The lambda is handed to RestorePurchaseAndSyncData to call.
            var isTooltipVisible = !featureManager.TrialFeatureIsActive(Feature.Synchronization);
            await AppData.RestorePurchaseAndSyncData(
                () => AppData.CheckAndShowFeatureTooltip(Feature.Synchronization, MainGrid, isTooltipVisible));
        }

        private void ManageSubscription(object sender, EventArgs e)
        {
            // PushAsync is not awaited; the handler returns at once.
            Navigation.PushAsync(new PurchasePage(Feature.Synchronization));
        }

        private void InitDebugItems()
        {
        }

        private async void OnRestore(object sender, EventArgs e)
        {
            // Restoring needs a signed-in user; otherwise only the auth-needed tooltip appears.
            if (!DeviceParameters.IsLoggedIn)
            {
                TooltipControl.CreateAuthNeededInfo()
                    .Show(MainGrid);
                    
                return;
            }

            var restoreResult = await store.Restore();
            
            var title = XAMLResources.Store_Dialog_Title;
            // This unexpected-error text is kept only if none of the branches below matches.
            var text = IssuesTextResources.UnexpectedError +
                       IssuesTextResources.IfYouSeeThat +
                       TooltipControl.Support_Contacts.ToLowerInvariant();

            // && binds tighter than ||, so the count test is one alternative. Traces: 3 total and
            // 0 restored gives the error text, 3 and 3 full success, 3 and 1 partial, 0 and 0 full
            // success.
            if (restoreResult.Exception != null || !restoreResult.IsSuccess ||
                restoreResult.TotalPurchasesCount > 0 && restoreResult.RestoredPurchasesCount == 0)
            {
                text = XAMLResources.Store_Restore_Error;
            }
            else if (restoreResult.TotalPurchasesCount == restoreResult.RestoredPurchasesCount)
            {
                text = XAMLResources.Store_Restore_Success_All;
            }
            else if (restoreResult.RestoredPurchasesCount > 0)
            {
                text = XAMLResources.Store_Restore_Success_Part;
            }

            TooltipControl.CreateInfoTooltip(title, text)
                .Show(MainGrid);
        }

        public void OnDetailsTapped(object sender, EventArgs args)
        {
            // Opens the billing page chosen in InitSubscriptionUI; the call is not awaited.
            Launcher.OpenAsync(storeLink);
        }

        public void OnPrivacyPolicyTapped(object sender, EventArgs args)
        {
            // Opens the privacy policy in the system browser without awaiting.
            Launcher.OpenAsync("https://www.vendor.example/privacy");
        }
    }
}
