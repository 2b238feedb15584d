/*
 * Turns resource keys into display text for one feature. The name comes from AppResources and each
 * description from XAMLResources, each looked up in its own set's current culture. The
 * parameterless constructor gives placeholder text instead.
 */
using System.Collections.Generic;
using System.Text;
using FocusBox.Resx;
using System.Linq;

namespace FocusBox.Store
{
    public class FeatureResourceInfo
    {
        public string Name { get; }
        public IReadOnlyCollection<string> Descriptions { get; }

        public FeatureResourceInfo()
        {
            Name = "No text";
            Descriptions = new List<string> { "No text" };
        }

        public FeatureResourceInfo(string nameResourceKey, params string[] descriptionResourceKeys)
        {
            // An empty or null name key leaves Name null rather than setting the placeholder.
            if (!string.IsNullOrEmpty(nameResourceKey))
            {
                Name = AppResources.ResourceManager.GetString(nameResourceKey, AppResources.Culture);
            }

            Descriptions = descriptionResourceKeys
                .Select(x => XAMLResources.ResourceManager.GetString(x, XAMLResources.Culture))
                .ToList();
        }
    }
}
