/*
 * Drops small images from near the top of a layout to the vertical position of a target element,
 * as a repeating animation. Eight hidden Image views are added to the layout as a pool.
 * StartFallingCycle measures the target, then launches pooled images on the main thread, and each
 * image's index returns to a queue of free indexes after it lands.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FocusBox.Controls
{
	public class FallingImagesAnimation
	{
		private readonly AbsoluteLayout _source;
		private readonly VisualElement _dest;
		private readonly Func<ImageSource[]> _getImages;
		private readonly Func<bool> _showFast;

		private double _fallingImageFinishY;
		private const double FallingImageStartY = 32.0;
		private const uint TimeToFallLong = 1200;
		private const uint TimeToFallShort = 300;

		private Image[] _fallingObjectsPool;

		private bool _animate;

		public FallingImagesAnimation(AbsoluteLayout source, VisualElement dest, Func<ImageSource[]> getImages, Func<bool> showFast)
		{
			_source = source;
			_dest = dest;
			_getImages = getImages;
			_showFast = showFast;

			CreateFallingImages();
		}

		private void CreateFallingImages()
		{
			// Eight views cap how many images can fall at once; they stay children of the source
			// and are only hidden between falls.
			var fallingObjectsCount = 8;
			_fallingObjectsPool = new Image[fallingObjectsCount];

			for (var i = 0; i < _fallingObjectsPool.Length; i++)
			{
				_fallingObjectsPool[i] = new Image
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start
				};

				_source.Children.Add(_fallingObjectsPool[i]);
			}
		}

		public async Task StartFallingCycle(Func<bool> runCondition)
		{
			var random = new Random();
			_animate = true;

			await CalculateFallingObjectsFinishY();

			var fallingObjectQueue = new Queue<int>();
			for (var i = 0; i < _fallingObjectsPool.Length; i++)
			{
				fallingObjectQueue.Enqueue(i);
			}

			// Each tick waits 50–199 ms and launches at most one image; the stop flag is only read
			// between ticks.
			while (runCondition.Invoke() && _animate)
			{
				var delay = random.Next(50, 200);
				await Task.Delay(delay);

				StartFalling(fallingObjectQueue, random);
			}
		}

		public async Task CalculateFallingObjectsFinishY()
		{
			var startAnimationAttempts = 0;
			// Sums Y up the ancestor chain and retries up to three times, 200 ms apart, while
			// layout is unfinished. For example, target Y 400 in a parent at Y 100 gives 500, and
			// 500 − 32 ≥ 50 ends the loop. After three misses the last sum is kept.
			while (startAnimationAttempts < 3)
			{
				_fallingImageFinishY = _dest.Y;
				var parent = _dest.Parent;
				while (parent is VisualElement element)
				{
					_fallingImageFinishY += element.Y;
					parent = element.Parent;
				}

				if (_fallingImageFinishY - FallingImageStartY >= 50)
					break;

				await Task.Delay(200);
				startAnimationAttempts++;
			}
		}

		public void StopFallingCycle()
		{
			_animate = false;
		}

		private void StartFalling(Queue<int> queue, Random random)
		{
			// All eight indexes are in flight, so this tick launches nothing.
			if (queue.Count == 0)
				return;

			Device.InvokeOnMainThreadAsync(
			async () =>
			{
				var index = queue.Dequeue();
				var imageView = _fallingObjectsPool[index];
				var images = _getImages.Invoke();

				imageView.Source = images[random.Next(0, images.Length)];
				var size = random.Next(16, 20);
				imageView.WidthRequest = size;
				imageView.HeightRequest = size;
				imageView.Rotation = random.Next(0, 359);
				// The horizontal start is within 24 either side of the centred position: width 200
				// and size 18 give 91, so TranslationX is drawn from 67 to 114.
				var offsetCenter = (_source.Width - size) / 2;
				var randomOffset = random.Next(
					(int)(offsetCenter - 24),
					(int)(offsetCenter + 24));
				imageView.TranslationX = randomOffset;
				var initialX = randomOffset;
				imageView.TranslationY = FallingImageStartY;
				var finishY = _fallingImageFinishY;

				uint timeToFall;
				Easing fallAnimationEasing;

				// Fast mode makes falls quicker, fainter and linear.
				if (_showFast.Invoke())
				{
					imageView.Opacity = 0.11;
					timeToFall = TimeToFallShort;
					fallAnimationEasing = Easing.Linear;
				}
				else
				{
					imageView.Opacity = 0.44;
					timeToFall = TimeToFallLong;
					fallAnimationEasing = Easing.SinIn;
				}

				imageView.IsVisible = true;
				await imageView.TranslateTo(initialX, finishY, timeToFall, fallAnimationEasing);
				imageView.IsVisible = false;

				queue.Enqueue(index);

			});
		}

		public void CancelAllAnimations()
		{
			if (_fallingObjectsPool == null)
				return;

			Device.BeginInvokeOnMainThread(() =>
			{
				foreach (var image in _fallingObjectsPool)
				{
					image.CancelAnimations();
				}
			});
		}
	}
}
