// Stand-in for Direct3D 9 and the engine's drawing layer over it: surfaces and textures.
// Each surface keeps its pixels in memory (one 0xAARRGGBB uint per pixel, row-major); no GPU is used.
using System;

/// <summary>IDirect3DSurface9 の代わり (ポインタとしてのみ使う)</summary>
public struct IDirect3DSurface9 { }
/// <summary>IDirect3DTexture9 の代わり</summary>
public struct IDirect3DTexture9 { }
/// <summary>IDirect3DVertexShader9 の代わり</summary>
public struct IDirect3DVertexShader9 { }

namespace melvimex
{
	/// <summary>画素をメモリに持つ面</summary>
	public abstract class Surface : IDisposable
	{
		public int Width { get; private set; }
		public int Height { get; private set; }
		public ColorFmt Format { get; private set; }
		/// <summary>Width*Height 個の 0xAARRGGBB (メモリ上は BGRA)</summary>
		public uint[] Pixels { get; private set; }

		protected void init(int width, int height, ColorFmt format)
		{
			this.Width = width;
			this.Height = height;
			this.Format = format;
			this.Pixels = new uint[width * height];
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>描画先テクスチャ</summary>
	public class TargetTexture : Texture, IRenderTarget
	{
		public int actualWidth { get; private set; }
		public int actualHeight { get; private set; }
		/// <summary>最後にこのテクスチャへ描いた DrawArg</summary>
		public DrawArg LastDrawArg { get; internal set; }

		public TargetTexture(int width, int height, int actualWidth, int actualHeight)
			: this(width, height, actualWidth, actualHeight, ColorFmt.A8R8G8B8)
		{
		}

		public TargetTexture(int width, int height, int actualWidth, int actualHeight, ColorFmt format)
		{
			this.init(width, height, format);
			this.actualWidth = actualWidth;
			this.actualHeight = actualHeight;
		}

		/// <summary>
		/// This stub creates no Direct3D 9 texture and always returns null, where a Direct3D 9
		/// texture object would give a non-null IDirect3DTexture9 pointer.
		/// </summary>
		public override unsafe IDirect3DTexture9* D3D9_GetTexture() { return null; }
		public unsafe IDirect3DSurface9* D3D9_GetSurface() { return null; }
		/// <summary>
		/// Always IntPtr.Zero here, since no Direct3D surface exists.
		/// </summary>
		public IntPtr D3D9_GetSurfaceIntPtr() { return IntPtr.Zero; }

		/// <summary>画素の写しをシステムメモリ面で返す (同じ大きさの cached_surface は使い回す)</summary>
		public SystemMemorySurface GetResultSysSurface(SystemMemorySurface cached_surface, ColorFmt format)
		{
			SystemMemorySurface result = cached_surface;
			if (result == null || result.Width != this.Width || result.Height != this.Height)
				result = new SystemMemorySurface(this.Width, this.Height, format);
			Array.Copy(this.Pixels, result.Pixels, this.Pixels.Length);
			return result;
		}
	}

	/// <summary>CPU から書き換えるテクスチャ</summary>
	public class DynamicTexture : Texture
	{
		public DynamicTexture(int width, int height, ColorFmt format)
		{
			this.init(width, height, format);
		}

		public override unsafe IDirect3DTexture9* D3D9_GetTexture() { return null; }

		/// <summary>pitch バイトずつ height 行の BGRA 画素を写す</summary>
		public unsafe void Transfer(void* pixels, int pitch, int height)
		{
			int w = Math.Min(pitch / 4, this.Width);
			int h = Math.Min(height, this.Height);
			for (int y = 0; y < h; ++y)
			{
				uint* row = (uint*)((byte*)pixels + (long)y * pitch);
				for (int x = 0; x < w; ++x)
					this.Pixels[y * this.Width + x] = row[x];
			}
		}
	}

	/// <summary>変更しないテクスチャ</summary>
	public class StaticTexture : Texture
	{
		public StaticTexture(int width, int height, ColorFmt format)
		{
			this.init(width, height, format);
		}

		public override unsafe IDirect3DTexture9* D3D9_GetTexture() { return null; }
	}

	/// <summary>システムメモリ上の面</summary>
	public class SystemMemorySurface : Surface
	{
		public SystemMemorySurface(int width, int height, ColorFmt format)
		{
			this.init(width, height, format);
		}
	}

	/// <summary>描画先と参照先を交互に入れ替える二枚のテクスチャ</summary>
	public class CycleTarget : IDisposable
	{
		private TargetTexture target;
		private TargetTexture reference;

		public CycleTarget(int width, int height)
		{
			this.target = new TargetTexture(width, height, width, height);
			this.reference = new TargetTexture(width, height, width, height);
		}

		public TargetTexture GetTargetTexture() { return this.target; }
		public TargetTexture GetRefTexture() { return this.reference; }

		public void Cycle()
		{
			TargetTexture t = this.target;
			this.target = this.reference;
			this.reference = t;
		}

		public void Dispose()
		{
			this.target.Dispose();
			this.reference.Dispose();
		}
	}
}
