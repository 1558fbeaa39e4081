/*
 * Adds a glow to a frame. OnDraw keeps only the parts of the input that are brighter than a
 * threshold and draws them into a 256×256 buffer. It blurs that buffer over several passes, draws
 * the unchanged input to the output, and then adds the blurred light on top, optionally weighted
 * by a drawn mask. CreatePluginResource builds the shaders once into a GlowResource, which
 * SetPluginResource stores in r and which copies made by deepCopy share. OnCreateInstanceResource
 * must run before OnDraw, because the draws use the quads it builds; OnClearInstanceResource
 * releases them again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media.Imaging;
using melvimex;
using Drawing = melvimex.Drawing;


#pragma warning disable 1591
namespace MediaPlugins{

    [EffectElementPriority(14.0)]
    [EffectElementCategory(EffectElementCategoryKey.Effect)]

    public sealed class Glow : CustomParticleEffectElement
    {
        /// <summary>
        /// Holds the shared shaders and is assigned only in SetPluginResource. OnDraw dereferences
        /// it for every pass, so a resource must be set before the first draw.
        /// </summary>
        private GlowResource r;
        /// <summary>
        /// These quads are built in OnCreateInstanceResource and released in
        /// OnClearInstanceResource, so they are null outside that window.
        /// </summary>
        private Vertex vQuadReverse;
        private Vertex vQuadReverseBlur;
        /// <summary>
        /// This is the only quad sized to the 256×256 work buffer, and the extract and blur passes
        /// use it. The other quads match the size of the source element.
        /// </summary>
        private Vertex vQuad;
        private Vertex vQuadReverseExtract;

        public Glow()
        {
            // This flag becomes true only at the end of the try block. If anything before that
            // throws, the finally block disposes the half-built element.
            bool finished = false;
            try
            {
                //プラグインの基本情報を設定します。
                Info.Name = MessageTable.get("textGlowTitle");    //プラグインの名前
                Info.Auth = "DravoNia inc.";      //オーサー名
                Info.DetailInfo = "Glow Effect";   //プラグインの情報
                Info.CharCode = "DravoNia.Glow";   //一意的なプラグインID
                Info.MajorVersion = 1;    //バージョン
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                Info.GroupName = MessageTable.get("textMenuEffect");        //エフェクトグループ名

                //パラメタを設定します。
                ParamDouble lightnessParam = new ParamDouble(MessageTable.get("textGlowLightness"), 
                                              "Lightness",
                                              1.0, 0.0, 0.8);
                // Lightness is animatable, so OnDraw evaluates it at each frame's renderTime.
                lightnessParam.AnimationIsEnable = true;
                // OnDraw reads lightness as ParamList[0] and softness as ParamList[1] by index, so
                // the order of these Add calls must stay as it is.
                ParamList.Add(lightnessParam);
                // OnDraw multiplies softness by 16 and truncates it to get the number of blur
                // passes.
                ParamDouble softnessParam = new ParamDouble(MessageTable.get("textGlowSoftness"), 
                                              "Softness",
                                              2.0, 0.0, 1.0);
                softnessParam.isPercentValue = true;
                ParamList.Add(softnessParam);

                //パラメタの初期化
                initialize();

                //  初期化完了
                finished = true;
            }
            finally
            {
                // The base dispose runs only when construction failed; a fully built element is
                // left for its owner to dispose.
                if (!finished) base.Dispose(true);
            }
        }



        //
        //  呼び出されることはありませんが編集時に必要です
        //

        #region plugin_std : Generated

        private void Initialize()
        {
        }

        void CheckDecodeInfo()
        {
        }

        #endregion



        /// <summary>
        /// プラグインの複製を作成します。
        /// </summary>
        public sealed override object deepCopy()
        {
            // The constructor recreates the default parameters and particles. The lines below
            // replace the parameters with deep copies of this instance's values and append copies
            // of its particles.
            Glow plugin = new Glow();
            // The copy gets the same GlowResource object, so no shaders are built again for it.
            plugin.SetPluginResource(r);
            plugin.ParamList = paramDeepCopy();
            plugin.Particles.AddRange(particlesDeepCopy());
            return plugin;
        }

        /// <summary>
        /// 絵画を行います。
        /// </summary>
        public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            CycleTarget cTarget;
            // パラメータ取得
            float lightness = (float)(1.0 - (ParamList[0] as ParamDouble).GetValue(info.renderTime));
            // The value is truncated to a pass count: 0.5 × 16 gives 8 blur passes, and any value
            // below 1/16 gives no blur at all.
            int softness = (int)((ParamList[1] as ParamDouble).GetValue(info.renderTime) * 16.0);
            // 処理スキップ
            if (lightness >= 1.0f) {
                // Returning false marks that nothing was drawn to output for this frame.
                return false;
            }
            // 黒丸チェックボックス
            bool isEffectPenSwitch = (findParam("EffectPenSwitch") as ParamCheckBox).ValueNotAnimated;
            // 相対を反転 チェック
            bool isInvertMask = (findParam("InvertMask") as ParamCheckBox).ValueNotAnimated;
            // 一時的に使うデータ：輝度の高いピクセルを事前にフィルタリングしたデータを作っておく
            cTarget = new CycleTarget(256, 256);
            /***************************************
             *   分離                              *
             *************************************/
            // Extract
            DrawArg extractArg = new DrawArg();
            // The extract pass renders into the 256×256 buffer with the buffer-sized quad, so the
            // input is resampled to the buffer size.
            extractArg.Vertex = vQuad;
            extractArg.RenderingTarget = cTarget.GetTargetTexture(); // 分離結果出力
            extractArg.Texture0 = input; // 入力
            // extractShader subtracts c0 from the sampled color, so each channel keeps only the
            // amount by which it exceeds the threshold.
            extractArg.PixelShader = r.extractShader;
            // 定数
            List<Vector4> PSConstants;
            PSConstants = new List<Vector4>();
            extractArg.PixelShaderConstant = PSConstants;
            // This becomes c0 of extractShader. RGB receive the threshold, and alpha receives 0,
            // so the pixel's alpha is not reduced.
            PSConstants.Add(new Vector4(lightness, lightness, lightness, 0.0f));
            // 描画
            Drawing.Draw(extractArg);
            //  分離完了
            cTarget.Cycle();
            /***************************************
             *   ブラー 及びマスク                 *
             *************************************/
            // ブラーに使うパラメータ
            for(int i = 0; i < softness; ++i) {
                // The pass starts from the extract's arguments, and the lines below set its
                // target, textures, quad, filter and both shaders again.
                DrawArg arg = extractArg;
                arg.RenderingTarget = cTarget.GetTargetTexture();  // 描画先
                // The tap offsets below come from the source size, not the 256 buffer. When the
                // source is larger than 256 pixels they fall between buffer texels, and linear
                // filtering blends the neighbouring texels.
                arg.TextureFilter = TextureFiltering.Linear;
                arg.Vertex = vQuad;
                // All four texture slots read the previous result. UVShiftShader shifts each
                // slot's coordinates diagonally, and AveShader averages the four samples into one.
                arg.Texture0 = cTarget.GetRefTexture();
                arg.Texture1 = cTarget.GetRefTexture();
                arg.Texture2 = cTarget.GetRefTexture();
                arg.Texture3 = cTarget.GetRefTexture();
                arg.PixelShader = r.AveShader;
                arg.VertexShader = r.UVShiftShader;
                // 定数
                List<Vector4> VSConstants;
                double loc;
                Matrix44 mat;
                VSConstants = new List<Vector4>();
                arg.VertexShaderConstant = VSConstants;
                // The tap distance grows by half a pixel per pass (1.0, 1.5, 2.0, …), so later
                // passes spread the light further.
                loc = (float)i * 0.5 + 1.0;
                // These are four diagonal offsets in texture units, in the order (−,−), (+,−),
                // (−,+), (+,+), and they fill c0–c3 of UVShiftShader. For a 1920-pixel-wide source
                // and loc 1.0, the x offset is ±1/1920 ≈ 0.00052.
                VSConstants.Add(new Vector4((float)(-loc / base.SourceElement.Width), (float)(-loc / base.SourceElement.Height),
                        0.0f, 0.0f));
                VSConstants.Add(new Vector4((float)(loc / base.SourceElement.Width), (float)(-loc / base.SourceElement.Height),
                        0.0f, 0.0f));
                VSConstants.Add(new Vector4((float)(-loc / base.SourceElement.Width), (float)(loc / base.SourceElement.Height),
                        0.0f, 0.0f));
                VSConstants.Add(new Vector4((float)(loc / base.SourceElement.Width), (float)(loc / base.SourceElement.Height),
                        0.0f, 0.0f));
                mat = Drawing.getTargetCenterViewProjectionMatrix(arg.RenderingTarget);
                // The matrix is appended after the four offsets, so it starts at c4, where
                // UVShiftShader's m4x4 reads it. Adding any constant before the offsets would move
                // the matrix away from those registers.
                Drawing.MatrixToVertexShaderConstant(VSConstants, mat);
                // 描画
                Drawing.Draw(arg);
                //  ブラー完了
                cTarget.Cycle();
            }
            /***************************************
             *   入力画像の描画                    *
             *************************************/
            DrawArg baseArg = new DrawArg();
            // The unchanged input goes to output first, and the glow pass later adds onto it
            // instead of replacing it.
            baseArg.Vertex = vQuadReverse;
            baseArg.RenderingTarget = output;
            baseArg.Texture0 = input;
            Drawing.Draw(baseArg);
            /***************************************
             *   最終描画                          *
             *************************************/
            if(isEffectPenSwitch) { // 黒丸チェックボックスチェック時描画
                // 描画先作成
                TargetTexture blackTarget = new TargetTexture(output.Width, output.Height,
                        output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);
                // 白マットを黒マットに描画
                procAndRender(null, blackTarget, info,
                        DrawArg.DestColorOp.Add);
                // 仕上げ
                DrawArg arg3 = new DrawArg();
                // The glow t0 is sampled from the 256×256 buffer and stretched over the output
                // with linear filtering. The mask t1 is a texture of the output's size.
                arg3.Vertex = vQuadReverseBlur;
                arg3.RenderingTarget = output;
                // This keeps the input that is already drawn to output, so the additive blend
                // lands on top of it.
                arg3.notClearRenderTarget = true;
                arg3.Texture0 = cTarget.GetRefTexture();
                arg3.Texture1 = blackTarget;
                arg3.destColorOp = DrawArg.DestColorOp.Add;
                arg3.TextureFilter = TextureFiltering.Linear;
                if(isInvertMask) { // 黒丸反転チェックボックスチェック時
                    // invAddColorMask weights the glow by 1 − mask, so the glow shows where the
                    // mask is empty rather than where it is drawn.
                    arg3.PixelShader = r.invAddColorMask;
                } else {
                    // addColorMask doubles the glow's RGB, keeps its alpha (0.5 × 2), and then
                    // multiplies the result by the mask. For example, a glow of 0.3 under a mask
                    // value of 0.5 adds 0.3.
                    arg3.PixelShader = r.addColorMask;
                }
                // 描画
                Drawing.Draw(arg3);
                // 破棄
                blackTarget.Dispose();
            } else {
                DrawArg arg2 = new DrawArg();
                // With no mask, the glow is added over the whole output on top of the input drawn
                // above.
                arg2.Vertex = vQuadReverseExtract;
                arg2.RenderingTarget = output;
                arg2.Texture0 = cTarget.GetRefTexture();
                arg2.destColorOp = DrawArg.DestColorOp.Add;
                arg2.TextureFilter = TextureFiltering.Linear;
                arg2.PixelShader = r.addColor;
                // 定数
                List<Vector4> PSConstants2;
                PSConstants2 = new List<Vector4>();
                arg2.PixelShaderConstant = PSConstants2;
                // addColor multiplies by this constant with doubling, so an RGB of 0.3 adds 0.6
                // and the alpha of the glow stays unchanged.
                PSConstants2.Add(new Vector4(1.0f, 1.0f, 1.0f, 0.5f));
                // 描画
                Drawing.Draw(arg2);
            }
            // 一時的な画像破棄
            cTarget.Dispose();
            // True marks that output was drawn, as opposed to the early false return.
            return true;
        }

        /// <summary>
        /// プラグインリソースを作成します。
        /// </summary>
        public sealed override PluginResource CreatePluginResource()
        {
            // This runs once per resource. Each assembly string below becomes a shader object
            // stored on the resource, and every instance that shares the resource reuses it.
            GlowResource resource = new GlowResource();
            // ピクセルシェーダー作成(extractShader)-------------------
            string extractShader = @"   ps_1_3                                                   
                                                                                 
                        tex	t0                                                   
                        sub r0, t0, c0                                           
                    ";
            // エクスポート
            resource.extractShader = new PixelShader(extractShader);

            // ピクセルシェーダー作成(Ave)-------------------
            string aveShader = @" ps.1.1								
			        def c0, 0.5f, 0.5f, 0.5f, 0.5f						
										
			    tex t0		; 0:1 0  1:0 1	2:0 0  3:0 0				
			    tex t1		;	0 0    0 0	  1 0	 0 1				
			    tex t2							
			    tex t3							
										
			    mul r0, t0, c0		 ; r0 = 0.5*t0						
			    mul r1, t1, c0		 ; r1 = 0.5*t1						
			    mad r0, t2, c0, r0	 ; r0 = 0.5*(t0+t2)					
			    mad r1, t3, c0, r1	 ; r1 = 0.5*(t1+t3)					
			    lrp r0, c0, r0, r1	 ; r0 = 0.5*0.5*(t0+t2+t1+t3)=(t0+t2+t1+t3)/4	
        ";
            // エクスポート
            resource.AveShader = new PixelShader(aveShader);

            // 頂点シェーダー作成(UVShift)-----------------------------------
            string UVShift = @"	vs.1.1							
				   							
				   ; どの入力レジスタを使用するか宣言		
				   dcl_position	v0					
				   dcl_texcoord	v1					
				   				
				   ; 座標を計算				
				   m4x4			oPos, v0, c4		
				   				
				   ; それぞれテクスチャーの位置をずらして出力	
				   add			oT0.xy, v1, c0		
				   add			oT1.xy, v1, c1		
				   add			oT2.xy, v1, c2		
				   add			oT3.xy, v1, c3		
        ";
            // エクスポート
            resource.UVShiftShader = new VertexShader(UVShift);

            // ピクセルシェーダー作成(Add)-------------------
            string addColorMask = @"   ps_1_3                                                   
                                                                                 
                        def	c2, 0.0, 0.0, 0.0, 0.0                               
                        def	c3, 1.0, 1.0, 1.0, 0.5                               
                        tex	t0                        ; input                     
                        tex	t1                        ; mask                     
                                                                                 
                        mul_x2 r0, t0, c3                                       
                        lrp r0, t1, r0, c2                                       
                    ";
            // エクスポート
            resource.addColorMask = new PixelShader(addColorMask);

            // ピクセルシェーダー作成(invAddColorMask)-------------------
            string invAddColorMask = @"   ps_1_3                                                   
                                                                                 
                        def	c2, 0.0, 0.0, 0.0, 0.0                               
                        def	c3, 1.0, 1.0, 1.0, 0.5                               
                        tex	t0                        ; input                     
                        tex	t1                        ; mask                     
                                                                                 
                        mul_x2 r0, t0, c3                                       
                        lrp r0, 1-t1, r0, c2                                       
                    ";
            // エクスポート
            resource.invAddColorMask = new PixelShader(invAddColorMask);

            // ピクセルシェーダー作成(addColor)-------------------
            string addColor = @"   ps_1_3                                                   
                                                                                 
                        tex	t0                        ; input                     
                                                                                 
                        mul_x2 r0, t0, c0                                       
                    ";
            // エクスポート
            resource.addColor = new PixelShader(addColor);


            // 親クラスの初期化
            createParticleEffectPluginResource(resource);

            // The base part of the resource is initialized before the resource is returned, so the
            // caller receives it complete.
            return resource;
        }

        /// <summary>
        /// プラグインリソースをセットします。
        /// </summary>
        public sealed override void SetPluginResource(PluginResource res)
        {
            // The cast throws InvalidCastException when a resource of another type is passed.
            GlowResource resource = (GlowResource)res;
            r = resource;
            base.SetPluginResource(resource);
        }

        /// <summary>
        /// 実体化しているリソースの初期化を行います。
        /// </summary>
        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // Each quad is built from the source element size as it is at the time of this call.
            vQuadReverseBlur = Drawing.CreateRectVertex(2, base.SourceElement.Width, base.SourceElement.Height, false);
            vQuadReverse = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, base.SourceElement.Width, base.SourceElement.Height, true);
            vQuadReverseExtract = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, base.SourceElement.Width, base.SourceElement.Height, false);
            // This quad has the same fixed 256×256 size as the buffer that OnDraw creates,
            // independent of the source size.
            vQuad = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, 256, 256);

            // The state is marked Created before the base class runs its own setup.
            InstanceResourceState = ResourceState.Created;

            base.OnCreateInstanceResource(schd, setting);
        }

        /// <summary>
        /// 実体化しているリソースを破棄します。
        /// </summary>
        public sealed override void OnClearInstanceResource()
        {
            // Every quad is checked for null, so this method also works when creation never
            // happened. Each field is set to null after Dispose so a repeated call skips it.
            if (vQuadReverse != null) {
                vQuadReverse.Dispose();
                vQuadReverse = null;
            }
            if (vQuadReverseExtract != null) {
                vQuadReverseExtract.Dispose();
                vQuadReverseExtract = null;
            }
            if (vQuadReverseBlur != null) {
                vQuadReverseBlur.Dispose();
                vQuadReverseBlur = null;
            }
            if (vQuad != null) {
                vQuad.Dispose();
                vQuad = null;
            }

            //親クラスの後処理を呼び出し
            InstanceResourceState = ResourceState.None;
            // The quads are released before the base class cleans up its own part.
            base.OnClearInstanceResource();
        }

        /// <summary>
        /// エディタに於いて表示されるエフェクトのアイコンを作成します(必要ならオーバーライドして下さい)
        /// </summary>
        /// <returns>UIオブジェクト</returns>
        public sealed override UIElement CreateIcon()
        {
            System.Windows.UIElement ret;
            try
            {
                // Both the layout and its bitmap are read from resources embedded in this
                // assembly, by manifest name.
                Assembly myAssembly = Assembly.GetExecutingAssembly();

                // Xamlファイルを読み込む
                FrameworkElement element;
                // GetManifestResourceStream returns null for an unknown name. The StreamReader
                // then throws, and the catch block below handles it.
                using (Stream reader
                    = myAssembly.GetManifestResourceStream(@"Glow.xaml"))
                    element = (FrameworkElement)XamlReader.Load(new StreamReader(reader, Encoding.UTF8).BaseStream);

                // 画像用意
                System.Windows.Controls.Image image =   
                    (System.Windows.Controls.Image)element.FindName("image");
                // If the layout has no element named image, the layout is returned without a
                // bitmap.
                if (image != null)
                {
                    Stream imageStream
                        = myAssembly.GetManifestResourceStream(@"Glow.png");
                    BitmapFrame iconBitmapDecoder 
                        = BitmapFrame.Create(imageStream);
                    image.Source = iconBitmapDecoder;
                }
                ret = element;
            }
            catch(Exception ex)
            {
                // The error is logged and asserted, then rethrown unchanged so the caller still
                // sees the failure.
                Debug.Log("Error accessing resources!" + ex.Message);
                Debug.DebugAssert(false);
                throw;
            }
            return ret;
        }

        /// <summary>
        /// DLLが解放される前の後始末
        /// </summary>
        protected sealed override void Dispose(bool disposing)
        {
            // Both branches only pass the same flag on to the base class, because the empty try
            // blocks add no cleanup of their own.
            if (disposing)
            {
                try
                {
                    //  完了    
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    //  完了    
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

}
