/*
 * Draws an edge-detection effect with shader assembly. CreatePluginResource compiles a pixel and a
 * vertex shader into an EdgeEffectResource, which SetPluginResource hands to each instance and
 * deepCopy passes on unchanged. OnCreateInstanceResource builds a full-frame quad, and
 * OnClearInstanceResource disposes it. OnDraw reads intensity and thickness at the render time,
 * passes five texture offsets and the view-projection matrix to the vertex shader and the
 * intensity to the pixel shader, then draws the input into the output.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Reflection;
using System.Collections.Generic;
using System.IO;

using melvimex;

namespace MediaPlugins
{
	/// <summary>
	/// エッジエフェクトのシェーダリソース
	/// </summary>
	public sealed class EdgeEffectResource : ParticleEffectElementResource
	{
		public VertexShader vertexShader = null;
		public PixelShader pixelShader = null;
	}
	[EffectElementCategoryAttribute(EffectElementCategoryKey.Effect)]
	[EffectElementPriorityAttribute(52d)]
	public sealed class EdgeEffect : SimpleParticleEffectElement
	{
		private EdgeEffectResource _Resource = null;
		private Vertex _Vertex = null;

#region コンストラクタとデストラクタ
		// 初期化 + 読み込み = OK
		public EdgeEffect()
		{
			// A failure anywhere disposes the base before rethrowing.
			try
			{
				this.Info.Name = MessageTable.get("textEdgeEffectTitle");
				this.Info.Auth = "DravoNia inc.";
				this.Info.DetailInfo = "Edge Effect Plugin";
				this.Info.CharCode = "DravoNia.Edge";
				this.Info.MajorVersion = 1;
				this.Info.MinorVersion = 0;
				this.Info.BuildVersion = 0;
				this.Info.GroupName = MessageTable.get("textMenuEffect");

				// 強さの設定
				var intensityParam = new ParamDouble(MessageTable.get("textEffectIntensity"), "Intensity", 1, 0, 0.5);
				intensityParam.AnimationIsEnable = true;
				intensityParam.isPercentValue = true;
				ParamList.Add( intensityParam );

				// thickness の幅
				var thicknessParam = new ParamDouble(MessageTable.get("textEdgeEffectThickness"), "Thickness",  30, 1, 4.0);
				thicknessParam.AnimationIsEnable = true;
				ParamList.Add(thicknessParam);

				initialize();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		// dispose処理
		#region Dispose
		protected sealed override void Dispose(bool disposing)
		{
			// DisposeCore holds nothing, so both paths in effect only dispose the base.
			if (disposing)
			{
				// マネージリソース解放

				try {
					DisposeCore();
				} finally {
					// 基本クラスのDisposeを呼ぶ
					base.Dispose(true);
				}
			} else {
				// ファイナライザから破棄された時の処理。
				try {
					DisposeSafety();
				} finally {
					// 基本クラスのDisposeを呼ぶ
					base.Dispose(false);
				}
			}
		}
		#endregion
#endregion

////////////////////////////////////
/// オーバーライドしなければならないメソッド
//////////////////////////////////////
#region 必須メソッド

#region Dispose

// 必要ならマネージドリソースの開放を行う
// マネージドリソースが必要ない場合は実装する必要はない。
		private void DisposeCore()
		{
		}

// ファイナライザから呼ばれた時の開放処理
		private void DisposeSafety()
		{
			DisposeCore();
		}
#endregion

		// 状態の保存
		public sealed override object deepCopy()
		{
			EdgeEffect newEffect = new EdgeEffect();
			// The copy shares this shader resource object instead of compiling new shaders; only
			// the parameters are deep-copied.
			newEffect.SetPluginResource(_Resource);
			newEffect.ParamList = this.paramDeepCopy();
			return newEffect;
		}

		// エフェクトを描画
		// 引数は
		// input 前のエフェクトが描画されているかもしれない入力よ
		// output 描画すべき出力よ
		// 返り値は true が描画結果あり false が描画なしを意味するわ
		public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
		{
			// Indexed by position, matching the order in which the constructor added the
			// parameters.
			float thickness = (float)((ParamDouble)(ParamList[1])).GetValue(info.renderTime);
			float intensity = (float)((ParamDouble)(ParamList[0])).GetValue(info.renderTime);

			// 強さが0なら描画しないわ
			if (intensity == 0.0f)
				return false;

			// 太さ分ずらしたテクスチャ座標をオフセットとして渡すわ
			List<Vector4> offset = new List<Vector4>();

			var x = SourceElement.Width;
			var y = SourceElement.Height;

			// These become c0 to c4, the texture-coordinate shifts for center, left, up, right and
			// down. Thickness is in pixels and is divided by the frame size to get texture units,
			// so 4 px on a 1920-wide frame is 4/1920 ≈ 0.00208.
			offset.Add(new Vector4(0.0f,				0.0f,				0.0f, 0.0f));
			offset.Add(new Vector4(-thickness / x, 0.0f,				0.0f, 0.0f));
			offset.Add(new Vector4(0.0f,				-thickness / y, 0.0f, 0.0f));
			offset.Add(new Vector4(thickness / x, 0.0f,				0.0f, 0.0f));
			offset.Add(new Vector4(0.0f,				thickness / y, 0.0f, 0.0f));

			// All five samplers read the same input; the vertex shader gives each one its own
			// shifted coordinate.
			var arg = new DrawArg
			{
				// 頂点は
				Vertex = _Vertex,
				// 描画目標は
				RenderingTarget = output,
				// 頂点シェーダ定数はやっかいね
				VertexShaderConstant = offset,
				// テクスチャを指定するわ
				Texture0 = input,
				Texture1 = input,
				Texture2 = input,
				Texture3 = input,
				Texture4 = input
			};
			var resource = _Resource;
			// A resource must have been set through SetPluginResource before drawing.
			arg.PixelShader = resource.pixelShader;
			arg.VertexShader = resource.vertexShader;

			// さらに、頂点シェーダの定数に行列を渡すわ
			var viewProjection = Drawing.getTargetCenterViewProjectionMatrix(arg.RenderingTarget);
			// The vertex shader reads its matrix from c5, the slot after c0 to c4, which is why
			// the five offsets are added first.
			Drawing.MatrixToVertexShaderConstant(offset, viewProjection);
			// さらに、ピクセルシェーダの定数に強さを渡すわ
			List<Vector4> psc = new List<Vector4>();
			arg.PixelShaderConstant = psc;
			// Becomes c0 of the pixel shader, where lrp mixes the edge result with the original
			// per channel by intensity; 0.5 gives half of each, and the alpha of 0 keeps the
			// input's alpha.
			psc.Add(new Vector4(intensity, intensity, intensity, 0.0f));
			Drawing.Draw(arg);
			return true;
		}

		// 描画に必要なリソースを作成
		public sealed override PluginResource CreatePluginResource()
		{
			var newResource = new EdgeEffectResource();

			// Samples the center into r0 and four neighbors into r1 to r4. r5 sums 1 minus each
			// neighbor and r1 becomes 4×(1 − center), so sub_x2_sat yields 2×(4×center − sum of
			// neighbors) clamped to 0..1: flat regions give 0 and strong edges saturate.
			string edgePixelShaderCode =
				"\tps_1_4\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\ttexld\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\ttexld\t\tr1, t1\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\ttexld\t\tr2, t2\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\ttexld\t\tr3, t3\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\ttexld\t\tr4, t4\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\tadd\t\t\tr5.rgb, 1-r1,  1-r2\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\tadd\t\t\tr5.rgb, r5,  1-r3\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\tadd\t\t\tr5.rgb, r5,  1-r4\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\tmov_x4\t\tr1.rgb, 1-r0\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\tsub_x2_sat\tr1.rgb, r5,  r1\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\tlrp\t\t\tr0, c0, r1, r0\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t";

			// Transforms the position by the matrix in c5 and writes five texture coordinates,
			// each shifted by one of c0 to c4.
			string edgeVertexShaderCode =
				"\tvs_1_1\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t; どの入力レジスタを使用するか宣言\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\tdcl_position\tv0\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\tdcl_texcoord\tv1\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t; 座標を\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\tm4x4\t\t\t\toPos, v0, c5\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\t; それぞれテクスチャーの位置をずらして出力\t\t\t\n" +
				"\t\t\t\t\t\t\t\tadd\t\t\t\toT0.xy, v1, c0\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\tadd\t\t\t\toT1.xy, v1, c1\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\tadd\t\t\t\toT2.xy, v1, c2\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\tadd\t\t\t\toT3.xy, v1, c3\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t\tadd\t\t\t\toT4.xy, v1, c4\t\t\t\t\t\t\n" +
				"\t\t\t\t\t\t\t";

			newResource.pixelShader = new PixelShader(edgePixelShaderCode);
			newResource.vertexShader = new VertexShader(edgeVertexShaderCode);

			// Lets the particle base class add its own parts to the same resource.
			createParticleEffectPluginResource(newResource);
			return newResource;
		}

		// res にはあなたが作ったリソースを表す PluginResource オブジェクトが入るのよ
		public sealed override void SetPluginResource(PluginResource res)
		{
			// A resource of any other type throws InvalidCastException; the base keeps its own
			// reference as well.
			var newResource = (EdgeEffectResource)res;
			_Resource = newResource;
			base.SetPluginResource(newResource);
		}

		// インスタンスリソース確保
		// OnCreateInstanceResource->描画->OnClearInstanceResource->削除 で終了なのよ
		public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			var x = SourceElement.Width;
			var y = SourceElement.Height;
			// Sized to the source frame in pixels, with the same orientation flag that
			// DigitalInkEffect uses for its flipped quad.
			_Vertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, x, y, true);
			base.OnCreateInstanceResource(schd, setting);
			InstanceResourceState = ResourceState.Created;
		}

		// リソース解放
		public sealed override void OnClearInstanceResource()
		{
			// Disposed and nulled first, so a second call finds nothing to free.
			var vertex = _Vertex;
			if (vertex != null)
			{
				vertex.Dispose();
				_Vertex = null;
			}
			base.OnClearInstanceResource();
			InstanceResourceState = ResourceState.None;
		}
#endregion

		#region 拡張メソッド
		// アイコンを作成して返す
		public sealed override UIElement CreateIcon()
		{
			try
			{
				Assembly myAssembly = Assembly.GetExecutingAssembly();		// このアセンブリのAssemblyオブジェクト取得

				// リソースの取得
				FrameworkElement obj;
				// Loads the icon layout from embedded XAML and fills its image element from an
				// embedded PNG; errors are logged and rethrown.
				using (var iconResource = new StreamReader( myAssembly.GetManifestResourceStream("Edge.xaml"), System.Text.Encoding.UTF8))
					obj = (FrameworkElement)XamlReader.Load( iconResource.BaseStream );

				System.Windows.Controls.Image icon = (System.Windows.Controls.Image)obj.FindName("image");
				if (icon != null)
				{
					var iconImage = System.Windows.Media.Imaging.BitmapFrame.Create(myAssembly.GetManifestResourceStream("edge_icon.png"));

					icon.Source = iconImage;
				}
				return obj;
			}
			catch (System.Exception e)
			{
				Debug.Log("Error accessing resources!" + e.Message);
				Debug.DebugAssert(false);
				throw;			// 呼び出しもとに例外を渡す
			}
		}
		#endregion
	}
}
