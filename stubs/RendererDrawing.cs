// Stand-in for Direct3D 9 and the engine's drawing layer over it: vertices and the draw call.
// Draw runs no shader: it keeps the DrawArg on its target and copies Texture0's pixels there.
using System;
using System.Collections.Generic;

namespace melvimex
{
	/// <summary>頂点の種類 (XYZ | Tex1 == 1、テクスチャ座標の組数が下位に入る)</summary>
	public static class VertexTypes
	{
		public const int XYZ = 0;
		public const int Tex1 = 1;
	}

	/// <summary>矩形の頂点バッファ</summary>
	public class Vertex : IDisposable
	{
		public readonly int Type;
		public readonly int Width;
		public readonly int Height;
		public readonly bool Flip;

		public Vertex(int type, int width, int height, bool flip)
		{
			this.Type = type;
			this.Width = width;
			this.Height = height;
			this.Flip = flip;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>描画に付けるエフェクト</summary>
	public class DrawingEffect
	{
	}

	/// <summary>描画装置の能力</summary>
	public static class DrawingCaps
	{
		public static bool canUseYUY2Texture() { return false; }
	}

	/// <summary>描画</summary>
	public static class Drawing
	{
		/// <summary>arg を描画先に記録し、Texture0 の画素を描画先の大きさへ最近傍で写す</summary>
		public static void Draw(DrawArg arg)
		{
			TargetTexture target = arg.RenderingTarget as TargetTexture;
			if (target == null)
				return;
			target.LastDrawArg = arg;
			Texture src = arg.Texture0;
			if (src == null)
			{
				if (!arg.notClearRenderTarget)
					Array.Clear(target.Pixels, 0, target.Pixels.Length);
				return;
			}
			for (int y = 0; y < target.Height; ++y)
				for (int x = 0; x < target.Width; ++x)
					target.Pixels[y * target.Width + x] =
						src.Pixels[(y * src.Height / target.Height) * src.Width + x * src.Width / target.Width];
		}

		public static Vertex CreateRectVertex(int type, int width, int height)
		{
			return CreateRectVertex(type, width, height, false);
		}

		public static Vertex CreateRectVertex(int type, int width, int height, bool flip)
		{
			return new Vertex(type, width, height, flip);
		}

		/// <summary>描画先の中心を原点とし、描画先の画素座標を -1..1 へ写す行列</summary>
		public static Matrix44 getTargetCenterViewProjectionMatrix(IRenderTarget target)
		{
			Matrix44 m = new Matrix44();
			m.M11 = 2.0f / target.Width;
			m.M22 = 2.0f / target.Height;
			return m;
		}

		/// <summary>行列を転置して 4 レジスタ分 constants の末尾に足す (m4x4 命令の形)</summary>
		public static void MatrixToVertexShaderConstant(List<Vector4> constants, Matrix44 m)
		{
			constants.Add(new Vector4(m.M11, m.M21, m.M31, m.M41));
			constants.Add(new Vector4(m.M12, m.M22, m.M32, m.M42));
			constants.Add(new Vector4(m.M13, m.M23, m.M33, m.M43));
			constants.Add(new Vector4(m.M14, m.M24, m.M34, m.M44));
		}
	}
}
