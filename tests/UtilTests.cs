/*
 * Checks that Swap exchanges two ints, that SortSwapA leaves a pair ascending and SortSwapB leaves
 * it descending, and that each makes no change when the pair is already in that order.
 */
using Xunit;

namespace Fenvitra.Sys.Tests
{
	public class UtilTests
	{
		[Fact]
		public void SwapsAndSortSwaps()
		{
			int a = 1, b = 2;
			Util.Swap(ref a, ref b);
			Assert.Equal(new[] { 2, 1 }, new[] { a, b });
			Util.SortSwapA(ref a, ref b);
			Assert.Equal(new[] { 1, 2 }, new[] { a, b });
			Util.SortSwapA(ref a, ref b);
			Assert.Equal(new[] { 1, 2 }, new[] { a, b });
			Util.SortSwapB(ref a, ref b);
			Assert.Equal(new[] { 2, 1 }, new[] { a, b });
			Util.SortSwapB(ref a, ref b);
			Assert.Equal(new[] { 2, 1 }, new[] { a, b });
		}
	}
}
