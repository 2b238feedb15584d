/*
 * Helpers that find a view's absolute screen position and animate the view to a given absolute
 * position. MoveTo uses GetScreenCoordinates to work out the translation it needs.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using System;

namespace FocusBox.Extensions
{
    public static class VisualElementExtensions
    {
        /// <summary>
        /// Вернуть позицию элемента на экране
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static Tuple<double, double> GetScreenCoordinates(this VisualElement view)
        {
            double screenX = view.X;
            double screenY = view.Y;
            // When the parent is the App itself there are no ancestors to add. The walk stops at
            // the first parent that isn't a VisualElement.
            if (view.Parent.GetType() != typeof(App))
            {
                for (var ancestor = (VisualElement)view.Parent; ancestor != null; ancestor = ancestor.Parent as VisualElement)
                {
                    screenX += ancestor.X;
                    screenY += ancestor.Y;
                }
            }

            return new Tuple<double, double>(screenX, screenY);
        }

        /// <summary>
        /// Переместить на заданные координаты на экране
        /// </summary>
        /// <param name="view"></param>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public static async Task MoveTo(this VisualElement view, Tuple<double, double> coordinates)
        {
            var currentScreenCoordinates = view.GetScreenCoordinates();
            // X and Y leave out the current translation, so the difference gives the translation
            // from the layout position. For example, a view at (100, 40) moving to (150, 40)
            // translates to (50, 0).
            await view.TranslateTo(coordinates.Item1 - currentScreenCoordinates.Item1, coordinates.Item2 - currentScreenCoordinates.Item2);
        }
    }
}
