/*
 * Android feature setup keeps the base free features, then adds large icons as a trial.
 */
using FocusBox.Dependencies;


namespace FocusBox.Droid.Dependencies
{
	public class FeatureManager : BaseFeatureManager
	{
		protected override void ActivateDefaultFreeFeatures()
		{
			base.ActivateDefaultFreeFeatures();
			ActivateTrialFeature(FocusBox.Logic.Feature.LargeIcons);
		}
	}
}
