using System.Drawing;

namespace WeightScale.Properties
{
	internal class Resources
	{
		/// <summary>
		/// The tray icon's art is missing: a blank 32×32 placeholder stands in for it.
		/// </summary>
		internal static Bitmap WeightScale32
		{
			get { return new Bitmap(32, 32); }
		}
	}
}
