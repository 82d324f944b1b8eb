/*
 * Integer swap helpers: SortSwapA leaves a <= b, SortSwapB leaves a >= b, swapping only when
 * needed.
 */
namespace Fenvitra.Sys
{
	public static class Util
	{
		public static void Swap(ref int a, ref int b)
		{
			int tmp = a;
			a = b;
			b = tmp;
		}

		public static void SortSwapA(ref int a, ref int b)
		{
			if(a > b) {
				Util.Swap(ref a, ref b);
			}
		}
		public static void SortSwapB(ref int a, ref int b)
		{
			if(a < b) {
				Util.Swap(ref a, ref b);
			}
		}
	}
}
