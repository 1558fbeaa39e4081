/*
 * Checks that FontSetting puts a font into the screen device context only between Begin and End,
 * gives the previous selection back on End, and deletes the font it selected. Set only records the
 * family and size; IsValid turns true only inside a Begin/End pair. Replacing a setting with
 * op_Assign disposes the font it held, and so does Dispose. Equality compares the held fonts.
 */
using MediaPlugins;
using Xunit;

namespace melvimex.Tests
{
	public class FontSettingTests
	{
		// 画面の DC に選ばれているオブジェクト
		private static unsafe void* Selected { get { return Module1.GetDC(0)->selected; } }

		[Fact]
		public unsafe void BeginSelectsTheFontAndEndPutsTheOldOneBack()
		{
			using (FontSetting setting = new FontSetting())
			using (System.Drawing.Font font = new System.Drawing.Font("DejaVu Sans", 12f))
			{
				Assert.True(setting.Set("DejaVu Sans", 12f));
				Assert.False(setting.IsValid());
				void* before = Selected;

				Assert.True(setting.Begin());
				Assert.True(setting.IsValid());
				Assert.True(Selected != before);
				void* hfont = Selected;
				// The height should equal that of a System.Drawing font with the same family and
				// size.
				Assert.Equal(font.GetHeight(), setting.GetHeight('A'));
				Assert.Equal(12f, setting.GetSize());

				Assert.True(setting.End());
				Assert.True(Selected == before);
				// End が選んでいたフォントを削除している
				Assert.False(Module1.DeleteObject(hfont));
				Assert.False(setting.IsValid());
				// A second End without a new Begin fails and leaves the selection alone.
				Assert.False(setting.End());
				Assert.True(Selected == before);
			}
		}

		[Fact]
		public void BeginAndEndNeedAFontAndABegin()
		{
			using (FontSetting setting = new FontSetting())
			{
				// Begin fails when Set has not been called.
				Assert.False(setting.Begin());
				Assert.False(setting.IsValid());
				setting.Set("DejaVu Sans", 12f);
				// End fails without a matching Begin, even after Set.
				Assert.False(setting.End());
			}
		}

		// 持っているフォントを見るための派生
		private class Probe : FontSetting
		{
			public System.Drawing.Font Font { get { return font; } }
		}

		[Fact]
		public void AssignAndDisposeReleaseTheFontsTheyDrop()
		{
			// Not in a using block, because the test disposes it twice itself.
			Probe setting = new Probe();
			using (FontSetting other = new FontSetting())
			{
				setting.Set("DejaVu Sans", 12f);
				other.Set("DejaVu Serif", 10f);
				System.Drawing.Font replaced = setting.Font;
				setting.op_Assign(other);
				// A disposed System.Drawing font throws ArgumentException on GetHeight, so this
				// proves op_Assign disposed the replaced font.
				Assert.Throws<System.ArgumentException>(() => replaced.GetHeight());
				Assert.True(setting.op_Equality(other));
				Assert.Equal(10f, setting.GetSize());

				System.Drawing.Font assigned = setting.Font;
				setting.Dispose();
				Assert.Throws<System.ArgumentException>(() => assigned.GetHeight());
				setting.Dispose(); // 二度目の Dispose はバッファを解放し直さない
			}
		}

		[Fact]
		public void EqualsASettingWithTheSameFontOnly()
		{
			using (FontSetting a = new FontSetting())
			using (FontSetting same = new FontSetting())
			using (FontSetting other = new FontSetting())
			{
				a.Set("DejaVu Sans", 12f);
				same.Set("DejaVu Sans", 12f);
				other.Set("DejaVu Serif", 12f);
				Assert.True(a.op_Equality(same));
				Assert.False(a.op_Inequality(same));
				Assert.True(a.op_Inequality(other));
			}
		}
	}
}
