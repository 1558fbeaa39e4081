/*
 * A bool parameter with a label; the base interpolation keeps the earlier keyframe's value, so it
 * switches at each keyframe.
 */
namespace melvimex
{
	/// <summary>オン/オフのパラメータ</summary>
	public class ParamCheckBox : ParamBase<bool>
	{
		/// <param name="text">チェックボックスに添える文字列</param>
		public ParamCheckBox(string name, string char_code, bool default_value, string text)
			: base(name, char_code, default_value)
		{
			this.Text = text;
		}

		public string Text { get; private set; }
	}
}
