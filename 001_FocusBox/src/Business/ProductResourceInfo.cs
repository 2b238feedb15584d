/*
 * Builds the display data for one product plan. Header and period text are looked up in
 * XAMLResources by key. The feature list is kept as passed, and its display names are derived once
 * at construction through BaseFeatureManager.GetFeatureName.
 */
using System.Collections.Generic;
using System.Linq;
using FocusBox.Dependencies;
using FocusBox.Logic;
using FocusBox.Resx;

namespace FocusBox.Store
{
    public class ProductResourceInfo
    {
        public string Header { get; set; }
        public string Period { get; set; }
        public IReadOnlyCollection<Feature> Features { get; }
        public IList<string> FeatureNames { get; }
        public string GoogleId { get; set; }
        public string MicrosoftId { get; set; }
        public string AppleId { get; set; }
        public string WebId { get; set; }

        public IReadOnlyCollection<Feature> LockedFeatures { get; }

        public ProductResourceInfo(string keyHeader, string keyPeriod, IReadOnlyCollection<Feature> lockedFeatures, params Feature[] keyFeatures)
        {
            Header = XAMLResources.ResourceManager.GetString(keyHeader, XAMLResources.Culture);
            Period = XAMLResources.ResourceManager.GetString(keyPeriod, XAMLResources.Culture);
            LockedFeatures = lockedFeatures;
            // Features holds the caller's array itself. FeatureNames, built below, is a separate
            // list made once, so it does not follow later changes to that array.
            Features = keyFeatures;

            FeatureNames = keyFeatures
                .Select(x => BaseFeatureManager.GetFeatureName(x))
                .ToList();
        }
    }
}
