/*
 * Scroll view whose swipe-left and swipe-right events fire, with null arguments, only when
 * OnSwipeLeft or OnSwipeRight is called.
 */
using System;
using Xamarin.Forms;

namespace FocusBox.Controls
{
	public class GestureScrollView : ScrollView
	{
		public void OnSwipeLeft()
		{
			this.SwipeLeft?.Invoke(this, null);
		}

		public void OnSwipeRight()
		{
			this.SwipeRight?.Invoke(this, null);
		}

		public event EventHandler<SwipedEventArgs> SwipeRight;
		public event EventHandler<SwipedEventArgs> SwipeLeft;
	}
}
