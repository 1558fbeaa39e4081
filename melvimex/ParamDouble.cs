/*
 * A double parameter clamped to [MinValue, MaxValue] that interpolates linearly between keyframes
 * and saves with round-trip formatting.
 */
using System;
using System.Globalization;

namespace melvimex
{
	/// <summary>実数のパラメータ。値とキーフレームは [MinValue, MaxValue] に収まる</summary>
	public class ParamDouble : ParamBase<double>
	{
		/// <summary>編集画面での入力方法</summary>
		public enum UIType
		{
			Slider,
			InputNumber,
		}

		/// <summary>
		/// The range arguments come maximum first, then minimum.
		/// </summary>
		public ParamDouble(string name, string char_code, double max, double min, double default_value)
			: base(name, char_code, default_value)
		{
			this.MaxValue = max;
			this.MinValue = min;
		}

		public double MaxValue { get; private set; }
		public double MinValue { get; private set; }
		/// <summary>百分率で表示する値かどうか</summary>
		public bool isPercentValue { get; set; }
		public UIType uiType { get; set; }

		/// <summary>範囲を変え、値とキーフレームをその中に収める</summary>
		public void resetLimitValue(double min, double max)
		{
			this.MinValue = min;
			this.MaxValue = max;
			// Assigning the value to itself runs it through limit under the new range.
			this.ValueNotAnimated = this.ValueNotAnimated;
			for (int i = 0; i < this.keyframes.Count; i++)
			{
				// Writing under an existing key replaces the value without reordering keys, so
				// indexing by i stays valid through the loop.
				this.keyframes[this.keyframes.Keys[i]] = this.limit(this.keyframes.Values[i]);
			}
		}

		protected override double limit(double v)
		{
			// Example: with range [0, 1], 1.5 gives 1 and -0.2 gives 0; if the minimum exceeds the
			// maximum, every value becomes the minimum.
			return Math.Max(this.MinValue, Math.Min(this.MaxValue, v));
		}

		protected override double InterpolateValue(double from, double to, double ratio)
		{
			return from + (to - from) * ratio;
		}

		protected override string toText(double v)
		{
			return v.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
