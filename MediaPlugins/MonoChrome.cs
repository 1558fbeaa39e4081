/*
 * Blends a frame toward a tinted grayscale using one of three pixel shaders that are built once
 * per plugin resource. CreatePluginResource compiles the shaders into a MonoChromeResource and
 * SetPluginResource stores it. OnCreateInstanceResource builds the rectangle vertex from the
 * source element size, and OnDraw needs both the resource and the vertex before it can draw. Each
 * frame, OnDraw reads the animated intensity and the sepia switch. In pen mode it first renders
 * the element body into a scratch texture that masks the effect; otherwise it processes the whole
 * input. OnClearInstanceResource releases the vertex again.
 */
using System;
using System.Collections.Generic;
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
    //モノクロエフェクト////////////////////////////////////////////////////////////////////////////
    [EffectElementPriority(11.0),
	EffectElementCategory(EffectElementCategoryKey.Effect)]
	public sealed class MonoChrome : CustomParticleEffectElement
	{
		/// <summary>
		/// Shared shader set, assigned through SetPluginResource; deepCopy hands the same object to
		/// each copy.
		/// </summary>
		private MonoChromeResource mMonoChromeResource;
		/// <summary>
		/// Per-instance rectangle vertex that every draw in OnDraw uses; it is built in
		/// OnCreateInstanceResource and disposed and nulled in OnClearInstanceResource.
		/// </summary>
		private Vertex vMonoChromeTexCrd;

		public MonoChrome()
		{
			//プラグイン構造体部分----------------
            // 言語対応
			this.Info.Name = MessageTable.get("textMonoChromeTitle");
            this.Info.Auth = "DravoNia inc.";
			this.Info.DetailInfo = "MonoChrome Effect";
			this.Info.CharCode = "DravoNia.MonoChrome";
			this.Info.MajorVersion = 1;
			this.Info.MinorVersion = 0;
			this.Info.BuildVersion = 0;
            this.Info.GroupName = MessageTable.get("textMenuEffect");

            //パラメータ構造体部分----------------
            ParamDouble Intensity = new ParamDouble(
                                MessageTable.get("textEffectIntensity"),
                                "Intensity",
                                1.0,0.0,1.0);
            // Animation lets the intensity change over time, which is why OnDraw evaluates it at
            // info.renderTime.
            Intensity.AnimationIsEnable = true;
            Intensity.isPercentValue = true;
            // OnDraw reads this parameter by position as ParamList[0], so it must stay the first
            // one added.
            this.ParamList.Add(Intensity);
            
            ParamCheckBox SepiaColor = new ParamCheckBox(
                                MessageTable.get("textSepiaColor"),
								"SepiaColor",
								false,
								"");
            // OnDraw reads this switch by its key, so the key string here must match the findParam
            // lookup there.
            this.ParamList.Add(SepiaColor);

			//初期化--------------------------
			this.initialize();
		}

		private void dispose()
		{
        }
		
		private void fullDispose()
		{
		}
		
		//各関数M--------------------------------------------------------------------
		public sealed override object deepCopy()
		{
			// The constructor builds default parameters for the new instance; they are replaced
			// right below by copies of this instance's parameters.
			MonoChrome newPtr = new MonoChrome();
			// The resource is passed as the same reference, so the copy shares the compiled
			// shaders instead of building its own.
			newPtr.SetPluginResource(this.mMonoChromeResource);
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
			// Holds the share of the original image that remains. Intensity 1.0 gives 0.0 (full
			// effect), 0.25 gives 0.75, and 0 gives 1.0.
			float IntensityRemain = (float)(1.0 - ((ParamDouble)this.ParamList[0]).GetValue(info.renderTime));
			// At a remainder of 1.0 the shader would return the original unchanged, so no draw is
			// issued and false reports that output was not written.
			if (IntensityRemain >= 1.0f)
			{
				return false;
			}

			bool peffectswitch;
			bool InvertMask;
			// Both switches are looked up by key rather than by position; the casts throw
			// InvalidCastException if the parameter found has another type.
			peffectswitch = ((ParamCheckBox)this.findParam("EffectPenSwitch")).ValueNotAnimated;
			InvertMask = ((ParamCheckBox)this.findParam("InvertMask")).ValueNotAnimated;

			System.Windows.Media.Color sepiaColor = new System.Windows.Media.Color();
			// White multiplies the gray by 1.0 and leaves it plain. Sepia scales the channels by
			// 240/255≈0.94, 200/255≈0.78 and 145/255≈0.57.
			if(((ParamCheckBox)this.findParam("SepiaColor")).ValueNotAnimated)
				sepiaColor = System.Windows.Media.Color.FromRgb(240,200,145);
			else
				sepiaColor = System.Windows.Media.Color.FromRgb(255,255,255);

			// Pen mode renders the element body into a full-size scratch texture, which then
			// limits where the effect shows.
			if (peffectswitch) //[label="パイプ入力なら"];
			{
				//オブジェクト本体をかませるパターン
				// とりあえず、パイプ前画像をレンダリングする
				TargetTexture Zero_pipe_Image = new TargetTexture(
					output.Width,output.Height,
					output.actualWidth,output.actualHeight,ColorFmt.A8R8G8B8);
				//パイプ前画像のレンダリング
				procAndRender(
					null,
					Zero_pipe_Image,
					info,
					DrawArg.DestColorOp.None);

				//モノクロをかける
				DrawArg dc = new DrawArg();

				// Both mask shaders read the mask's red channel m. monoWithMask outputs
				// (1-m)*original + m*effect, so the effect appears where the mask is bright.
				// monoWithInvMask outputs m*original + (1-m)*effect, so the effect appears where
				// the mask is dark.
				if (InvertMask)
				{
					dc.PixelShader = this.mMonoChromeResource.monoWithInvMask;
				}
				else
				{
					dc.PixelShader = this.mMonoChromeResource.monoWithMask;
				}
				dc.Vertex = this.vMonoChromeTexCrd;

				dc.RenderingTarget = output;
				dc.Texture0 = input;
				dc.Texture1 = Zero_pipe_Image;

				List<Vector4> listMono = new List<Vector4>();
				// The list is attached first and filled afterwards; its three entries are the
				// values the shaders read as c0, c1 and c2, in that order.
				dc.PixelShaderConstant = listMono;

				// Per-channel weights that are multiplied into R, G and B and summed into one gray
				// value; the shader does not read the fourth component.
				listMono.Add(new Vector4(1.0f/1.5f,0.38333333f,0.35f,1.0f));
				// Tint in the 0 to 1 range, multiplied into all four components of the gray; its
				// alpha of 1.0 keeps the source alpha.
				listMono.Add(new Vector4((float)(sepiaColor.R/255.0),(float)(sepiaColor.G/255.0),(float)(sepiaColor.B/255.0),1.0f));
				// The lrp weight of the original color. Its alpha is 0, so the output alpha comes
				// entirely from the tinted gray, which carries the source alpha.
				listMono.Add(new Vector4(IntensityRemain,IntensityRemain,IntensityRemain,0.0f));

				Drawing.Draw(dc);

				// The scratch texture is created every frame and disposed right after the only
				// draw that samples it.
				Zero_pipe_Image.Dispose();
			}
			else
			{
				//一周目レンダリングのパターン
                DrawArg dc = new DrawArg();

                dc.Vertex = this.vMonoChromeTexCrd;
                dc.RenderingTarget = output;
                dc.Texture0 = input;

				// With no mask, monoWithoutMask blends every pixel of the input.
				dc.PixelShader = this.mMonoChromeResource.monoWithoutMask;

				List<Vector4> listMono = new List<Vector4>();
				dc.PixelShaderConstant = listMono;

				// These are the same three constants as in the pen path, so both lists must change
				// together if the shader inputs change.
				listMono.Add(new Vector4(1.0f/1.5f,0.38333333f,0.35f,1.0f));
				listMono.Add(new Vector4((float)(sepiaColor.R/255.0),(float)(sepiaColor.G/255.0),(float)(sepiaColor.B/255.0),1.0f));
				listMono.Add(new Vector4(IntensityRemain,IntensityRemain,IntensityRemain,0.0f));

				Drawing.Draw(dc);
			}
			// Reports that output was written.
			return true;
		}

		//SDK_Resource
		//Resource作成
		public sealed override PluginResource CreatePluginResource()
		{
			//Resource作成
			MonoChromeResource resc = new MonoChromeResource();

			//shader作成
			string strMonoShaderInCode3 =
				"   ps_2_0                                                   \n"+
				"                                                                                 \n"+
				"                        dcl_2d    s0                                             \n"+
				"                        dcl       t0.xy                                          \n"+
				"                                                                                 \n"+
				"                        texld     r0, t0, s0                                     \n"+
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
				"                        mul     r1.r, r0.r, c0.r                                 \n"+
				"                        mul     r1.g, r0.g, c0.g                                 \n"+
				"                        mul     r1.b, r0.b, c0.b                                 \n"+
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
				"\t\t\t\t\t\tmov\t\tr2, r0\t\t\t\t\t\t\t\t\t\t\t\n"+
				"                        add     r2.r, r1.r, r1.g                                 \n"+
				"                        add     r2.rgb, r2.r, r1.b                                 \n"+
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
				"                        mul     r2, r2, c1                                    \n"+
				"                        lrp     r0, c2, r0, r2                                \n"+
				"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
				"                        mov       oC0, r0                                       \n"+
				"                    "+
				"";

			// The gray value R*c0.r + G*c0.g + B*c0.b is written to all three color channels and
			// multiplied by c1. Then lrp with c2 blends the original with that gray; for example,
			// a remainder of 0.75 keeps 75% of the original color.
			resc.monoWithoutMask = new PixelShader(strMonoShaderInCode3);

			string source =
					"   ps_2_0                                                   \n"+
					"                                                                                 \n"+
					"                        def\t\tc3, 1.0f, 1.0f, 1.0f, 1.0f\t\t\t\t\t\t\t \n"+
					"                                                                                 \n"+
					"                        dcl_2d    s0                                             \n"+
					"                        dcl_2d    s1                                             \n"+
					"                        dcl       t0.xy                                          \n"+
					"                                                                                 \n"+
					"                        texld     r0, t0, s0                                     \n"+
					"                        texld     r3, t0, s1                                     \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        mul     r1.r, r0.r, c0.r                                 \n"+
					"                        mul     r1.g, r0.g, c0.g                                 \n"+
					"                        mul     r1.b, r0.b, c0.b                                 \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"\t\t\t\t\t\tmov\t\tr2, r0\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        add     r2.r, r1.r, r1.g                                 \n"+
					"                        add     r2.rgb, r2.r, r1.b                                 \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        mul     r2, r2, c1                                    \n"+
					"                        lrp     r4, c2, r0, r2                                \n"+
					"\t\t\t\t\t\tsub\t\tr3, c3, r3\t\t\t\t\t\t\t\t\t\t\n"+
					"                        lrp     r0, r3.r, r0, r4                                \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        mov       oC0, r0                                       \n"+
					"                    "+
					"";

			// The def sets c3 to all ones so that sub computes 1 - mask from the s1 sample. The
			// last lrp then weights the original by that inverted red channel and the effect by
			// the mask itself.
			resc.monoWithMask = new PixelShader(source);

			source =
					"   ps_2_0                                                   \n"+
					"                                                                                 \n"+
					"                        dcl_2d    s0                                             \n"+
					"                        dcl_2d    s1                                             \n"+
					"                        dcl       t0.xy                                          \n"+
					"                                                                                 \n"+
					"                        texld     r0, t0, s0                                     \n"+
					"                        texld     r3, t0, s1                                     \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        mul     r1.r, r0.r, c0.r                                 \n"+
					"                        mul     r1.g, r0.g, c0.g                                 \n"+
					"                        mul     r1.b, r0.b, c0.b                                 \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"\t\t\t\t\t\tmov\t\tr2, r0\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        add     r2.r, r1.r, r1.g                                 \n"+
					"                        add     r2.rgb, r2.r, r1.b                                 \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        mul     r2, r2, c1                                    \n"+
					"                        lrp     r4, c2, r0, r2                                \n"+
					"                        lrp     r0, r3.r, r0, r4                                \n"+
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
					"                        mov       oC0, r0                                       \n"+
					"                    "+
					"";

			// This source differs from the previous one only in having no sub step, so the mask's
			// red channel is used as is and the effect appears where the mask is dark.
			resc.monoWithInvMask = new PixelShader(source);


			// Lets the base class add its particle-effect state to the same resource object before
			// it is returned.
			base.createParticleEffectPluginResource(resc);

			return resc;
		}

		//Resourceリセット
		public sealed override void SetPluginResource(PluginResource res)
		{
			// The explicit cast throws InvalidCastException for any other resource type before the
			// field is changed.
			MonoChromeResource resc = (MonoChromeResource)res;
			this.mMonoChromeResource = resc;

			// set the original function to its base...
			base.SetPluginResource(resc);

			return;
		}

		//SDK_Instance
		//!!if using 'instance-resource', override "OnCreateInstanceResource()" and "OnClearInstanceResource().
		public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			//Instance化
			this.vMonoChromeTexCrd = Drawing.CreateRectVertex(
				VertexTypes.XYZ | VertexTypes.Tex1,
				this.SourceElement.Width,
				this.SourceElement.Height,
				true
				);

			// The state is marked as created before the base class builds its own instance
			// resources.
			this.InstanceResourceState = ResourceState.Created;
			base.OnCreateInstanceResource(schd,setting);
		}

		public sealed override void OnClearInstanceResource()
		{
			Vertex da;

			da = this.vMonoChromeTexCrd;
			// The vertex is disposed only if present and then nulled, so a second call skips the
			// dispose.
			if (da != null)
			{
				da.Dispose();
				this.vMonoChromeTexCrd = null;
			}
			
			// Reset before the base class clears its own state, mirroring the order used on
			// creation.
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
                // StreamReader constructor throw into the catch below. The using block closes the
                // stream once XamlReader has loaded the whole tree.
                using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream("MonoChrome.xaml"), Encoding.UTF8))
                    fram = (FrameworkElement)XamlReader.Load(sr.BaseStream);

                // If the layout has no element named image, the XAML is returned without a bitmap.
                image = (Image)fram.FindName("image");
                if (image != null)
                {
                    BitmapFrame bmp = BitmapFrame.Create(myAssembly.GetManifestResourceStream("MonoChrome.png"));
                    image.Source = bmp;
                }
                return fram;
            }
            catch (System.Exception e)
            {
                Debug.Log("Error accessing resources!" + e.Message);
                Debug.DebugAssert(false);
                // The failure is logged and asserted, then rethrown with its original stack trace,
                // so callers still receive the exception.
                throw;
            }
		}
		
		
		/// <summary>
		/// Both branches pass the flag unchanged to the base class. The vertex is released in
		/// OnClearInstanceResource, not here.
		/// </summary>
		protected sealed override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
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

    }
}
