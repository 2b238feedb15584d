/*
 * Immutable pair of a culture's name and native name, both set once through the constructor.
 */
namespace FocusBox.Data
{
    public class CultureInfoNames
    {
        public CultureInfoNames(string name, string nativeName)
        {
            this.Name = name;
            this.NativeName = nativeName;
        }

        public string Name { get; private set; }

        public string NativeName { get; private set; }
    }
}
