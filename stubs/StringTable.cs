// Stand-in for the program's hidden string table, WeightScale.ResourceHelper.StringTable, from
// which Dialog takes every text it shows. The table hides the program's strings: this decodes
// none, and each string shows as the number it is asked for.
namespace WeightScale.ResourceHelper
{
	public static class StringTable
	{
		public static string GetString(int index)
		{
			return index.ToString();
		}
	}
}
