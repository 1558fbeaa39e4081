/*
 * Checks the matrices that preset animations produce and the draw arguments that transitions
 * record. Animations are looked up by code string through
 * PresetAnimationConfiguration.getAnimation, then transform gets a progress and time in seconds
 * together with the configuration. Transitions draw an input CycleTarget into a target, and the
 * test reads the last DrawArg recorded on the target's texture.
 */
using System;
using Xunit;

namespace melvimex.Tests
{
	public class PresetAnimationTests
	{
		static IPresetAnimation.Parameter At(float progress, float sec)
		{
			return new IPresetAnimation.Parameter { progress = progress, sec = sec };
		}

		[Fact]
		public void KenBurns_ScalesByInterpolatedScaleAndBringsCenterToMiddle()
		{
			var config = new PresetAnimationConfiguration {
				kenBurnsInterpolation = KenBurnsInterpolation.EaseIn,
				kenBurnsScaleStart = 1f, kenBurnsScaleEnd = 2f,
				kenBurnsCenterStartX = 0.5f, kenBurnsCenterStartY = 0.5f,
				kenBurnsCenterEndX = 0.1f, kenBurnsCenterEndY = 0.9f,
			};
			Matrix44 m = PresetAnimationConfiguration.getAnimation(PresetAnimationCodes.KenBurns).transform(At(0.5f, 4f), config);
			double g = 0.5 * 0.5;                       // EaseIn: x*x
			// Progress 0.5 under EaseIn gives g = 0.25, and the scale is the reciprocal of the
			// interpolated reciprocals: 1 / (0.125 + 0.75) ≈ 1.1429.
			double s = 1 / (g / 2 + (1 - g) / 1);
			double cx = 0.1 * g + 0.5 * (1 - g), cy = 0.9 * g + 0.5 * (1 - g);
			Assert.Equal(s, m.M11, 4);
			Assert.Equal(s, m.M22, 4);
			// The interpolated center (0.4, 0.6) is scaled and moved to 0.5, so M41 ≈ 0.5 - 0.457
			// = 0.043 and M42 ≈ 0.5 - 0.686 = -0.186.
			Assert.Equal(0.5 - cx * s, m.M41, 4);
			Assert.Equal(0.5 - cy * s, m.M42, 4);
		}

		[Theory]
		[InlineData("move_left", -1, 0)]
		[InlineData("move_right", 1, 0)]
		[InlineData("move_top", 0, -1)]
		[InlineData("move_Bottom", 0, 1)]
		public void Move_OffsetsBySpeedTimesSecondsAlongItsDirection(string code, float dx, float dy)
		{
			var config = new PresetAnimationConfiguration { moveSpeed = 0.1 };
			Matrix44 m = PresetAnimationConfiguration.getAnimation(code).transform(At(0.5f, 3f), config);
			Assert.Equal(1f, m.M11);
			Assert.Equal(1f, m.M22);
			// Speed 0.1 over 3 s moves 0.3 along the direction, with no scaling.
			Assert.Equal(dx * 0.3, m.M41, 4);
			Assert.Equal(dy * 0.3, m.M42, 4);
		}

		[Fact]
		public void UnknownCode_GivesNone()
		{
			// An unknown code yields null, not a default animation.
			Assert.Null(PresetAnimationConfiguration.getAnimation("zoom_in"));
		}

		static DrawArg Apply(ITransition t, float progress, Matrix44 transform, int flags, out CycleTarget input)
		{
			// Fresh 4x2 target and input, so the only DrawArg recorded is this apply call's.
			CycleTarget target = new CycleTarget(4, 2);
			input = new CycleTarget(4, 2);
			t.apply(target, input, new ITransition.Parameter { progress = progress, transform = transform, flags = flags });
			return target.GetTargetTexture().LastDrawArg;
		}

		[Theory]
		[InlineData(0f)]
		[InlineData(0.5f)]
		[InlineData(1f)]
		public void DefaultTransition_FadesInputInByProgress(float progress)
		{
			Matrix44 transform = new Matrix44();
			CycleTarget input;
			DrawArg arg = Apply(new DefaultTransitionLoader().GetLoader()(), progress, transform,
				(int)ITransition.Flag.LinearTextureFiltering, out input);
			Assert.Same(input.GetTargetTexture(), arg.Texture0);
			Assert.Same(transform, arg.LocalWorldMatrix);
			// Progress is passed in the W component of the first pixel shader constant.
			Assert.Equal(progress, arg.PixelShaderConstant[0].W);
			Assert.Equal(TextureFiltering.Linear, arg.TextureFilter);
			// The target is not cleared, so the input is drawn over what it already holds.
			Assert.True(arg.notClearRenderTarget);
		}

		[Theory]
		[InlineData(0f)]
		[InlineData(0.5f)]
		[InlineData(1f)]
		public void MoveTransition_MovesInputInAlongItsDirectionAfterTheTransform(float progress)
		{
			Matrix44 transform = new Matrix44();
			transform.SetTransform2D(null, new Vector2(2, 2), 0f, null);
			CycleTarget input;
			DrawArg arg = Apply(new MoveTransitionSource((float)(Math.PI / 2)).GetLoader()(), progress, transform, 0, out input);
			Assert.Same(input.GetTargetTexture(), arg.Texture0);
			Assert.Equal(2f, arg.LocalWorldMatrix.M11, 4);
			// At a quarter turn the movement is only along y.
			Assert.Equal(0f, arg.LocalWorldMatrix.M41, 4);
			// The offset is not multiplied by the scale of 2, so the movement is added after the
			// transform.
			Assert.Equal(-(1 - progress), arg.LocalWorldMatrix.M42, 4);   // 下向きに入る: 上に 1 画面分から
			// With flags 0, Point filtering is used.
			Assert.Equal(TextureFiltering.Point, arg.TextureFilter);
		}
	}
}
