/*
 * Inverts the colors of a frame. OnDraw either inverts every pixel of the input, or uses a drawn
 * mask to blend per pixel between the inverted and the original color. The three pixel shaders are
 * built once in CreatePluginResource and kept in an InvertColorsResource, which SetPluginResource
 * stores and deepCopy shares. OnCreateInstanceResource builds the quads that OnDraw uses and
 * OnClearInstanceResource releases them, so drawing needs the first to have run.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Reflection;
using System.Text;
using System.Windows.Media.Imaging;
using melvimex;
using Drawing = melvimex.Drawing;

#pragma warning disable 1591
namespace MediaPlugins {
    /// <summary>
    /// Holds one shader for each way OnDraw can draw. Instances share it through SetPluginResource.
    /// </summary>
    public sealed class InvertColorsResource : ParticleEffectElementResource
    {
        public PixelShader withoutMask;
        public PixelShader withMask;
        public PixelShader withInvMask;
    }
    [EffectElementCategory(EffectElementCategoryKey.Effect)]
    [EffectElementPriority(12.0)]
    public sealed class InvertColors : CustomParticleEffectElement
    {
        /// <summary>
        /// This field is set only by SetPluginResource, and OnDraw reads a shader from it on every
        /// draw.
        /// </summary>
        private InvertColorsResource r;
        /// <summary>
        /// vQuad serves the unmasked draw and vQuadReverse the masked one. Both exist only between
        /// OnCreateInstanceResource and OnClearInstanceResource.
        /// </summary>
        private Vertex vQuad;
        private Vertex vQuadReverse;
        public InvertColors()
        {
            // This flag becomes true only after setup completes. Otherwise the finally block
            // disposes the partly built element.
            bool finished = false;
            try
            {
                //プラグインの基本情報を設定します。
                Info.Name = MessageTable.get("textInvertColorsTitle");    //プラグインの名前
                Info.Auth = "DravoNia inc.";      //オーサー名
                Info.DetailInfo = "InvertColors Effect";   //プラグインの情報
                Info.CharCode = "DravoNia.InvertColors";   //一意的なプラグインID
                Info.MajorVersion = 1;    //バージョン
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                Info.GroupName = MessageTable.get("textMenuEffect");        //エフェクトグループ名

                //パラメタを設定します。
                ParamCheckBox invertColorsParam = new ParamCheckBox(MessageTable.get("textInvertColors"),
                                                  "InvertColors", true, "");
                // The checkbox is animatable, so the effect can be switched on and off over time;
                // OnDraw evaluates it at each renderTime.
                invertColorsParam.AnimationIsEnable = true;
                // OnDraw finds this parameter by its key, InvertColors, not by its index.
                ParamList.Add(invertColorsParam);

                //パラメタの初期化
                initialize();

                //  初期化完了
                finished = true;
            }
            finally
            {
                // The base dispose runs only when the constructor did not finish.
                if (!finished) base.Dispose(true);
            }
        }



        //
        //  呼び出されることはありませんが編集時に必要です
        //

        #region plugin_inout : Generated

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
            // The constructor sets up the defaults. The lines below swap in this instance's
            // resource, copied parameters and copied particles.
            InvertColors plugin = new InvertColors();
            // The copy shares the same InvertColorsResource object instead of building new
            // shaders.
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
            // パラメータ取得
            bool invertColors = (findParam("InvertColors") as ParamCheckBox).GetValue(info.renderTime);
            // 処理スキップ
            if(!invertColors) {
                // When the checkbox is off at this time, nothing is drawn and false reports it.
                return false;
            }

            // 黒丸チェックボックス
            bool isEffectPenSwitch = (findParam("EffectPenSwitch") as ParamCheckBox).ValueNotAnimated;
            // Both switches use their non-animated values, so they hold for the whole clip.
            bool isInvertMask = (findParam("InvertMask") as ParamCheckBox).ValueNotAnimated;
            // The mask is first drawn into its own texture of the output's size, and the masked
            // shader then reads it as t1.
            if (isEffectPenSwitch) { // 黒丸チェックボックスチェック時描画
                // 描画先作成
                TargetTexture blackTexture = new TargetTexture(output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);
                // render()で白マスクに描画
                procAndRender(null, blackTexture, info, DrawArg.DestColorOp.Add);
                // マスクを渡しての描画
                DrawArg arg2 = new DrawArg();
                // The masked shaders take the input as t0 and the mask as t1 and blend between the
                // original and inverted color for each pixel.
                arg2.Vertex = vQuadReverse;
                arg2.RenderingTarget = output;
                arg2.Texture0 = input;
                arg2.Texture1 = blackTexture;
                if(isInvertMask) { // 相対を反転 チェック
                    // withInvMask uses 1 − weight, so the inversion appears where the mask is
                    // empty.
                    arg2.PixelShader = r.withInvMask;
                } else {
                    // withMask turns mask × 4, saturated, into a weight, so any mask value from
                    // 0.25 up inverts fully. A mask of 0.1 gives a weight of 0.4, which is 40%
                    // inverted and 60% original.
                    arg2.PixelShader = r.withMask;
                }
                Drawing.Draw(arg2);
                // 描画先破棄
                blackTexture.Dispose();
            } else {
                // マスクを使わない描画
                DrawArg arg = new DrawArg();
                arg.Vertex = vQuad;
                arg.RenderingTarget = output;
                arg.Texture0 = input;
                // withoutMask computes alpha − color for each channel and then restores alpha. An
                // opaque channel of 0.2 becomes 0.8, and with alpha 0.5 a channel of 0.1 becomes
                // 0.4, so the result never exceeds alpha.
                arg.PixelShader = r.withoutMask;
                Drawing.Draw(arg);
            }
            // True marks that output holds the drawn result.
            return true;
        }

        /// <summary>
        /// プラグインリソースを作成します。
        /// </summary>
        public sealed override PluginResource CreatePluginResource()
        {
            // The resource is built once, and each assembly string below becomes a shader object
            // kept for every instance that shares it.
            InvertColorsResource resource = new InvertColorsResource();

            // ピクセルシェーダー作成(withoutMask)-------------------
            string withoutMaskShader = @"   ps_1_3                                                          
                                                                                        
                        tex         t0                                                  
						                                       
						sub			r0, t0.a, t0						
						mov			r0.a, t0                            
                    ";
            // エクスポート
            resource.withoutMask = new PixelShader(withoutMaskShader);

            // ピクセルシェーダー作成(withMask)-------------------
            string withMaskShader = @"   ps_1_3                                                          
                                                                                        
                        def			c0, 1.0, 1.0, 1.0, 1.0                              
                                                                                        
                        tex         t0                                                  
                        tex         t1                                                  
						                                       
						sub			r0, t0.a, t0						
						mov			r0.a, t0                            
                        mul_x4_sat	r1, t1, c0                              
						lrp			r0, r1, r0, t0						
                    ";
            // エクスポート
            resource.withMask = new PixelShader(withMaskShader);

            // ピクセルシェーダー作成(withInvMask)-------------------
            string withInvMaskShader = @"   ps_1_3                                                          
                                                                                        
                        def			c0, 1.0, 1.0, 1.0, 1.0                              
                                                                                        
                        tex         t0                                                  
                        tex         t1                                                  
						                                       
						sub			r0, t0.a, t0						
						mov			r0.a, t0                            
                        mul_x4_sat	r1, t1, c0                              
						lrp			r0, 1-r1, r0, t0						
                    ";
            // エクスポート
            resource.withInvMask = new PixelShader(withInvMaskShader);

            // 親クラスの初期化
            createParticleEffectPluginResource(resource);

            // The base part is initialized before the resource is handed back.
            return resource;
        }

        /// <summary>
        /// プラグインリソースをセットします。
        /// </summary>
        public sealed override void SetPluginResource(PluginResource res)
        {
            // The cast throws InvalidCastException when a resource of another type is passed.
            InvertColorsResource resource = (InvertColorsResource)res;
            r = resource;
            base.SetPluginResource(resource);
        }

        /// <summary>
        /// 実体化しているリソースの初期化を行います。
        /// </summary>
        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // Both quads take the source element size at the time of this call.
            vQuad = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1,
                base.SourceElement.Width, base.SourceElement.Height, true);
            vQuadReverse = Drawing.CreateRectVertex(2,
                base.SourceElement.Width, base.SourceElement.Height, true);

            // The state is marked Created before the base setup runs.
            InstanceResourceState = ResourceState.Created;

            base.OnCreateInstanceResource(schd, setting);
        }

        /// <summary>
        /// 実体化しているリソースを破棄します。
        /// </summary>
        public sealed override void OnClearInstanceResource()
        {
            // The null checks let this method run safely before creation or a second time, and
            // nulling each field prevents a double Dispose.
            if (vQuad != null)
            {
                vQuad.Dispose();
                vQuad = null;
            }
            if (vQuadReverse != null)
            {
                vQuadReverse.Dispose();
                vQuadReverse = null;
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
                // The layout and the bitmap both come from resources embedded in this assembly.
                Assembly myAssembly = Assembly.GetExecutingAssembly();

                // Xamlファイルを読み込む
                FrameworkElement element;
                // A missing resource name yields a null stream, which makes the StreamReader throw
                // into the catch block below.
                using (Stream reader
                    = myAssembly.GetManifestResourceStream(@"InvertColors.xaml"))
                    element = (FrameworkElement)XamlReader.Load(new StreamReader(reader, Encoding.UTF8).BaseStream);

                // 画像用意
                System.Windows.Controls.Image image =   
                    (System.Windows.Controls.Image)element.FindName("image");
                // Without an element named image, the layout is returned without a bitmap.
                if (image != null)
                {
                    Stream imageStream
                        = myAssembly.GetManifestResourceStream(@"InvertColors.png");
                    BitmapFrame iconBitmapDecoder 
                        = BitmapFrame.Create(imageStream);
                    image.Source = iconBitmapDecoder;
                }
                ret = element;
            }
            catch(Exception ex)
            {
                // The failure is logged and asserted, then rethrown to the caller unchanged.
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
            // Each branch only passes its flag on to the base class.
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
#pragma warning restore 1591
