/*
 * Masks a layer with a texture that procAndRender draws, using that texture's red channel to scale
 * the input. An opacity parameter sets how much of the input stays outside the mask.
 * CreatePluginResource builds four ps_1_4 pixel shaders: normal, inverted, and a preview variant
 * of each. OnDraw picks one from the InvertMask check box and from whether the draw is a
 * non-strict root draw. The shader resource is shared between an effect and its deep copies, while
 * each instance owns its vertex.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Collections.Generic;
using melvimex;
using Drawing = melvimex.Drawing;

namespace MediaPlugins
{
	/// <summary>
	/// すぐ上のレイヤーの不透明度でこのレイヤーを丸くクリッピングするエフェクトです。
	/// </summary>
	[EffectElementCategory(EffectElementCategoryKey.Effect)]
	[EffectElementPriority(70)]
	public sealed class ClippingEffect : CustomParticleEffectElement
	{
		/// <summary>
		/// Shared shader set, assigned only in SetPluginResource.
		/// </summary>
		ClippingEffectResource resource;
		Vertex vertex;

		/// <summary>
		/// ClippingEffectクラスのインスタンスを初期化します。
		/// </summary>
		public ClippingEffect()
		{
			try
			{
				Info.Name         = MessageTable.get("textClippingEffectTitle");
				Info.Auth         = "DravoNia inc.";
				Info.DetailInfo   = "Clipping Effect";
				// Uses the base class's pen code constant instead of a string of its own.
				Info.CharCode     = CustomParticleEffectElement.ClippingPenCharCode;
				Info.MajorVersion = 1;
				Info.MinorVersion = 0;
				Info.BuildVersion = 0;
				Info.GroupName    = MessageTable.get("textMenuEffect");

				ParamList.Add(new ParamDouble(MessageTable.get("TextEffectOpacity"), "Opacity", 1, 0, 1)
				{
					AnimationIsEnable = true,
					isPercentValue    = true
				});

				initialize();
				// Assigned after initialize() returns, so these are the values in place once
				// construction ends.
				paramEffectPenSwitch.ValueNotAnimated = true;
				isPenEffect                           = true;
			}
			catch
			{
				Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// オブジェクトが破棄された時に呼び出されます。
		/// </summary>
		private void disposeProc()
		{

		}

		/// <summary>
		/// オブジェクトが生成された時に呼び出されます。
		/// </summary>
		private void createProc()
		{

		}

		/// <summary>
		/// エフェクトのディープコピーを行います。
		/// </summary>
		public sealed override object deepCopy()
		{
			// Besides the shared resource and the copied parameters, the particles are deep-copied
			// and appended to the new instance's list.
			ClippingEffect result = new ClippingEffect();


			result.SetPluginResource(resource);
			result.ParamList = paramDeepCopy();
			result.Particles.AddRange(particlesDeepCopy());

			return result;
		}

		/// <summary>
		/// エフェクトで指定した画像を描画するときに呼び出されます。
		/// </summary>
		/// <param name="input">入力テクスチャ</param>
		/// <param name="output">出力先テクスチャ</param>
		/// <param name="info">描画情報</param>
		/// <returns>描画に成功したらtrueを返す</returns>
		public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
		{
			var paramOpacity = (ParamDouble)findParam("Opacity");
			// The local Opacity is one minus the parameter: a parameter of 0.25 gives 0.75. When
			// the parameter is 0 or below, Opacity reaches 1, nothing is drawn and false is
			// returned.
			var Opacity      = 1.0 - paramOpacity.GetValue(info.renderTime);

			if (Opacity >= 1.0)
				return false;

			// Temporary mask texture with the output's sizes. procAndRender draws into it with the
			// alpha colour op, and it becomes Texture1 of the draw below.
			TargetTexture tex = new TargetTexture(output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);
			procAndRender(null, tex, info, DrawArg.DestColorOp.Alpha);

			DrawArg drawArg = new DrawArg();
			drawArg.RenderingTarget = output;
			drawArg.Vertex = vertex;
			drawArg.Texture0 = input;
			drawArg.Texture1 = tex;

			float outsideLevel;
			// Root, non-strict draws use the preview shaders and lift the level so the outside
			// never falls below 0.3. Opacity 0.75 gives 0.75 * 0.7 + 0.3 = 0.825, and Opacity 0
			// gives 0.3.
			if (info.isRootElement && !info.isStrictMode)
			{
				outsideLevel = (float)(Opacity * 0.7 + 0.3);
				if (((ParamCheckBox)findParam("InvertMask")).GetValue(info.renderTime))
				{
					drawArg.PixelShader = resource.invColor2AlphaPreview;
				}
				else
				{
					drawArg.PixelShader = resource.color2AlphaPreview;
				}
			}
			else
			{
				// Other draws use the plain level, so at Opacity 0 the shaders get c0 = 0.
				outsideLevel = (float)Opacity;
				if (((ParamCheckBox)findParam("InvertMask")).GetValue(info.renderTime))
				{
					drawArg.PixelShader = resource.invColor2Alpha;
				}
				else
				{
					drawArg.PixelShader = resource.color2Alpha;
				}
			}

			List<Vector4> list = new List<Vector4>();
			drawArg.PixelShaderConstant = list;
			// The shaders read their level from c0, which is filled from this one entry. The first
			// three components carry the level and the fourth is 1.
			list.Add(new Vector4(outsideLevel, outsideLevel, outsideLevel, 1.0f));

			Drawing.Draw(drawArg);

			// The mask texture is only needed for this one draw, so it is released here.
			if (tex != null)
				tex.Dispose();

			return true;
		}

		/// <summary>
		/// プラグインリソースを作成します。
		/// </summary>
		/// <returns>作成したプラグインリソースを返す</returns>
		public sealed override PluginResource CreatePluginResource()
		{
			ClippingEffectResource result = new ClippingEffectResource();
			// Samples input (t0) and mask (t1), adds c0 to the mask, then multiplies all input
			// channels by the summed red. With level 0.75, a pixel whose mask red is 0 keeps 75%
			// and one whose mask red is 0.25 gets a factor of 1.
			result.color2Alpha = new PixelShader("   ps_1_4                                          \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tadd\t\t\tr1, r1, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\tmul\t\t\tr0, r0, r1.r\t\t\t\t\t\t\n                    ");
			// Like color2Alpha, but the factor is one minus the summed red. With level 0.75 and
			// mask red 0 the factor is 0.25; with level 0 and mask red 1 it is 0.
			result.invColor2Alpha = new PixelShader("   ps_1_4                                          \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tadd\t\t\tr1, r1, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\tmul\t\t\tr0, r0, 1-r1.r\t\t\t\t\t\t\n                    ");
			// Preview: r2 is the input times c0, and lrp blends by mask red. This gives the full
			// input where mask red is 1 and the levelled input where it is 0; c0's alpha of 1
			// keeps the input's alpha in r2.
			result.color2AlphaPreview = new PixelShader("   ps_1_4                                          \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tmul\t\t\tr2, r0, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tlrp\t\t\tr0, r1.r, r0, r2\t\t\t\t\t\n                    ");
			// Inverted preview: blends by one minus mask red, so the full input shows where mask
			// red is 0 and the levelled input where it is 1.
			result.invColor2AlphaPreview = new PixelShader("   ps_1_4                                          \n                                                                        \n                        def\t\t\tc1, 0.3, 0.3, 0.3, 1.0              \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tmul\t\t\tr2, r0, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tlrp\t\t\tr0, 1-r1.r, r0, r2\t\t\t\t\t\n                    ");
			createParticleEffectPluginResource(result);

			return result;
		}

		/// <summary>
		/// プラグインリソースを設定します。
		/// </summary>
		/// <param name="res">設定するプラグインリソース</param>
		public sealed override void SetPluginResource(PluginResource res)
		{
			ClippingEffectResource    d = (ClippingEffectResource)res;
			resource = d;
			base.SetPluginResource(d);
		}

		/// <summary>
		/// インスタンスリソースが生成される時に呼び出されます。
		/// </summary>
		/// <param name="schd">描画情報</param>
		/// <param name="setting">オーディオ設定</param>
		public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			// Here the state is set to Created before the base call runs.
			vertex = Drawing.CreateRectVertex(2, SourceElement.Width, SourceElement.Height, true);
			InstanceResourceState = ResourceState.Created;
			base.OnCreateInstanceResource(schd, setting);
		}

		/// <summary>
		/// インスタンスリソースが破棄される時に呼び出されます。
		/// </summary>
		public sealed override void OnClearInstanceResource()
		{
			// The vertex is disposed through the reference the using statement captured, even
			// though the field is nulled inside the block.
			using (vertex)
			{
				vertex = null;
			}
			
			InstanceResourceState = ResourceState.None;
			base.OnClearInstanceResource();
		}

		/// <summary>
		/// エフェクトのアイコンを作成します。
		/// </summary>
		/// <returns>作成したアイコンを返す</returns>
		public sealed override UIElement CreateIcon()
		{
			try
			{
				Assembly      myAssembly  = Assembly.GetExecutingAssembly();
				FrameworkElement root;
				using (System.IO.StreamReader reader = new System.IO.StreamReader(myAssembly.GetManifestResourceStream("Clipping.xaml"), System.Text.Encoding.UTF8))
					root = (FrameworkElement)XamlReader.Load(reader.BaseStream);
				Image image               = (Image)root.FindName("image");

				// If the XAML has no element named image, the root is returned without a picture.
				if (image != null)
				{
					BitmapFrame bitmapFrame = BitmapFrame.Create(myAssembly.GetManifestResourceStream("Clipping.png"));
					image.Source = bitmapFrame;
				}

				return root;
			}
			catch (Exception e)
			{
				// Logs and asserts, then rethrows so the icon request still fails.
				Debug.Log("Error accessing resources!" + e.Message);
				Debug.DebugAssert(false);
				throw;
			}
		}

		/// <summary>
		/// オブジェクトが破棄される時に呼び出されます。
		/// </summary>
		/// <param name="disposing">trueならマネージ、アンマネージ両方のリソースが解放される、falseならアンマネージリソースのみ解放される</param>
		protected sealed override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// base.Dispose sits in finally so the base class is released even if disposeProc
				// throws.
				try
				{
					disposeProc();
				}
				finally
				{
					//親クラスのDisposeを必ず呼び出す
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					;
				}
				finally
				{
					//親クラスのDisposeを必ず呼び出す
					base.Dispose(false);
				}
			}
		}
	}

	/// <summary>
	/// Holds the four shaders built in CreatePluginResource. One instance is shared by an effect
	/// and all its deep copies.
	/// </summary>
	public sealed class ClippingEffectResource : ParticleEffectElementResource
	{
		/// <summary>
		/// Plain shader: scales the input by mask red plus c0.
		/// </summary>
		public PixelShader color2Alpha;

		/// <summary>
		/// Plain shader using one minus that sum.
		/// </summary>
		public PixelShader invColor2Alpha;

		/// <summary>
		/// Preview shader: blends the full input with the levelled input by mask red.
		/// </summary>
		public PixelShader color2AlphaPreview;

		/// <summary>
		/// Preview shader blending by one minus mask red.
		/// </summary>
		public PixelShader invColor2AlphaPreview;
	}
}
