/*
 * Builds one EffectElementCategory for each of the keys Pen, Tuning and Effect, once, when the
 * class is first initialized. Every lookup returns that same instance. The display names are read
 * from MessageTable at initialization.
 */
using System.Collections.Generic;

namespace melvimex
{
	/// <summary>
	/// エフェクトの分類(キーごとに一つ)
	/// </summary>
	public static class EffectElementCategoryContainer
	{
		private static readonly Dictionary<EffectElementCategoryKey, EffectElementCategory> categories = create();

		private static Dictionary<EffectElementCategoryKey, EffectElementCategory> create()
		{
			Dictionary<EffectElementCategoryKey, EffectElementCategory> result = new Dictionary<EffectElementCategoryKey, EffectElementCategory>();
			result.Add(EffectElementCategoryKey.Pen, new EffectElementCategory(EffectElementCategoryKey.Pen, MessageTable.get("textEffectCategoryPen"), 0));
			result.Add(EffectElementCategoryKey.Tuning, new EffectElementCategory(EffectElementCategoryKey.Tuning, MessageTable.get("textEffectCategoryTuning"), 1));
			result.Add(EffectElementCategoryKey.Effect, new EffectElementCategory(EffectElementCategoryKey.Effect, MessageTable.get("textEffectCategoryEffect"), 2));
			return result;
		}

		public static EffectElementCategory of(EffectElementCategoryKey key)
		{
			// Any other key throws KeyNotFoundException, since only these three entries are added.
			return categories[key];
		}
	}
}
