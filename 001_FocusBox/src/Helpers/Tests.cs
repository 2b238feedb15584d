/*
 * Defines a bindable attached property whose changes are copied onto an element's AutomationId, so
 * the id can come from a binding or style. The Get and Set accessors follow the attached-property
 * pattern, and the change callback does the copying.
 */
using Xamarin.Forms;

namespace FocusBox.Helpers
{
    /// <summary>
    /// Attached property that sets the element's AutomationId (bindable, unlike AutomationId itself).
    /// </summary>
    public static class Tests
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.CreateAttached(
            "AutomationId", typeof(string), typeof(Tests), null, propertyChanged: OnAutomationIdChanged);

        public static string GetAutomationId(BindableObject view)
        {
            return (string)view.GetValue(AutomationIdProperty);
        }

        public static void SetAutomationId(BindableObject view, string value)
        {
            view.SetValue(AutomationIdProperty, value);
        }

        /// <summary>
        /// Only Element instances receive the value. Other bindable objects store it, but nothing
        /// is copied.
        /// </summary>
        private static void OnAutomationIdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is Element element)
            {
                element.AutomationId = (string)newValue;
            }
        }
    }
}
