/*
 * Extends the particle-effect resource with three pixel shader fields for callers to fill and
 * read, with no logic of its own.
 */
#pragma warning disable 1591
using melvimex;

namespace MediaPlugins {
	public sealed class MonoChromeResource : ParticleEffectElementResource
	{
		// setMmonoWithoutMask MAIN-PS
		public PixelShader monoWithoutMask;
		// setMmonoWithMask MAIN-PS
		public PixelShader monoWithMask;
		// setMmonoWithInvMask MAIN-PS
		public PixelShader monoWithInvMask;
	}
}
#pragma warning restore 1591
