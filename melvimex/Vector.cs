/*
 * Vector2 is a mutable float pair with an empty Dispose, so it can sit in using blocks; Vector4 is
 * a value struct of four floats for one shader constant register.
 */
using System;

namespace melvimex
{
	/// <summary>
	/// 2 次元ベクトル
	/// </summary>
	public class Vector2 : IDisposable
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// 4 次元ベクトル (シェーダ定数の 1 レジスタ)
	/// </summary>
	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}
	}
}
