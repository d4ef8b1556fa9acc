#pragma warning disable 1591

namespace dalvolia.Droid
{
	/// <summary>
	///  Single location for all resource definitions. This gets auto generated based on whats
	///  defined in the resources files. Do not modify.
	/// </summary>
	public partial class Resource
	{
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
