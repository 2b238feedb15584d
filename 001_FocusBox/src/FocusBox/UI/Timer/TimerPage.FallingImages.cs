/*
 * Holds the two pools of small icons for the timer page's falling-image effect, one positive and
 * one negative, with seven pictures each. Both arrays are static, so they are built once for the
 * type and shared by every TimerPage instance. Each entry is an embedded resource looked up by its
 * manifest name in the assembly that contains App.
 */
using System.CodeDom.Compiler;
using FocusBox.Attributes;
using FocusBox.Controls.Chunks;
using FocusBox.Controls.Timer;
using FocusBox.Converters;
using FocusBox.Dependencies;
using FocusBox.Logic;
using FocusBox.Managers;
using FocusBox.Model;
using FocusBox.Model.Base;
using FocusBox.Properties;
using FocusBox.Storage;
using FocusBox.ViewModel;
using FocusBox.Web.Base;
using FocusBox.Web.Exceptions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.DateTime;

namespace FocusBox
{
    public partial class TimerPage : ContentPage
    {
        /// <summary>
        /// Images for the positive case, each named under the Positive folder path inside the
        /// Assets resources.
        /// </summary>
        private static readonly ImageSource[] PositiveImages = 
        {
            ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Arrow.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Cash.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Check.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Doc.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Smile.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Sun.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Wallet.png", typeof(App))

        };
        /// <summary>
        /// Negative counterpart, also seven sources, under the Negative resource path; its order is
        /// independent of the positive array.
        /// </summary>
        private static readonly ImageSource[] NegativeImages = 
        {
            ImageSource.FromResource("FocusBox.Assets.Falling.Negative.ic16Donut.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Negative.ic16FaceBook.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Negative.ic16GamePad.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Negative.ic16Rain.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Negative.ic16SmartPhone.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Negative.ic16TV.png", typeof(App)),
            ImageSource.FromResource("FocusBox.Assets.Falling.Negative.ic16YouTube.png", typeof(App))
        };

    }
}
