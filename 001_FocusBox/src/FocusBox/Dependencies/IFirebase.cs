/*
 * Reports screen views, with or without a class name, and user properties.
 */
namespace FocusBox.Dependencies
{
    public interface IFirebase
    {
        void SetScreenView(string screenName);

        void SetScreenView(string screenName, string className);

        void SetUserProperty(string name, string value);
    }
}
