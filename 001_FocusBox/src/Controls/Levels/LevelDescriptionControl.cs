/*
 * Base class for level description panels. Each given text becomes a label styled as NormalText,
 * added in order. An optional image 330 wide is appended after all the labels, so it always sits
 * below the text. Styles are dynamic resources, so a theme change restyles the panel.
 */
using Xamarin.Forms;

namespace FocusBox.Controls.Levels
{
    public class LevelDescriptionControl : StackLayout
    {
        protected LevelDescriptionControl(string imageSource, params string[] texts)
        {
            SetDynamicResource(StyleProperty, "LevelDesc");
            foreach (var text in texts)
            {
                var label = new Label { Text = text };
                label.SetDynamicResource(StyleProperty, "NormalText");
                Children.Add(label);
            }

            // Subclasses pass null to get a panel made only of text.
            if (imageSource != null)
            {
                Children.Add(new Image { Source = imageSource, WidthRequest = 330 });
            }
        }
    }
}
