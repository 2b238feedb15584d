using System.Threading.Tasks;
using FocusBox.Logic;

namespace FocusBox.Dependencies
{
    public interface IFeatureManager
    {
        bool IsTrialActivated { get; }

        bool FeatureIsActive(Feature feature);

        /// <summary>
        /// Trial activation is queried per feature, apart from FeatureIsActive.
        /// </summary>
        bool TrialFeatureIsActive(Feature feature);

        Task ActivateFeatures();

        void Initialize(ILogTracer tracer);

        void ActivateFeatureForUITests(Feature feature);
    }
}
