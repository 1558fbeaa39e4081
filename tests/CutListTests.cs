/*
 * Checks CutList's inserting, splitting, merging, point moves and removal against its flat list of
 * in and out points. It also checks that a deepCopy keeps its points after the original is edited.
 */
using Xunit;

namespace melvimex.Tests
{
	public class CutListTests
	{
		[Fact]
		public void CutsSplitMergeMoveAndRemoveWhileACopyStaysApart()
		{
			CutList cuts = new CutList();
			cuts.insertCut(10, 20, true);
			cuts.insertCut(12, 15, false);      // 再生区間を二つに分ける
			cuts.insertCut(30, 40, true);
			Assert.Equal(new long[] { 10, 12, 15, 20, 30, 40 }, points(cuts));
			Assert.Equal(1, cuts.searchCutPoint(13));
			Assert.False(cuts.isPlayTime(13));
			Assert.True(cuts.isPlayTime(16));
			Assert.False(cuts.isPlayTime(5));
			// The out point itself is not play time.
			Assert.False(cuts.isPlayTime(40));

			cuts.moveInPoint(1, 14);
			cuts.moveOutPoint(1, 22);
			Assert.Equal(14, cuts.get_inPoint(1));
			Assert.Equal(22, cuts[1]);
			Assert.True(cuts.isPlayTime(14));

			CutList copy = (CutList)cuts.deepCopy();
			cuts.insertCut(18, 35, true);       // 二つの再生区間をつなぐ
			Assert.Equal(new long[] { 10, 12, 14, 40 }, points(cuts));
			cuts.removeCut(0);
			Assert.Equal(14, cuts.firstIn);
			Assert.Equal(40, cuts.LastOut);
			Assert.Equal(new long[] { 10, 12, 14, 22, 30, 40 }, points(copy));
		}

		/// <summary>
		/// Flattens the cuts as in, out, in, out: an even i gives get_inPoint(i / 2), and an odd i
		/// gives cuts[i / 2], the out point.
		/// </summary>
		private static long[] points(CutList cuts)
		{
			long[] result = new long[cuts.countPoint];
			for (int i = 0; i < result.Length; ++i)
				result[i] = (i & 1) == 0 ? cuts.get_inPoint(i >> 1) : cuts[i >> 1];
			return result;
		}
	}
}
