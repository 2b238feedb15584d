/*
 * Supplies a fixed set of shared button definitions for a level's welcome page. Each one pairs a
 * label with a Command that runs an async action. Every visible one first calls CloseWelcomePage,
 * which marks the current level's welcome screen as shown and then pops a modal page if one is
 * open, or else the top navigation page. Sync then syncs and loads data, and CreateContext pushes
 * an editor for a new empty context.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FocusBox.Resx;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// A button of the welcome page of a level
    /// </summary>
    public class WelcomeAction
    {
        public static WelcomeAction GetStarted { get; } = new WelcomeAction(XAMLResources.GET_STARTED, CloseWelcomePage);

        public static WelcomeAction Sync { get; } = new WelcomeAction(AppResources.SyncDialog_Title, async () =>
        {
            await CloseWelcomePage();
            await AppData.TrySyncAndLoadData(null);
        });

        public static WelcomeAction ViewDynamics { get; } = new WelcomeAction(AppResources.Ok, CloseWelcomePage);

        /// <summary>
        /// Built by the parameterless constructor, so ButtonText and Command stay null and
        /// IsVisible is false.
        /// </summary>
        public static WelcomeAction Hidden { get; } = new WelcomeAction();

        public static WelcomeAction Proceed { get; } = new WelcomeAction(AppResources.Ok, CloseWelcomePage);

        public static WelcomeAction CreateContext { get; } = new WelcomeAction(XAMLResources.ContextList_CREATENEWCONTEXT, async () =>
        {
            await CloseWelcomePage();
            await Application.Current.MainPage.Navigation.PushAsync(new EditContextPage(ContextModel.CreateEmpty(AppData.Dashboard)));
        });

        public static WelcomeAction Skip { get; } = new WelcomeAction(XAMLResources.SKIP, CloseWelcomePage);

        private WelcomeAction()
        {
        }

        private WelcomeAction(string buttonText, Func<Task> action)
        {
            ButtonText = buttonText;
            Command = new Command(async () => await action());
            IsVisible = true;
        }

        public string ButtonText { get; }

        public ICommand Command { get; }

        public bool IsVisible { get; }

        /// <summary>
        /// Null when the running application is not an App.
        /// </summary>
        private static AppData AppData => (Application.Current as App)?.AppData;

        private static async Task CloseWelcomePage()
        {
            AppData.CurrentLevel.SetWelcomeScreenShown();
            var navigation = Application.Current.MainPage.Navigation;
            // A welcome page shown modally is closed from the modal stack; otherwise it is popped
            // from the ordinary stack.
            if (navigation.ModalStack.Count > 0)
            {
                await navigation.PopModalAsync();
            }
            else
            {
                await navigation.PopAsync();
            }
        }
    }
}
