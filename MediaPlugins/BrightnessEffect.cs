/*
 * Brightness and contrast tuning effect. The constructor registers two animatable parameters, and
 * CreatePluginResource loads an HLSL pixel shader into a resource object. SetPluginResource stores
 * that resource and hands it to the base class, and OnCreateInstanceResource builds a quad vertex
 * sized to the source element. On each frame OnDraw reads both parameters at the render time,
 * writes them into the shader, and draws the input texture through it onto the output. Copies made
 * by deepCopy share one resource object, so they share one shader.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using melvimex;
using Drawing = melvimex.Drawing;

namespace MediaPlugins
{
	/// <summary>
	/// 明るさ調整エフェクトです。
	/// </summary>
	[EffectElementCategory(EffectElementCategoryKey.Tuning)]
	[EffectElementPriority(102)]
	public sealed class BrightnessEffect : SimpleParticleEffectElement
	{
		/// <summary>
		/// Shared resource holding the shader. It is assigned only through SetPluginResource and is
		/// null until then, yet OnDraw reads it.
		/// </summary>
		private BrightnessEffectResource resource;
		private Vertex vertex;

		/// <summary>
		/// BrightnessEffectクラスのインスタンスを初期化します。
		/// </summary>
		public BrightnessEffect()
		{
			try
			{
				Info.Name         = MessageTable.get("textBrightnessEffectTitle");
				Info.Auth         = "DravoNia inc.";
				Info.DetailInfo   = "Brightness Effect Plugin";
				Info.CharCode     = "DravoNia.Brightness";
				Info.MajorVersion = 1;
				Info.MinorVersion = 0;
				Info.BuildVersion = 0;
				Info.GroupName    = MessageTable.get("textMenuEffect");

				// OnDraw reads this as ParamList[0] and passes it to the shader as contrast, so it
				// must stay the first entry added.
				ParamList.Add(new ParamDouble(MessageTable.get("textBrightnessEffectContrast"), "Contrast", 0.5, -0.5, 0)
				{
					AnimationIsEnable = true,
					isPercentValue    = true
				});

				// Read as ParamList[1] and passed to the shader as bias even though its key is
				// Brightness, so it must stay second.
				ParamList.Add(new ParamDouble(MessageTable.get("textBrightnessEffectTitle"), "Brightness", 3.0, 0, 1)
				{
					AnimationIsEnable = true,
					isPercentValue    = true
				});

				initialize();
			}
			catch
			{
				// Releases whatever the base class already set up, then rethrows so the caller
				// still sees the failure.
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
			// The new instance runs the constructor and builds its own parameter list, which is
			// then replaced by deep copies of this one's values. The resource is passed by
			// reference, so both effects share it.
			BrightnessEffect result = new BrightnessEffect();

			result.SetPluginResource(resource);
			result.ParamList = paramDeepCopy();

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
			DrawArg drawArg = new DrawArg();
			float contrast = (float)((ParamDouble)ParamList[0]).GetValue(info.renderTime);
			// The shader sits in the shared resource, so its values are rewritten on every draw
			// just before Drawing.Draw. Without that, values left by another copy's last draw
			// would be used.
			resource.ColorShader.SetFloat("contrast", contrast);
			float bias = (float)((ParamDouble)ParamList[1]).GetValue(info.renderTime);
			resource.ColorShader.SetFloat("bias", bias);

			drawArg.Vertex          = vertex;
			drawArg.RenderingTarget = output;
			drawArg.Texture0        = input;
			drawArg.PixelShader     = resource.ColorShader;

			Drawing.Draw(drawArg);

			return true;
		}

		/// <summary>
		/// プラグインリソースを作成します。
		/// </summary>
		/// <returns>作成したプラグインリソースを返す</returns>
		public sealed override PluginResource CreatePluginResource()
		{
			BrightnessEffectResource result = new BrightnessEffectResource();

			// Called before the relative shader path below is used; keep that order.
			Engine.resetCurrentDir();
			result.ColorShader = new PixelShaderHLSL("plugins\\Brightness.fx");
			createParticleEffectPluginResource(result);

			return result;
		}

		/// <summary>
		/// プラグインリソースを設定します。
		/// </summary>
		/// <param name="res">設定するプラグインリソース</param>
		public sealed override void SetPluginResource(PluginResource res)
		{
			BrightnessEffectResource    d = (BrightnessEffectResource)res;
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
			// The vertex matches the source element's width and height. The state is marked
			// Created only after the base call returns.
			vertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, SourceElement.Width, SourceElement.Height);
			base.OnCreateInstanceResource(schd, setting);
			InstanceResourceState = ResourceState.Created;
		}

		/// <summary>
		/// インスタンスリソースが破棄される時に呼び出されます。
		/// </summary>
		public sealed override void OnClearInstanceResource()
		{
			// The using statement keeps the original reference, so the vertex is still disposed at
			// the end of the block after the field is cleared. A null vertex is simply skipped.
			using (vertex)
			{
				vertex = null;
			}

			base.OnClearInstanceResource();
			InstanceResourceState = ResourceState.None;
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
				// Disposing the reader closes the resource stream; XamlReader reads the raw
				// BaseStream.
				using (System.IO.StreamReader reader = new System.IO.StreamReader(myAssembly.GetManifestResourceStream("Brightness.xaml"), System.Text.Encoding.UTF8))
					root = (FrameworkElement)XamlReader.Load(reader.BaseStream);
				Image image               = (Image)root.FindName("image");

				// If the XAML has no element named image, the root is returned without a picture.
				if (image != null)
				{
					BitmapFrame bitmapFrame = BitmapFrame.Create(myAssembly.GetManifestResourceStream("brightness.png"));
					image.Source = bitmapFrame;
				}

				return root;
			}
			catch (Exception e)
			{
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
}
