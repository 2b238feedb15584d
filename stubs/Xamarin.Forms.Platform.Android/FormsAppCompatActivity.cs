// Stand-in for Xamarin.Forms.Platform.Android (not served here): the activity that hosts a Xamarin.Forms Application
// and forwards the activity's lifecycle to it (no rendering).
namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		global::Xamarin.Forms.Application application;
		bool sleeping;

		protected void LoadApplication(global::Xamarin.Forms.Application application)
		{
			this.application = application;
			global::Xamarin.Forms.Application.Current = application;
			application.SendStart();
		}

		protected override void OnPause()
		{
			base.OnPause();
			if (application == null || sleeping)
				return;
			sleeping = true;
			application.SendSleep();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (application == null || !sleeping)
				return;
			sleeping = false;
			application.SendResume();
		}
	}
}
