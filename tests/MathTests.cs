/*
 * Checks that SetTransform2D builds a row-vector matrix that scales, then rotates about the
 * center, then adds the offset, with a null center meaning the origin and a null scale meaning
 * one.
 */
using System;
using Xunit;

namespace melvimex.Tests
{
	public class MathTests
	{
		// p' = p * M (行ベクトル)
		static void AssertMaps(Matrix44 m, float x, float y, float ex, float ey)
		{
			// Only the 2D part is used: M41 and M42 hold the translation.
			Assert.Equal(ex, x * m.M11 + y * m.M21 + m.M41, 4);
			Assert.Equal(ey, x * m.M12 + y * m.M22 + m.M42, 4);
		}

		[Fact]
		public void SetTransform2D_ScalesAndRotatesAboutCenterThenOffsets()
		{
			Matrix44 m = new Matrix44();
			m.SetTransform2D(new Vector2(2, 1), new Vector2(2, 3), (float)(Math.PI / 2), new Vector2(10, 20));
			AssertMaps(m, 2, 1, 12, 21);   // 中心は offset だけ動く
			AssertMaps(m, 3, 1, 12, 23);   // (1,0) -> 2 倍 (2,0) -> 90 度 (0,2)
			AssertMaps(m, 2, 2, 9, 21);    // (0,1) -> 3 倍 (0,3) -> 90 度 (-3,0)
		}

		[Fact]
		public void SetTransform2D_NullCenterIsOriginAndNullScaleIsOne()
		{
			Matrix44 m = new Matrix44();
			m.SetTransform2D(null, null, 0f, new Vector2(5, -1));
			AssertMaps(m, 3, 4, 8, 3);
			m.SetTransform2D(null, new Vector2(2, 2), (float)Math.PI, new Vector2(0, 0));
			// (3,4) is scaled to (6,8), then a half turn gives (-6,-8); the 4-digit tolerance
			// absorbs the rounding of cos(pi).
			AssertMaps(m, 3, 4, -6, -8);
		}
	}
}
