// Stand-in for Xamarin.Forms (not served here): Xamarin.Forms.Xaml.XamlResourceIdAttribute, emitted by the XAML build
// step for each .xaml: the manifest resource name, the project path and the x:Class type.
using System;

namespace Xamarin.Forms.Xaml
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type)
        {
            ResourceId = resourceId;
            Path = path;
            Type = type;
        }

        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }
    }
}
