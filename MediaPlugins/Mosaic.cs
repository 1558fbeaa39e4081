/*
 * Pixelates a frame by drawing the input into a smaller render target with point filtering, then
 * drawing that target back at full size. The animated tile size sets how much smaller the target
 * is. OnCreateInstanceResource builds three rectangle vertices from the source element size: one
 * for the shrinking pass, one for the plain enlarging pass and one for the masked pass. In pen
 * mode the element body is rendered into a scratch texture, and a shared engine mask shader
 * chooses per pixel between the original input and the shrunken copy.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using melvimex;


namespace MediaPlugins{
    /// <summary>
    /// Adds no members to its base; SetPluginResource casts the incoming resource to this type.
    /// </summary>
    public sealed class MosaicEffectResource : ParticleEffectElementResource
    {
    }

    [EffectElementCategory(EffectElementCategoryKey.Effect),
        EffectElementPriority(13.0)]
    public sealed class MosaicEffect : CustomParticleEffectElement
    {
		private MosaicEffectResource mMosaicEffectResource;
		/// <summary>
		/// Vertex for the masked pass, created with the type value 3 instead of the flag
		/// combination the other two use.
		/// </summary>
		private Vertex vMosaicTileTexCrd;
		/// <summary>
		/// Maps the full input onto the small target during the shrinking pass.
		/// </summary>
		private Vertex vMosaicKousitu2;
		/// <summary>
		/// Maps the small target back onto the full output when there is no mask.
		/// </summary>
		private Vertex vMosaicKousitu3;

		public MosaicEffect()
		{
			//プラグイン構造体部分----------------
            this.Info.Name = MessageTable.get("textMosaicEffectTitle");
            this.Info.Auth = "DravoNia inc.";
			this.Info.DetailInfo = "Mosaic Effect";
			this.Info.CharCode = "DravoNia.Mosaic";
			this.Info.MajorVersion = 1;
			this.Info.MinorVersion = 0;
			this.Info.BuildVersion = 0;
            this.Info.GroupName = MessageTable.get("textMenuEffect");

			//パラメータ構造体部分----------------
            ParamDouble  param0 = new ParamDouble(
                                MessageTable.get("textMosaicEffectTileSize"),
                                "TileSize",
                                200.0,1.0,30.0);
            param0.AnimationIsEnable = true;
            // OnDraw reads the tile size by position as ParamList[0], so it must stay the first
            // parameter added.
            this.ParamList.Add(param0);

			//初期化--------------------------
			this.initialize();
		}

		void dispose()
		{
        }
		
		void fullDispose()
		{
		}
		
		//各関数M--------------------------------------------------------------------
		public sealed override object deepCopy()
		{
			MosaicEffect newPtr = new MosaicEffect();
			// The copy receives the same resource reference, so the resource is shared rather than
			// rebuilt.
			newPtr.SetPluginResource(this.mMosaicEffectResource);
			newPtr.ParamList = this.paramDeepCopy();
			newPtr.Particles.AddRange(this.particlesDeepCopy());
			return newPtr;
		}

		//func_proc/////////////////
		[return : MarshalAs(UnmanagedType.U1)]
        public sealed override bool OnDraw(
            Texture input,
            TargetTexture output,
            DrawSchedule info
            )
		{
			TargetTexture smallScreen;

			//パラメータ補正値取得-------------------
			double dTileSize = ((ParamDouble)this.ParamList[0]).GetValue(info.renderTime);
			// A tile size of 1 or less would not shrink the image, so nothing is drawn and false
			// is returned.
			if(dTileSize <= 1)
				return false;

			int v_small_w,v_small_h;

			//縮小後の解像度
			v_small_w = (int)(output.Width / dTileSize);
			// A 1920x1080 output with a tile size of 30 gives a 64x36 target. The int cast
			// truncates, so 1920/7 becomes 274.
			v_small_h = (int)(output.Height / dTileSize);
			// A tile size larger than the output truncates to 0, which is raised to 1 so the
			// target is never empty.
			if (v_small_w < 1)
			{
				v_small_w = 1;
			}
			if (v_small_h < 1)
			{
				v_small_h = 1;
			}

			//縮小したものを描いとく
			//縮小台紙
			smallScreen = new TargetTexture(
				v_small_w, v_small_h,
                output.actualWidth,output.actualHeight);

			DrawArg smallsizedraw = new DrawArg();
			smallsizedraw.RenderingTarget = smallScreen;
			// Point filtering takes one source pixel per target pixel instead of averaging
			// neighbors.
			smallsizedraw.TextureFilter = TextureFiltering.Point;
			smallsizedraw.Vertex = this.vMosaicKousitu2;
			smallsizedraw.Texture0 = input;
			// The small target is filled before the branch because both paths read it.
			Drawing.Draw(smallsizedraw);

            bool peffectswitch;

			//本体マスクで入力
			peffectswitch = ((ParamCheckBox)this.findParam("EffectPenSwitch")).ValueNotAnimated;
			// Pen mode renders the element body into a scratch texture that serves as the
			// per-pixel mask.
			if (peffectswitch) //[label="パイプ入力なら"];
			{
				//オブジェクト本体をかませるパターン

				//とりあえず、パイプ前画像をレンダリングする
				TargetTexture Zero_pipe_Image = new TargetTexture(
					output.Width,output.Height,
                    output.actualWidth,output.actualHeight,ColorFmt.A8R8G8B8);
				//パイプ前画像のレンダリング
                this.procAndRender(
                    null,
                    Zero_pipe_Image,
                    info,
                    DrawArg.DestColorOp.None);

				//パイプ前画像をマスクにして合成
				DrawArg masmsk = new DrawArg();
				masmsk.RenderingTarget = output;
				masmsk.Vertex = this.vMosaicTileTexCrd;

				masmsk.Texture0 = Zero_pipe_Image; //マスク
				masmsk.Texture1 = input; //処理前
				masmsk.Texture2 = smallScreen; //処理後
                // Unlike the pen switch, this flag is read through GetValue at the current render
                // time.
                if (((ParamCheckBox)this.findParam("InvertMask")).GetValue(info.renderTime))
                {
                    // Both mask shaders come from the shared engine resource, not from this
                    // plugin's resource.
                    masmsk.PixelShader = Engine.resource.invColorMask;
                }
                else
                {
                    masmsk.PixelShader = Engine.resource.colorMask;
                }

				Drawing.Draw(masmsk);
				
				//Zero_pipe_Image開放
				Zero_pipe_Image.Dispose();
			}
			else
			{
				//一周目レンダリングのパターン
				DrawArg draw1nd = new DrawArg();
				draw1nd.RenderingTarget = output;
				// Enlarges the small target over the whole output. The last creation flag of this
				// vertex is true, while the shrinking vertex's is false.
				draw1nd.Vertex = this.vMosaicKousitu3;
				draw1nd.Texture0 = smallScreen;

				Drawing.Draw(draw1nd);
			}

			// Disposed on both paths after the last draw that reads it. It is rebuilt every frame
			// because its size follows the animated tile size.
			smallScreen.Dispose();

            // 画像変えたよの意思表明
			return true;
		}
		
		//SDK_Resource
		//Resource作成
		public sealed override PluginResource CreatePluginResource()
		{
			//Resource作成
			MosaicEffectResource resc = new MosaicEffectResource();

			base.createParticleEffectPluginResource(resc);
			
			return resc;
		}

		//Resourceリセット
		public sealed override void SetPluginResource(PluginResource res)
		{
			// The explicit cast throws InvalidCastException for any other resource type before the
			// field is assigned.
			MosaicEffectResource resc = (MosaicEffectResource)res;
			this.mMosaicEffectResource=resc;

			// set the original function to its base...
			base.SetPluginResource(resc);
			
			return;
		}
		
		//SDK_Instance
		//!!if using 'instance-resource', override "OnCreateInstanceResource()" and "OnClearInstanceResource().
        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			//Instance化
			this.vMosaicTileTexCrd = Drawing.CreateRectVertex(
				3,
				this.SourceElement.Width,
				this.SourceElement.Height,
				true
                );

			this.vMosaicKousitu2 = Drawing.CreateRectVertex(
				VertexTypes.XYZ | VertexTypes.Tex1,
				this.SourceElement.Width,
				this.SourceElement.Height,
				false //倒立しない
                );

			this.vMosaicKousitu3 = Drawing.CreateRectVertex(
				VertexTypes.XYZ | VertexTypes.Tex1,
                this.SourceElement.Width,
                this.SourceElement.Height,
				true //倒立
                );

			// The state is marked as created before the base class builds its own instance
			// resources.
			this.InstanceResourceState = ResourceState.Created;
			base.OnCreateInstanceResource(schd,setting);
		}

		public sealed override void OnClearInstanceResource()
		{
            Vertex da;

            // Each vertex is disposed only if present and then nulled, so a repeated clear skips
            // it.
            da = this.vMosaicKousitu3;
            if (da != null)
			{
                da.Dispose();
                this.vMosaicKousitu3 = null;
			}
            
            da = this.vMosaicKousitu2;
            if (da != null)
            {
                da.Dispose();
                this.vMosaicKousitu2 = null;
            }
            
            da = this.vMosaicTileTexCrd;
            if (da != null)
			{
                da.Dispose();
                this.vMosaicTileTexCrd = null;
			}

			this.InstanceResourceState = ResourceState.None;
			base.OnClearInstanceResource();
		}
		
		//SDK_Icons
		//アイコン作成
		public sealed override System.Windows.UIElement CreateIcon()
		{
            Image image;

            FrameworkElement fram;
            Assembly myAssembly;

            try
            {
                myAssembly = Assembly.GetExecutingAssembly();

                // GetManifestResourceStream returns null for an unknown name, which makes the
                // StreamReader constructor throw into the catch below.
                using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream("Mosaic.xaml"), Encoding.UTF8))
                    fram = (FrameworkElement)XamlReader.Load(sr.BaseStream);

                // Without an element named image, the layout is returned without a bitmap.
                image = (Image)fram.FindName("image");
                if (image != null)
                {
                    BitmapFrame bmp = BitmapFrame.Create(myAssembly.GetManifestResourceStream("Mosaic.png"));
                    image.Source = bmp;
                }
                return fram;
            }
            catch (System.Exception e)
            {
                Debug.Log("Error accessing resources!" + e.Message);
                Debug.DebugAssert(false);
                // The exception is rethrown with its original stack trace after logging and
                // asserting.
                throw;
            }
		}

		//Dispose
		protected  sealed override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			// Both branches pass the flag unchanged to the base class; the vertices are released
			// in OnClearInstanceResource.
			if (disposing)
			{
				try
				{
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
                }
                finally
                {
                    base.Dispose(false);
                }
            }
		}

        //----------------------------------------------------------
    }
}
