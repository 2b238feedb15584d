// Stand-in for Mono.Android (not served here): Android.Runtime, only what the generated Resource classes call.
namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		// The ids in Resource are final here: there are no library resources to renumber.
		public static void UpdateIdValues()
		{
		}
	}
}
