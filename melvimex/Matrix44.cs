using System;

namespace melvimex
{
	/// <summary>
	/// 4x4 行列 (行ベクトルに右から掛ける形: p' = p * M、平行移動は M41, M42, M43)
	/// </summary>
	public class Matrix44
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		/// <summary>単位行列を作る</summary>
		public Matrix44()
		{
			this.M11 = this.M22 = this.M33 = this.M44 = 1.0f;
		}

		/// <summary>
		/// center を中心に scale 倍して rotation (ラジアン) 回し、offset だけ動かす 2 次元変換にする。
		/// center が null なら原点、scale が null なら等倍、offset が null なら移動なし。
		/// </summary>
		public void SetTransform2D(Vector2 center, Vector2 scale, float rotation, Vector2 offset)
		{
			float cx = center != null ? center.X : 0.0f;
			float cy = center != null ? center.Y : 0.0f;
			float sx = scale != null ? scale.X : 1.0f;
			float sy = scale != null ? scale.Y : 1.0f;
			float cos = (float)Math.Cos(rotation);
			float sin = (float)Math.Sin(rotation);
			this.M11 = sx * cos; this.M12 = sx * sin; this.M13 = 0.0f; this.M14 = 0.0f;
			this.M21 = -sy * sin; this.M22 = sy * cos; this.M23 = 0.0f; this.M24 = 0.0f;
			this.M31 = 0.0f; this.M32 = 0.0f; this.M33 = 1.0f; this.M34 = 0.0f;
			// The translation keeps center fixed. For example, center (10,10), scale 2 and
			// rotation 0 give M11=2 and M41 = 10 - 20 = -10, so x = 10 maps to 2*10 - 10 = 10.
			this.M41 = cx - (cx * this.M11 + cy * this.M21) + (offset != null ? offset.X : 0.0f);
			this.M42 = cy - (cx * this.M12 + cy * this.M22) + (offset != null ? offset.Y : 0.0f);
			this.M43 = 0.0f; this.M44 = 1.0f;
		}

		/// <summary>a を行ってから b を行う行列 (a * b)</summary>
		public static Matrix44 operator *(Matrix44 a, Matrix44 b)
		{
			// r starts at all zeros, so += builds each dot product. Index i*4+j follows the
			// row-major order of toArray.
			float[] x = a.toArray(), y = b.toArray(), r = new float[16];
			for (int i = 0; i < 4; ++i)
				for (int j = 0; j < 4; ++j)
					for (int k = 0; k < 4; ++k)
						r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
			// The new matrix starts as identity, but every field is overwritten below.
			Matrix44 m = new Matrix44();
			m.M11 = r[0]; m.M12 = r[1]; m.M13 = r[2]; m.M14 = r[3];
			m.M21 = r[4]; m.M22 = r[5]; m.M23 = r[6]; m.M24 = r[7];
			m.M31 = r[8]; m.M32 = r[9]; m.M33 = r[10]; m.M34 = r[11];
			m.M41 = r[12]; m.M42 = r[13]; m.M43 = r[14]; m.M44 = r[15];
			return m;
		}

		private float[] toArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}
	}
}
