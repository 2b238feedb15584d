// Jobs of the level welcome, the Account page, the purchase page and the store: the welcome's sync action to sign-in
// and sign-out, the products with their prices and a purchase that billing never makes, and a purchase that a test
// records, which the store verifies so that sync opens past the trial.
using System;
using System.Linq;
using Android.BillingClient.Api;
using FocusBox.Controls.Levels;
using FocusBox.Dependencies;
using FocusBox.Logic;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;
using static FocusBox.Tests.DatabaseTests;

namespace FocusBox.Tests
{
    /// <summary>
    /// Jobs of the level welcome, the Account page and the purchase page, with sign-in done through
    /// Google on the Account page and the store's purchase state read from IStorage.
    /// </summary>
    public class PurchaseAndWelcomeTests
    {
        static AppData Data => AppHarness.AppData;

        /// <summary>
        /// Resolved through Xamarin's DependencyService on every access, so it always reads the
        /// running app's feature manager.
        /// </summary>
        static IFeatureManager Features => DependencyService.Get<IFeatureManager>();

        [Fact]
        public void FreshStartWelcomesWithTheLevelPageWhoseSyncLeadsToSignInAndOut()
        {
            // keepWelcome leaves the level welcome page in front, where its sync action is tapped.
            Start(keepWelcome: true);
            Assert.IsType<WelcomeLevelPage>(CurrentPage);
            Assert.Contains("GET STARTED", Texts());
            Tap("Synchronization");
            WaitFor(() => DeviceHost.CurrentPage is AccountPage, "the Account page");
            SignInWithGoogle();

            // sameBackend keeps the backend of the first start, so the reopened app can show the
            // signed-in user and offer to change provider.
            Start(DataFolder, sameBackend: true);
            OpenAccountPage();
            var texts = Texts();
            Assert.Contains("user@google.example", texts);
            Assert.Contains(XAMLResources.Account_ChangeProvider, texts);
            Assert.DoesNotContain(XAMLResources.Account_ProviderNoChange, texts);
            Tap("SignOutButton");
            // Signing out must bring back the sign-in button and remove the user name.
            WaitFor(() => Find("SignInButton") != null && Find("UserName") == null, "SIGN IN");
        }

        [Fact]
        public void PastTheTrialGetProListsPricedProductsAndBuyEndsUnpaid()
        {
            StartPastTheTrial();
            Tap("SyncButton");
            Tap(XAMLResources.FeatureUnavailable_PurchaseButton);
            // Past the trial, sync is refused with a purchase button, and the purchase page must
            // list the products with their prices.
            WaitFor(() => DeviceHost.CurrentPage is PurchasePage && Find("$4.99") != null, "the products and their prices");
            Assert.Contains("$2.99", Texts());

            Tap("ProductBuyFrame");
            WaitFor(() => Find(IssuesTextResources.Issue_Title) != null, "the app's message");
            // Billing never completes a purchase here, so after the app's message no purchase is
            // stored and sync stays off.
            Assert.Empty(Startup.ServiceProvider.GetService<IStorage>().Purchases);
            Assert.False(Features.FeatureIsActive(Feature.Synchronization));
        }

        [Fact]
        public void ARecordedPurchaseIsVerifiedByTheStoreAndOpensSyncPastTheTrial()
        {
            Start();
            // A uniquely named context is saved locally before sign-in, so it can only come back
            // later through sync.
            var context = ContextModel.CreateEmpty(Data.Dashboard);
            context.Name = "synced " + Guid.NewGuid().ToString("N");
            OnMain(() => Data.SaveLocal(context));
            OpenAccountPage();
            SignInWithGoogle();

            // A fresh data folder on the same backend: the context is not local, which the refusal
            // check below confirms.
            StartPastTheTrial(sameBackend: true);
            Tap("SyncButton");
            WaitFor(() => Find(XAMLResources.FeatureUnavailable_PurchaseButton) != null, "the refusal");
            Assert.DoesNotContain(Data.Dashboard.FocusContexts, c => c.Id == context.Id);

            // The recorded purchase is cleared in finally so it cannot leak into other tests.
            TestPurchases.Record("dordalia.pro.monthly");
            try
            {
                Tap("SyncButton");
                WaitFor(() => Data.Dashboard.FocusContexts.Any(c => c.Id == context.Id && c.Name == context.Name), "the synced context");
                Assert.True(Features.FeatureIsActive(Feature.Synchronization) && !Features.TrialFeatureIsActive(Feature.Synchronization));
                // The store keeps its own product key, not the SKU the test recorded.
                Assert.Equal("ProTasksMonthly", Assert.Single(Startup.ServiceProvider.GetService<IStorage>().Purchases).ProductKey);
            }
            finally
            {
                TestPurchases.Clear();
            }
        }

        // A device at the reports level (its trial over) whose user signed in with Google on the Account page.
        static void StartPastTheTrial(bool sameBackend = false)
        {
            Start(sameBackend: sameBackend);
            // Setting level 6 by order on the main thread ends the trial, which the wait then
            // confirms.
            DeviceHost.Run(() => Data.Settings.CurrentLevel = Level.GetByOrder(6));
            WaitFor(() => !Features.FeatureIsActive(Feature.Synchronization), "the trial's end");
            OpenAccountPage();
            SignInWithGoogle();
        }

        static void SignInWithGoogle()
        {
            Tap("Google");
            Tap("SignInButton");
            // Waits until sync and loading have both finished, so later taps do not race with
            // them.
            WaitFor(() => Find("SyncButton") != null && !Data.Dashboard.IsSyncRunning && !Data.Dashboard.IsDataLoading, "the signed-in user");
        }

        static void OpenAccountPage()
        {
            // Pushes the page on the main thread and waits until it is really in front.
            OnMain(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new AccountPage()));
            WaitFor(() => DeviceHost.CurrentPage is AccountPage, "the Account page");
        }
    }
}
