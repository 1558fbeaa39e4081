/*
 * Lazily creates one shared set of masking shaders for effects. Both shaders use lrp with the
 * mask's red channel as the weight. colorMask gives mask × processed + (1 − mask) × unprocessed,
 * so a mask value of 0.25 takes 25 percent of the processed color. invColorMask swaps the two
 * sources.
 */
namespace melvimex
{
	public static partial class Engine
	{
		/// <summary>
		/// エフェクトが共通に使うシェーダ。Texture0 がマスク、Texture1 が処理前、Texture2 が処理後
		/// </summary>
		public sealed class Resource
		{
			/// <summary>マスクの白いところを処理後に: lerp(処理前, 処理後, マスク)</summary>
			public readonly PixelShader colorMask = new PixelShader(
				"ps_1_4\n" +
				"texld r0, t0\n" +
				"texld r1, t1\n" +
				"texld r2, t2\n" +
				"lrp r0, r0.r, r2, r1\n");

			/// <summary>マスクの黒いところを処理後に: lerp(処理後, 処理前, マスク)</summary>
			public readonly PixelShader invColorMask = new PixelShader(
				"ps_1_4\n" +
				"texld r0, t0\n" +
				"texld r1, t1\n" +
				"texld r2, t2\n" +
				"lrp r0, r0.r, r1, r2\n");
		}

		private static Resource engineResource;

		/// <summary>初めて使うときに作る</summary>
		public static Resource resource
		{
			get
			{
				// Created on first access and kept for later reads.
				if (engineResource == null) engineResource = new Resource();
				return engineResource;
			}
		}
	}
}
