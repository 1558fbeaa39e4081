// Stand-in for Direct3D 9 and the engine's drawing layer over it: shaders.
// Shaders keep their source (and the values given to them); none is compiled or run.
using System;
using System.Collections.Generic;
using System.IO;

namespace melvimex
{
	/// <summary>ピクセルシェーダの基底</summary>
	public abstract class PixelShaderBase : IDisposable
	{
		public string Source { get; protected set; }

		public virtual void Dispose()
		{
		}
	}

	/// <summary>アセンブラ記述のピクセルシェーダ</summary>
	public class PixelShader : PixelShaderBase
	{
		public PixelShader(string asm)
		{
			this.Source = asm;
		}
	}

	/// <summary>HLSL エフェクトファイル (.fx) のピクセルシェーダ</summary>
	public class PixelShaderHLSL : PixelShaderBase
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		/// <summary>SetFloat で与えられた値</summary>
		public IDictionary<string, float> Floats { get { return this.floats; } }

		public PixelShaderHLSL(string fxPath)
		{
			this.Source = File.ReadAllText(fxPath.Replace('\\', Path.DirectorySeparatorChar));
		}

		public void SetFloat(string name, float v)
		{
			this.floats[name] = v;
		}
	}

	/// <summary>アセンブラ記述の頂点シェーダ</summary>
	public class VertexShader : IVertexShader, IDisposable
	{
		public string Source { get; private set; }

		public VertexShader(string asm)
		{
			this.Source = asm;
		}

		public unsafe IDirect3DVertexShader9* D3D9_GetVertexShader() { return null; }

		public void Dispose()
		{
		}
	}
}
