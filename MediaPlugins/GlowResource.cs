/*
 * Shared particle effect resource with six shader fields, one vertex shader and five pixel
 * shaders, and no behavior of its own.
 */
using System.Windows;

using melvimex;

namespace MediaPlugins
{
	public sealed class GlowResource : ParticleEffectElementResource
	{
		public PixelShader extractShader;
		public PixelShader AveShader;
		public VertexShader UVShiftShader;
		public PixelShader addColor;
		public PixelShader addColorMask;
		public PixelShader invAddColorMask;
	}
}
