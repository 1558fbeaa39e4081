/*
 * Provides image-filter plugins for a particle effect engine. BlindEffect either blurs or mosaics
 * the element, BlurEffect only blurs it, and BrightnessEffectResource holds an HLSL colour shader.
 * Blurring runs several passes between two fixed 512x256 render targets: the vertex shader shifts
 * four lookups of the previous pass diagonally, and the pixel shader averages them, with the shift
 * growing every pass. Shaders live in a per-plugin resource built by CreatePluginResource and
 * attached through SetPluginResource, and deepCopy shares that resource. Vertices are per
 * instance, created in OnCreateInstanceResource and released in OnClearInstanceResource, and
 * OnDraw needs both. Results reach the output through a masked draw that combines a base
 * rendering, the input and the effect texture.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Windows.Controls;

using melvimex;

namespace MediaPlugins
{
	#region 手ブレ補正
	/// <summary>
	/// 汎用リソース
	/// </summary>
	public sealed class BlindEffectResource : ParticleEffectElementResource
	{
		/// <summary>平均演算ピクセルシェーダ</summary>
		 public PixelShader AveShader = null;
		/// <summary>テクスチャーシフトバーテックスシェーダ</summary>
		 public VertexShader UVShiftShader = null;
	}

	/// <summary>
	/// 『明りょうぶれ効果』フィルタプラグイン本体
	/// </summary>
	[EffectElementCategory(EffectElementCategoryKey.Effect)]
	[EffectElementPriority(80f)]
	public sealed class BlindEffect : CustomParticleEffectElement
	{
		#region フィールド

		/// <summary>此のエフェクトプラグイン用のプラグインリソース</summary>
		BlindEffectResource sharedResource = null;
		/// <summary>横512.縦256ピクセルの正方形型頂点</summary>
		Vertex vertex4_512x256 = null;
		/// <summary>透過マスク用頂点</summary>
		 Vertex vertex_mask = null;
		/// <summary>帯描画用頂点</summary>
		 Vertex vertex4_band_l = null;
		/// <summary>補正演算用頂点</summary>
		 Vertex vertex4_shift = null;

		#endregion

		#region 内部メソッド

		// 収束ぶれ効果処理
		bool _effect_blind_ave(Texture source, TargetTexture dest, DrawSchedule info, int cnt)
		{
			// A pass count of zero or less draws nothing and returns false, so dest is left
			// untouched.
			if (cnt <= 0) return false;

			// Step by which the sampling offset grows each pass, in source pixels: index is 1.0,
			// 1.5, 2.0 and so on for passes 0, 1, 2.
			const float outlieraveindex = 0.5f;
			// The pass targets are 512x256 whatever the source size, matching vertex4_512x256.
			// They are disposed at the end of the method, after the composite has read the last
			// result.
			CycleTarget cycletarget = new CycleTarget(512, 256);

			// attenuation - - -
			for (int i = 0; i < cnt; i++)
			{
				// Each pass draws a full 512x256 quad into the current write target. Linear
				// filtering lets fractional offsets blend neighbouring texels.
				DrawArg arg = new DrawArg();
				arg.RenderingTarget = cycletarget.GetTargetTexture();
				arg.TextureFilter = TextureFiltering.Linear;
				arg.Vertex = vertex4_512x256;

				// 一回目はソース、それ以降はリングバッファから取得
				if (i == 0)
				{
					// The first pass samples the original source in all four slots. Later passes
					// read the previous pass's output, so the blur accumulates.
					arg.Texture0 = source;
					arg.Texture1 = source;
					arg.Texture2 = source;
					arg.Texture3 = source;
				}
				else
				{
					// The same reference texture is bound four times; the vertex shader shifts
					// each binding in a different diagonal direction.
					arg.Texture0 = cycletarget.GetRefTexture();
					arg.Texture1 = cycletarget.GetRefTexture();
					arg.Texture2 = cycletarget.GetRefTexture();
					arg.Texture3 = cycletarget.GetRefTexture();
				}
				arg.PixelShader = sharedResource.AveShader;
				arg.VertexShader = sharedResource.UVShiftShader;

				List<Vector4> vscons = new List<Vector4>();
				arg.VertexShaderConstant = vscons;

				// Example: i = 4 gives index 3.0. With a 1920-pixel-wide source, the x offset is
				// 3/1920 in texture coordinates, that is three source pixels.
				float index = (float)i * outlieraveindex + 1.0f;

				// \ - - -
				vscons.Add(new Vector4(
					-(index / (float)this.SourceElement.Width),
					-(index / (float)this.SourceElement.Height),
					0,
					0
					));
				// / - - -
				vscons.Add(new Vector4(
					(index / (float)this.SourceElement.Width),
					-(index / (float)this.SourceElement.Height),
					0,
					0
					));
				// / - - -
				vscons.Add(new Vector4(
					-(index / (float)this.SourceElement.Width),
					(index / (float)this.SourceElement.Height),
					0,
					0
					));
				// \ - - -
				vscons.Add(new Vector4(
					(index / (float)this.SourceElement.Width),
					(index / (float)this.SourceElement.Height),
					0,
					0
					));

				// マトリクスを計算してセット
				Matrix44 mat = Drawing.getTargetCenterViewProjectionMatrix(arg.RenderingTarget);
				// The four offsets fill entries 0 to 3 of vscons, which the vertex shader reads as
				// c0 to c3. The shader takes its position transform from c4, so the matrix must
				// come after them.
				Drawing.MatrixToVertexShaderConstant(vscons, mat);

				// ぶれフィルタ描画
				Drawing.Draw(arg);

				// Makes this pass's output the reference for the next pass and, after the loop,
				// the blurred texture used by the composite.
				cycletarget.Cycle();
			}

			// 合成描画 - - -
			{
				// ベース描画をLightenで合成
				TargetTexture tex = new TargetTexture(
					dest.Width,
					dest.Height,
					dest.actualWidth,
					dest.actualHeight,
					ColorFmt.A8R8G8B8
					);
				// Renders the element's base image into tex with SmoothAdd. tex then becomes
				// Texture0 of the masked draw below.
				this.procAndRender(
					null,
					tex,
					info,
					DrawArg.DestColorOp.SmoothAdd
					);

				// ぶれフィルタ効果
				DrawArg arg = new DrawArg();
				// The final draw goes to dest over the mask quad. Slot 0 holds the base rendering,
				// slot 1 the original source and slot 2 the blurred result.
				arg.RenderingTarget = dest;
				arg.TextureFilter = TextureFiltering.Linear;
				arg.Vertex = vertex_mask;
				arg.Texture0 = tex;
				arg.Texture1 = source;
				arg.Texture2 = cycletarget.GetRefTexture();

				// ペン対応
				ParamCheckBox param = this.findParam(CustomParticleEffectElement.MaskCheckBoxCharCode) as ParamCheckBox;
				// The mask checkbox is looked up by MaskCheckBoxCharCode and read at the render
				// time. If it is missing or unchecked, the normal colorMask shader is used.
				if (param != null && param.GetValue(info.renderTime))
					arg.PixelShader = Engine.resource.invColorMask;
				else
					arg.PixelShader = Engine.resource.colorMask;

				Drawing.Draw(arg);

				// tex is released only after the draw that reads it.
				tex.Dispose();
			}

			cycletarget.Dispose();
			return true;
		}

		// モザイク効果
		bool _effect_blind_mosaic(Texture source, TargetTexture dest, DrawSchedule info, double size)
		{
			// A block size of 1 or less merges no pixels, so nothing is drawn and false is
			// returned.
			if (size <= 1) return false;

			// 縮小テクスチャに描画
			TargetTexture atr;
			// Reduced size is dest size divided by the block size, truncated. Example: 1920x1080
			// with size 25.875 gives 74x41. The clamps below keep at least 1x1 for very large
			// sizes.
			int atrw = (int)((double)dest.Width / size);
			int atrh = (int)((double)dest.Height / size);
			if (atrw < 1) atrw = 1;
			if (atrh < 1) atrh = 1;
			{
				DrawArg arg = new DrawArg();
				// atr has a shrunken logical size but keeps dest's actual dimensions. Drawing the
				// source into it with the source-sized vertex reduces the image, which the
				// composite then reads as Texture2 over the full-size mask quad.
				atr = new TargetTexture(atrw, atrh, dest.actualWidth, dest.actualHeight);
				arg.RenderingTarget = atr;
				arg.TextureFilter = TextureFiltering.Linear;
				arg.Vertex = vertex4_band_l;
				arg.Texture0 = source;

				Drawing.Draw(arg);
			}

			{
				TargetTexture blndout = new TargetTexture(
					dest.Width,
					dest.Height,
					dest.actualWidth,
					dest.actualHeight,
					ColorFmt.A8R8G8B8
					);
				// Same base rendering as the blur path, drawn into blndout with SmoothAdd.
				this.procAndRender(
					null,
					blndout,
					info,
					DrawArg.DestColorOp.SmoothAdd
					);

				// Same three-slot masked composite as the blur path, except that slot 2 is the
				// reduced image and no TextureFilter is set here.
				DrawArg arg = new DrawArg();
				arg.RenderingTarget = dest;
				arg.Vertex = vertex_mask;
				arg.Texture0 = blndout;
				arg.Texture1 = source;
				arg.Texture2 = atr;

				ParamCheckBox param = this.findParam(CustomParticleEffectElement.MaskCheckBoxCharCode) as ParamCheckBox;
				if (param != null && param.GetValue(info.renderTime))
					arg.PixelShader = Engine.resource.invColorMask;
				else
					arg.PixelShader = Engine.resource.colorMask;

				// 効果を反映
				Drawing.Draw(arg);

				blndout.Dispose();
			}

			// atr is disposed last because the composite above reads it.
			atr.Dispose();
			return true;
		}

		#endregion

		#region セールスポイント

		// パラメータ名
		static string l_effect_kind = "MethodSelector";

		/// <summary>ぼかし具合パラメータ名</summary>
		static string l_outlineave = "Intensity";

		// 効果の種類をきめる選択辞書
		static SortedList<string, string> l_effect_kind_sort = null;

		// 効果キーを決める定数
		static string l_effect_blind_ave = "Blur";
		/// <summary>
		/// Key compared with the selector's value in OnDraw. The constructor also passes it to the
		/// ParamComboBox after the parameter key.
		/// </summary>
		static string l_effect_blind_mosaic = "Mosaic";

		/// <summary>線ぼかし減衰量の下限</summary>
		static double l_outlineMin = 0.0;

		/// <summary>線ぼかし減衰量の上限</summary>
		static double l_outlineMax = 0.25;

		/// <summary>規定線ぼかし減衰量</summary>
		static double l_outlineDef = 0.125;

		/// <summary>線ぼかし減衰量を整数値に直すときの下限</summary>
		static double imin = 0;

		/// <summary>線ぼかし減衰量を整数値に直すときの上限</summary>
		static double imax = 30;

		/// <summary>モザイク帯サイズの下線値</summary>
		static double mosaicMin = 1;

		/// <summary>モザイク帯サイズの上限値</summary>
		static double mosaicMax = 200;
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BlindEffect()
			: base()
		{
			// isFinished is set only after every registration step succeeds. If anything throws,
			// the finally block disposes the partly built base before the exception propagates.
			bool isFinished = false;
			try
			{
				#region プラグインの基本情報の登録

				// プラグインの登録メニュー名を決める
				this.Info.Name = MessageTable.get("textBlindEffectTitle");

				// プラグインの作者
				this.Info.Auth = "DravoNia inc.";

				// プラグインの詳細情報
				this.Info.DetailInfo = @"Blind Effect Plugin";

				// プラグインを一意に識別するための文字列
				this.Info.CharCode = CustomParticleEffectElement.BlindPenCharCode;

				// プラグインバージョン情報
				this.Info.MajorVersion = 1;
				this.Info.MinorVersion = 0;
				this.Info.BuildVersion = 0;

				// プラグインを登録するメニュー名
				// 最上位メニューに登録
				this.Info.GroupName = MessageTable.get("textMenuEffect");

				#endregion

#region パレットの順番を決める列挙パレット登録

				// 選択パレット中身がなければ
				if (l_effect_kind_sort == null)
				{
					// ソートする
					l_effect_kind_sort = new SortedList<string, string>();
					// SortedList keeps the keys ordered, so "Blur" comes before "Mosaic", and it
					// throws on a duplicate key. The null check fills the static list once and all
					// instances share it.
					l_effect_kind_sort.Add(
						l_effect_blind_ave,
						MessageTable.get("textBlurEffectTitle")
						);
					l_effect_kind_sort.Add(
						l_effect_blind_mosaic,
						MessageTable.get("textMosaicEffectTitle")
						);
				}

				// 選択肢パラメータを追加
				ParamComboBox selector = new ParamComboBox(
					MessageTable.get("textBlindEffectMethodSelectorTitle"),
					l_effect_kind,
					l_effect_blind_mosaic,
					l_effect_kind_sort
					);
				// OnDraw finds parameters by key through findParam, not by their position in
				// ParamList.
				this.ParamList.Add(selector);

#endregion

#region パラメータの追加

				// パラメータを追加
				// - - -
				ParamDouble param = new ParamDouble(
					MessageTable.get("textBlurEffectIntensity"),
					l_outlineave,
					l_outlineMax,
					l_outlineMin,
					l_outlineDef
				);
				// 配列に書き加える
				this.ParamList.Add(param);

#endregion

				// プラグインを初期化
				this.initialize();

				// 本フィルターはプラグイン固有機能を持っている
				this.isPenEffect = true;

				// ブラーは初期状態で、画面全体ぼかしモード
				this.paramEffectPenSwitch.ValueNotAnimated = true;

				isFinished = true;
			}
			finally
			{
				if (!isFinished)
					base.Dispose(true);
			}
		}

		/// <summary>
		/// Cloneメソッド
		/// </summary>
		/// <returns>このプラグイン自身の自身のディープコピー。</returns>
		public sealed override object deepCopy()
		{
			// Runs the full constructor, then shares the same sharedResource object so the shaders
			// are not rebuilt. It replaces the parameter list with a deep copy and appends copied
			// particles; the copy's vertex fields stay as the constructor leaves them.
			BlindEffect create = new BlindEffect();
			create.SetPluginResource(this.sharedResource);
			create.ParamList = this.paramDeepCopy();
			create.Particles.AddRange(this.particlesDeepCopy());
			return create;
		}

		/// <summary>
		///描画メソッド
		/// </summary>
		/// <param name="input">入力</param>
		/// <param name="output">出力</param>
		/// <param name="info"> 描画情報</param>
		/// <returns>エフェクト処理が無効ならfalse。</returns>
		public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
		{
			// 効果切り替えパラメータ
			ParamComboBox selector = this.findParam(l_effect_kind) as ParamComboBox;
			// A missing selector or intensity parameter makes the whole effect report inactive.
			if (selector == null)
				return false;

			int blurCount;
			double mosaicSize;
			string effectKind = selector.GetValue(info.renderTime);

			// ブラー効果範囲パラメータ
			ParamDouble rangeparam = this.findParam(l_outlineave) as ParamDouble;
			if (rangeparam == null)
				return false;
			// The value is clamped to [0, 0.25]. For blur it becomes a pass count, (int)(30 *
			// value): the default 0.125 gives 3.75, so 3 passes, and 0.25 gives 7. Values below
			// 1/30 give 0.
			double blurRange = rangeparam.GetValue(info.renderTime);

			// 下限未満の値は下限とみなす
			if (blurRange < l_outlineMin)
				blurRange = l_outlineMin;
			// 上限より大きな値は上限と見なす
			else if (l_outlineMax < blurRange)
				blurRange = l_outlineMax;
			// 整数値に変換
			// メンバ変数はint型のため
			// 各自書き換え
			if (effectKind.CompareTo(l_effect_blind_ave) == 0)
			{
				// ぶれ効果
				// 線ぼかし減衰量を計算して
				// チェック
				blurCount = (int)(imin + (imax - imin) * blurRange);
			}
			else
			{
				// 初期化
				blurCount = 0;
			}

			// Mosaic maps the value to 1 + 199 * value: 0.125 gives 25.875 and 0.25 gives 50.75. A
			// value of 0 gives exactly 1, which fails the "> 1" test. Each mode sets the other's
			// value to 0. The combined branch above needs both values to be active and runs the
			// blur into a temporary target before mosaicking that.
			if (effectKind.CompareTo(l_effect_blind_mosaic) == 0)
			{
				// モザイクの際
				// 線ぼかし減衰量を計算して
				// チェック
				mosaicSize = mosaicMin + (mosaicMax - mosaicMin) * blurRange;
			}
			else
			{
				// 初期化
				mosaicSize = 0;
			}

			// ぼかし距離が0以上かつ
			// モザイク帯が1以上か
			if (0 < blurCount && 1.0f < mosaicSize)
			{
				// ぼかし処理をかけるためにRenderTarget作成
				// outを1つ使う
				TargetTexture middleMan_render = new TargetTexture(
					output.Width,
					output.Height,
					output.actualWidth,
					output.actualHeight,
					ColorFmt.A8R8G8B8
				);

				// ブラー効果をmiddleに描く
				_effect_blind_ave(input, middleMan_render, info, blurCount);

				// 効果を元絵に合成
				return _effect_blind_mosaic(middleMan_render, output, info, mosaicSize);
			}
			// モザイクだけなら
			if (1.0f < mosaicSize)
			{
				//モザイク効果のみ
				return _effect_blind_mosaic(input, output, info, mosaicSize);
			}

			// 線ぼかしだけなら
			if (0 < blurCount)
			{
				// ぼかしのみ
				return _effect_blind_ave(input, output, info, blurCount);
			}

			// どれでもない
			return false;
		}

		/// <summary>
		/// プラグイン固有リソース作成メソッド
		/// </summary>
		/// <returns>プラグイン固有リソース作成されたプラグインリソースを作って返却。</returns>
		public sealed override PluginResource CreatePluginResource()
		{
			// ブラーエフェクトプラグインリソース作成
			BlindEffectResource res = new BlindEffectResource();

			//----ピクセルシェーダーコード1------------------------------------
			// 4つのテクスチャを平均化する
			// c0は0.5定数
			// t0～t3は頂点シェーダで斜め四方向にずらした色
			string shaderString = " ps.1.1\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\tdef c0, 0.5f, 0.5f, 0.5f, 0.5f\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\ttex t0\t\t; 0:1 0  1:0 1\t2:0 0  3:0 0\t\t\t\t\n\t\t\t\ttex t1\t\t;\t0 0    0 0\t  1 0\t 0 1\t\t\t\t\n\t\t\t\ttex t2\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\ttex t3\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\tmul r0, t0, c0\t\t ; r0 = 0.5*t0\t\t\t\t\t\t\n\t\t\t\tmul r1, t1, c0\t\t ; r1 = 0.5*t1\t\t\t\t\t\t\n\t\t\t\tmad r0, t2, c0, r0\t ; r0 = 0.5*(t0+t2)\t\t\t\t\t\n\t\t\t\tmad r1, t3, c0, r1\t ; r1 = 0.5*(t1+t3)\t\t\t\t\t\n\t\t\t\tlrp r0, c0, r0, r1\t ; r0 = 0.5*0.5*(t0+t2+t1+t3)=(t0+t2+t1+t3)/4\t\n        ";

			//-- バーテックスシェーダーコード -----------------------------------------------
			string vertexShaderString = "\tvs.1.1\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   ; どの入力レジスタを使用するか宣言\t\t\t\t\t\t\t\n\t\t\t\t   dcl_position\tv0\t\t\t\t\t\t\t\t\t\n\t\t\t\t   dcl_texcoord\tv1\t\t\t\t\t\t\t\t\t\n\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   ; 座標を計算\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   m4x4\t\t\t\toPos, v0, c4\t\t\t\t\t\n\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   ; それぞれテクスチャーの位置をずらして出力\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT0.xy, v1, c0\t\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT1.xy, v1, c1\t\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT2.xy, v1, c2\t\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT3.xy, v1, c3\t\t\t\t\t\t\n        ";

			// ピクセルシェーダーオブジェクトを作成
			res.AveShader = new PixelShader(shaderString);

			// バーテックスシェーダーオブジェクトを作成
			res.UVShiftShader = new VertexShader(vertexShaderString);

			// 画像エフェクト用汎用リソース作成
			this.createParticleEffectPluginResource(res);
			// The pixel shader averages four samples, halving them and lerping at 0.5 to get
			// (t0+t1+t2+t3)/4. The vertex shader transforms position by the matrix at c4 and adds
			// c0 to c3 to the texture coordinate. createParticleEffectPluginResource fills the
			// generic part of the same object first.
			return res;
		}

		/// <summary>プラグイン固有リソースを登録する。</summary>
		/// <param name="res">プラグイン固有リソース</param>
		public sealed override void SetPluginResource(PluginResource res)
		{
			// The cast throws InvalidCastException for any other resource type. The stored
			// reference is where the draw methods get their shaders.
			BlindEffectResource br = (BlindEffectResource)res;
			this.sharedResource = br;
			base.SetPluginResource(res);
		}
		/// <summary>プラグインインスタンスリソース作成メソッド</summary>
		/// <param name="schd">描画スケジュール</param>
		/// <param name="setting"> サウンド設定</param>
		public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			//各テクスチャ用頂点
			this.vertex_mask = Drawing.CreateRectVertex(
				3,
				this.SourceElement.Width,
				this.SourceElement.Height,
				false
				);
			// Vertices are sized from SourceElement. The band vertex draws the source into the
			// mosaic reduction target, and the mask vertex (type 3) serves both composites.
			this.vertex4_band_l = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1,
				this.SourceElement.Width,
				this.SourceElement.Height,
				false
				);
			// Matches the 512x256 CycleTarget size used by the blur passes.
			this.vertex4_512x256 = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, 512, 256);
			this.vertex4_shift = Drawing.CreateRectVertex(
				VertexTypes.XYZ | VertexTypes.Tex1,
				this.SourceElement.Width,
				this.SourceElement.Height,
				true
				);

			// The instance is marked Created before the base class creates its own instance
			// resources.
			this.InstanceResourceState = ResourceState.Created;
			base.OnCreateInstanceResource(schd, setting);
		}

		/// <summary>プラグインインスタンスリソース削除メソッド</summary>
		public sealed override void OnClearInstanceResource()
		{
			// Each vertex is disposed and set to null. The null checks let this run before
			// creation, or a second time, without disposing anything twice.
			if (this.vertex4_band_l != null) { this.vertex4_band_l.Dispose(); this.vertex4_band_l = null; }
			if (this.vertex_mask != null) { this.vertex_mask.Dispose(); this.vertex_mask = null; }
			if (this.vertex4_512x256 != null) { this.vertex4_512x256.Dispose(); this.vertex4_512x256 = null; }
			if (this.vertex4_shift != null) { this.vertex4_shift.Dispose(); this.vertex4_shift = null; }

			this.InstanceResourceState = ResourceState.None;
			base.OnClearInstanceResource();
		}

		/// <summary>プラグインアイコン作成メソッド</summary>
		/// <returns>プラグインアイコン用WPF要素</returns>
		public sealed override UIElement CreateIcon()
		{
			try
			{
				Assembly myAssembly = Assembly.GetExecutingAssembly();
				Object myObject;
				// The reader exists only so using closes the stream. XamlReader.Load reads
				// BaseStream directly, so the UTF8 setting does not affect parsing.
				using (StreamReader reader = new StreamReader
					(myAssembly.GetManifestResourceStream("Blind.xaml"), Encoding.UTF8))
					myObject = XamlReader.Load(reader.BaseStream);
				FrameworkElement render = (FrameworkElement)myObject;
				// If the loaded XAML has no element named "image", the icon is returned without
				// the bitmap.
				Image image = (Image)render.FindName("image");
				if (image != null)
				{
					BitmapFrame frame = BitmapFrame.Create(myAssembly.GetManifestResourceStream("blind.png"));
					image.Source = frame;
				}
				return render;
			}
			catch (Exception e)
			{
				// Any failure is logged and asserted, then rethrown so the caller still receives
				// the original exception.
				Debug.Log("Error accessing resources!" + e.Message);
				Debug.DebugAssert(false);
				throw;
			}
		}

		/// <summary>プラグインリソース破棄メソッド</summary>
		/// <param name="disposing">マネージドリソース破棄フラグ</param>
		protected override sealed void Dispose(bool disposing)
		{
			// Passes the disposing flag through to the base unchanged.
			if (disposing)
				base.Dispose(true);
			else
				base.Dispose(false);
		}
	}
	#endregion

	#region ぼかしエフェクト

	/// <summary>
	/// 汎用リソース
	/// </summary>
	public sealed class BlurEffectResource : ParticleEffectElementResource
	{
		/// <summary>平均演算ピクセルシェーダ</summary>
		 public PixelShader AveShader = null;

		/// <summary>テクスチャーシフトバーテックスシェーダ</summary>
		 public VertexShader UVShiftShader = null;
	}

	/// <summary>
	/// 『ぼかし効果』フィルタプラグイン本体
	/// </summary>
	[EffectElementPriority(50f)]
	[EffectElementCategory(EffectElementCategoryKey.Effect)]
	public sealed class BlurEffect : CustomParticleEffectElement
	{
		#region フィールド

		/// <summary>このエフェクトプラグイン用のプラグインリソース</summary>
		BlurEffectResource sharedResource = null;

		/// <summary>横512.縦256ピクセルの正方形型頂点</summary>
		Vertex vertex4_512x256 = null;

		/// <summary>マスク用頂点</summary>
		Vertex vertex_mask = null;

		/// <summary>無効化時の書き込み用頂点</summary>
		Vertex vertex4_getref = null;

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BlurEffect()
			: base()
		{
			// Same guard as BlindEffect: if a step throws, the partly built base is disposed
			// before the exception propagates.
			bool isFinished = false;
			try
			{
				#region プラグインの基本情報の登録

				// プラグインの登録メニュー名を決める
				this.Info.Name = MessageTable.get("textBlurEffectTitle");

				// プラグインの作者
				this.Info.Auth = "DravoNia inc.";

				// プラグインの詳細情報
				this.Info.DetailInfo = @"Blur Effect Plugin";

				// プラグインを一意に識別するための文字列
				// プラグイン開発者が被らないように下のような入力の方がよい
				this.Info.CharCode = "DravoNia.Blur";

				// プラグインバージョン情報
				this.Info.MajorVersion = 1;
				this.Info.MinorVersion = 0;
				this.Info.BuildVersion = 0;

				// プラグインを登録するメニュー名
				// 最上位メニューに登録
				this.Info.GroupName = MessageTable.get("textMenuEffect");

				#endregion

				#region パラメータの追加

				// パラメータを追加
				// - - -
				ParamDouble range = new ParamDouble(MessageTable.get("textBlurEffectIntensity"), "Intensity", 2, 0.0, 0.5 );
				// Same argument order as the intensity in BlindEffect's constructor, so the range
				// is 0 to 2 with a default of 0.5.
				range.AnimationIsEnable = true;
				
				this.ParamList.Add(range);

				#endregion

				// プラグインを初期化
				this.initialize();
				isFinished = true;
			}
			finally
			{
				if (!isFinished)
					base.Dispose(true);
			}
		}

		#region IEffectElement メンバ

		/// <summary>
		/// Cloneメソッド
		/// </summary>
		/// <returns>このプラグイン自身の自身のディープコピー。</returns>
		public sealed override object deepCopy()
		{
			// Like BlindEffect.deepCopy, this shares the shader resource and deep-copies the
			// parameters and particles.
			BlurEffect create = new BlurEffect();
			create.SetPluginResource(this.sharedResource);
			create.ParamList = this.paramDeepCopy();
			create.Particles.AddRange(this.particlesDeepCopy());
			return create;
		}

		/// <summary>
		///描画メソッド
		/// </summary>
		/// <param name="input">入力</param>
		/// <param name="output">出力</param>
		/// <param name="info"> 描画情報</param>
		/// <returns>エフェクト処理が無効ならfalse。</returns>
		public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
		{
			// ベースのブラー効果量
			int blurLevel = 0; 

			// Reads the first ParamList entry as the intensity, scaled by 15 and truncated. The
			// default 0.5 gives 7 passes and the maximum 2 gives 30. Anything below 1/15 gives 0.
			blurLevel = (int)((float)((ParamDouble)ParamList[0]).GetValue(info.renderTime) * 15.0);

			// ゼロは意味がないので取っ払う
			if (blurLevel == 0)
				return false;


			// Two 512x256 targets swapped by Cycle, released at the end of the method.
			CycleTarget cycletarget = new CycleTarget(512, 256);

			// 影響半径による減衰の計算ブレフィルタを適用
			for (int i = 0; i < blurLevel; i++)
			{
				DrawArg arg = new DrawArg();
				arg.RenderingTarget = cycletarget.GetTargetTexture();
				arg.TextureFilter = TextureFiltering.Linear;
				arg.Vertex = vertex4_512x256;

				// ソースか前フレームのターゲットか選択
				if (i == 0)
				{
					// The first pass samples the input; later passes read the previous result, so
					// each pass blurs the last one further.
					arg.Texture0 = input;
					arg.Texture1 = input;
					arg.Texture2 = input;
					arg.Texture3 = input;
				}
				else
				{
					arg.Texture0 = cycletarget.GetRefTexture();
					arg.Texture1 = cycletarget.GetRefTexture();
					arg.Texture2 = cycletarget.GetRefTexture();
					arg.Texture3 = cycletarget.GetRefTexture();
				}
				BlurEffectResource br = this.sharedResource;
				arg.PixelShader = br.AveShader;
				arg.VertexShader = br.UVShiftShader;

				List<Vector4> vscons = new List<Vector4>();
				arg.VertexShaderConstant = vscons;
				// Same offset progression as BlindEffect. At the default of 7 passes, the last
				// pass (i = 6) shifts by 4.0 pixels.
				float index = (float)i * 0.5f + 1.0f;
				// \+の形に展開したテクスチャー
				vscons.Add(new Vector4(
					-(index / (float)this.SourceElement.Width),
					-(index / (float)this.SourceElement.Height),
					0,
					0
				));
				// /+の形に展開したテクスチャー
				vscons.Add(new Vector4(
					(index / (float)this.SourceElement.Width),
					-(index / (float)this.SourceElement.Height),
					0,
					0
				));
				// /+の形に展開したテクスチャー
				vscons.Add(new Vector4(
					-(index / (float)this.SourceElement.Width),
					(index / (float)this.SourceElement.Height),
					0,
					0
				));
				// \+の形に展開したテクスチャー
				vscons.Add(new Vector4(
					(index / (float)this.SourceElement.Width),
					(index / (float)this.SourceElement.Height),
					0,
					0
				));
				// マトリクスを計算してセット
				Matrix44 mat = Drawing.getTargetCenterViewProjectionMatrix(arg.RenderingTarget);
				// The offsets occupy c0 to c3 and the shader reads the transform from c4, so the
				// matrix goes after them.
				Drawing.MatrixToVertexShaderConstant(vscons, mat);

				// ぼかしフィルタ描画
				Drawing.Draw(arg);

				// After the final Cycle, GetRefTexture returns the last pass's output.
				cycletarget.Cycle();
			}
			// When the EffectPenSwitch checkbox is true, the result is composited through the
			// mask; otherwise the blurred image is copied straight to output.
			if (((ParamCheckBox)this.findParam("EffectPenSwitch")).ValueNotAnimated)
			{
				// Receives the base rendering that becomes Texture0 of the masked draw.
				TargetTexture tempback = new TargetTexture(
					output.Width,
					output.Height,
					output.actualWidth,
					output.actualHeight,
					ColorFmt.A8R8G8B8
				);
				// ベース描画をLightenで合成
				this.procAndRender(null, tempback, info,
					DrawArg.DestColorOp.SmoothAdd
				);

				// Effect
				{
					DrawArg arg = new DrawArg();
					arg.RenderingTarget = output;
					arg.TextureFilter = TextureFiltering.Linear;
					arg.Vertex = vertex_mask;
					arg.Texture0 = tempback;
					arg.Texture1 = input;
					arg.Texture2 = cycletarget.GetRefTexture();
					// The InvertMask parameter, read at render time, chooses between the inverted
					// and the normal mask shader.
					if (((ParamBase<bool>)this.findParam("InvertMask")).GetValue(info.renderTime))
						arg.PixelShader = Engine.resource.invColorMask;
					else
						arg.PixelShader = Engine.resource.colorMask;

					Drawing.Draw(arg);
				}
				// tempback is released after the masked draw has read it.
				tempback.Dispose();
			}
			else
			{
				// 前の結果をそのま出力
				DrawArg arg = new DrawArg();
				// Draws the last blur result onto output with the source-sized vertex and no mask
				// shader.
				arg.RenderingTarget = output;
				arg.TextureFilter = TextureFiltering.Linear;
				arg.Vertex = vertex4_getref;
				arg.Texture0 = cycletarget.GetRefTexture();
				Drawing.Draw(arg);
			}
			cycletarget.Dispose();
			return true;
		}

		/// <summary>
		/// プラグイン固有リソース作成メソッド
		/// </summary>
		/// <returns>プラグイン固有リソース作成されたプラグインリソースを作って返却。</returns>
		public sealed override PluginResource CreatePluginResource()
		{
			// Shaders are identical to BlindEffect's: four diagonally shifted lookups averaged
			// into one pixel.
			BlurEffectResource res = new BlurEffectResource();
			
			//----ピクセルシェーダーコード1------------------------------------
			// * 4つのテクスチャを平均化する
			// c0は0.5定数
			// t0～t3は頂点シェーダで斜め四方向にずらした色
			string shaderString = " ps.1.1\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\tdef c0, 0.5f, 0.5f, 0.5f, 0.5f\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\ttex t0\t\t; 0:1 0  1:0 1\t2:0 0  3:0 0\t\t\t\t\n\t\t\t\ttex t1\t\t;\t0 0    0 0\t  1 0\t 0 1\t\t\t\t\n\t\t\t\ttex t2\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\ttex t3\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\tmul r0, t0, c0\t\t ; r0 = 0.5*t0\t\t\t\t\t\t\n\t\t\t\tmul r1, t1, c0\t\t ; r1 = 0.5*t1\t\t\t\t\t\t\n\t\t\t\tmad r0, t2, c0, r0\t ; r0 = 0.5*(t0+t2)\t\t\t\t\t\n\t\t\t\tmad r1, t3, c0, r1\t ; r1 = 0.5*(t1+t3)\t\t\t\t\t\n\t\t\t\tlrp r0, c0, r0, r1\t ; r0 = 0.5*0.5*(t0+t2+t1+t3)=(t0+t2+t1+t3)/4\t\n        ";

			//-- バーテックスシェーダーコード -----------------------------------------------
			string vertexShaderString = "\tvs.1.1\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   ; どの入力レジスタを使用するか宣言\t\t\t\t\t\t\t\n\t\t\t\t   dcl_position\tv0\t\t\t\t\t\t\t\t\t\n\t\t\t\t   dcl_texcoord\tv1\t\t\t\t\t\t\t\t\t\n\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   ; 座標を計算\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   m4x4\t\t\t\toPos, v0, c4\t\t\t\t\t\n\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t   ; それぞれテクスチャーの位置をずらして出力\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT0.xy, v1, c0\t\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT1.xy, v1, c1\t\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT2.xy, v1, c2\t\t\t\t\t\t\n\t\t\t\t   add\t\t\t\toT3.xy, v1, c3\t\t\t\t\t\t\n        ";

			// ピクセルシェーダーオブジェクトを作成
			res.AveShader = new PixelShader(shaderString);

			// バーテックスシェーダーオブジェクトを作成
			res.UVShiftShader = new VertexShader(vertexShaderString);

			// 画像エフェクト用汎用リソース作成
			this.createParticleEffectPluginResource(res);
			return res;
		}

		/// <summary>プラグイン固有リソースを登録する。</summary>
		/// <param name="res">プラグイン固有リソース</param>
		public sealed override void SetPluginResource(PluginResource res)
		{
			// Any resource other than BlurEffectResource makes the cast throw. OnDraw reads the
			// shaders from the stored reference.
			BlurEffectResource br = (BlurEffectResource)res;
			this.sharedResource = br;
			base.SetPluginResource(res);
		}
		/// <summary>プラグインインスタンスリソース作成メソッド</summary>
		/// <param name="schd">描画スケジュール</param>
		/// <param name="setting"> サウンド設定</param>
		public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			// The mask vertex (type 3) is for the composite, vertex4_getref for the direct copy,
			// and the 512x256 vertex for the blur passes.
			this.vertex_mask = Drawing.CreateRectVertex(
				3,
				this.SourceElement.Width,
				this.SourceElement.Height,
				false
				);
			this.vertex4_getref = Drawing.CreateRectVertex(
				VertexTypes.XYZ | VertexTypes.Tex1,
				this.SourceElement.Width,
				this.SourceElement.Height,
				false
				);
			this.vertex4_512x256 = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, 512, 256);

			this.InstanceResourceState = ResourceState.Created;
			base.OnCreateInstanceResource(schd, setting);
		}

		/// <summary>プラグインインスタンスリソース削除メソッド</summary>
		public sealed override void OnClearInstanceResource()
		{
			// Null checks let clearing run before creation or repeat without disposing twice.
			if (this.vertex4_getref != null) { this.vertex4_getref.Dispose(); this.vertex4_getref = null; }
			if (this.vertex_mask != null) { this.vertex_mask.Dispose(); this.vertex_mask = null; }
			if (this.vertex4_512x256 != null) { this.vertex4_512x256.Dispose(); this.vertex4_512x256 = null; }
			this.InstanceResourceState = ResourceState.None;
			base.OnClearInstanceResource();
		}

		/// <summary>プラグインアイコン作成メソッド</summary>
		/// <returns>プラグインアイコン用WPF要素</returns>
		public sealed override UIElement CreateIcon()
		{
			try
			{
				Assembly myAssembly = Assembly.GetExecutingAssembly();
				Object myObject;
				using (StreamReader reader = new StreamReader
					(myAssembly.GetManifestResourceStream("Blur.xaml"), Encoding.UTF8))
					myObject = XamlReader.Load(reader.BaseStream);
				// Unlike BlindEffect, no image is looked up; the loaded root element is returned
				// as the icon.
				return (UIElement)myObject;
			}
			catch (Exception e)
			{
				// Logs and asserts, then rethrows the original exception.
				Debug.Log("Error accessing resources!" + e.Message);
				Debug.DebugAssert(false);
				throw;
			}
		}

		/// <summary>プラグインリソース破棄メソッド</summary>
		/// <param name="disposing">マネージドリソース破棄フラグ</param>
		protected override sealed void Dispose(bool disposing)
		{
			// Forwards the disposing flag to the base unchanged.
			if (disposing)
				base.Dispose(true);
			else
				base.Dispose(false);
		}

		#endregion
	}

	#endregion

	#region 明度


	/// <summary>
	/// 汎用リソース
	/// </summary>
	public sealed class BrightnessEffectResource : ParticleEffectElementResource
	{
		/// <summary>カラー合成変換ピクセルシェーダ</summary>
		 public PixelShaderHLSL ColorShader = null;
	}

	#endregion
}
