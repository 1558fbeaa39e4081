/*
 * Holds the GPU objects shared by SourceCaptor instances: a pixel shader that turns packed YUY2
 * frames into RGB, and a one-pixel opaque mask texture. In the shader, t0.x times the texel width
 * in c0.x has a fractional part below one half for the first pixel of a texel and at least one
 * half for the second. cmp uses that to pick Y0 or Y1, chroma comes from the shared U and V
 * channels, and alpha is forced to 1. For a 640-pixel line, c0.x is 320; t0.x = 0.5 gives 160.0,
 * fraction 0, so Y0 is used.
 */
using System;
using melvimex;

namespace MediaPlugins
{
    /// <summary>
    /// SourceCaptor が共有するリソース
    /// </summary>
    public sealed class SourceCaptorResource : PluginResource
    {
        /// <summary>
        /// YUY2 を 2画素1テクセル(b=Y0, g=U, r=Y1, a=V)の A8R8G8B8 として読み、RGB に変換する(BT.601)。
        /// c0.x にテクスチャの幅(テクセル数)を与える
        /// </summary>
        private const string YUY2ToRGB =
            "ps_2_0\n" +
            "def c1, 0.5, -0.0625, -0.5, 1.0\n" +
            "def c2, 1.164383, 1.596027, -0.812968, -0.391762\n" +
            "def c3, 2.017232, 0.0, 0.0, 0.0\n" +
            "dcl t0.xy\n" +
            "dcl_2d s0\n" +
            "texld r0, t0, s0\n" +
            "mul r1.x, t0.x, c0.x\n" +
            "frc r1.x, r1.x\n" +
            "add r1.x, r1.x, -c1.x\n" +
            "cmp r2.x, r1.x, r0.x, r0.z\n" +    // 奇数画素は Y1、偶数画素は Y0
            "add r2.x, r2.x, c1.y\n" +
            "mul r2.x, r2.x, c2.x\n" +
            "add r3.x, r0.y, c1.z\n" +          // U - 0.5
            "add r3.y, r0.w, c1.z\n" +          // V - 0.5
            "mad r4.x, r3.y, c2.y, r2.x\n" +
            "mad r4.y, r3.y, c2.z, r2.x\n" +
            "mad r4.y, r3.x, c2.w, r4.y\n" +
            "mad r4.z, r3.x, c3.x, r2.x\n" +
            "mov r4.w, c1.w\n" +
            "mov oC0, r4\n";

        /// <summary>YUY2 から RGB への変換シェーダ</summary>
        public PixelShader YUY2ToRGBPixelShader;
        /// <summary>マスクを使わないときの透過情報(すべて不透明)</summary>
        public StaticTexture MaskTexture;

        public SourceCaptorResource()
            : base()
        {
            YUY2ToRGBPixelShader = new PixelShader(YUY2ToRGB);
            MaskTexture = new StaticTexture(1, 1, ColorFmt.A8R8G8B8);
            // Every channel of the single pixel is at full value, so sampling the mask anywhere
            // gives opaque white.
            MaskTexture.Pixels[0] = 0xFFFFFFFF;
        }

        public sealed override void Dispose()
        {
            // Disposes the two objects the constructor created; the base Dispose is not called
            // here.
            YUY2ToRGBPixelShader.Dispose();
            MaskTexture.Dispose();
        }
    }
}
