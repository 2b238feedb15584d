using System;

namespace FocusBox
{
	public static class ServiceProviderExtensions
	{
		public static T GetService<T>(this IServiceProvider serviceProvider)
		{
			// Unregistered reference types come back as null; for a value type T this cast throws.
			return (T)serviceProvider.GetService(typeof(T));
		}
	}
}
