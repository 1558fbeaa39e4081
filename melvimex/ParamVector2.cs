/*
 * A pair-of-doubles parameter interpolated one component at a time and saved as "x,y" with
 * invariant round-trip numbers.
 */
using System;
using System.Globalization;

namespace melvimex
{
	/// <summary>2 次元ベクトルのパラメータ</summary>
	public class ParamVector2 : ParamBase<(double X, double Y)>
	{
		public ParamVector2(string name, string char_code, double x, double y)
			: base(name, char_code, (x, y))
		{
		}

		protected override (double X, double Y) InterpolateValue((double X, double Y) from, (double X, double Y) to, double ratio)
		{
			return (from.X + (to.X - from.X) * ratio, from.Y + (to.Y - from.Y) * ratio);
		}

		protected override string toText((double X, double Y) v)
		{
			return String.Format(CultureInfo.InvariantCulture, "{0:R},{1:R}", v.X, v.Y);
		}

		protected override (double X, double Y) parse(string text)
		{
			// The invariant culture writes a dot for decimals, so the comma only separates X and
			// Y; text with no comma throws IndexOutOfRangeException, and parts beyond the second
			// are ignored.
			string[] xy = text.Split(',');
			return (double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
		}
	}
}
