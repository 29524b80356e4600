#pragma warning disable 1591

namespace ProMISe.Droid
{
	/// <summary>
	///  Aapt-generated class representing the application's resources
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
