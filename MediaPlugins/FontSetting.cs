/*
 * Holds a System.Drawing font and two native buffers allocated in the constructor. Between Begin
 * and End it also holds a GDI font handle selected into a device context. Set must be called
 * before Begin, GetHeight or op_Assign can use the font, and End restores what Begin replaced.
 * Dispose(true) frees the buffers and the managed font, while the finalizer path frees only the
 * buffers.
 */
using System;
using System.Windows;
using melvimex;

namespace MediaPlugins
{
	/// <summary>
	/// 文字描画を管理するクラス
	/// </summary>
	public class FontSetting : IDisposable
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public unsafe FontSetting()
		{
			is_begin = false;
			font = null;
			// Both buffers live as long as the object and are freed when it is disposed or
			// finalized. No font exists yet, so Set is needed first.
			glyph_bitmap = (sbyte*)MyAllocHandle.alloc(1048576u);
			d3d_bitmap = (uint*)MyAllocHandle.alloc(4194304u);
		}

		/// <summary>
		/// フォントを監理する
		/// </summary>
		protected System.Drawing.Font font;
		protected float size;
		protected string name;

		protected bool is_begin;
		protected unsafe Hdc* hdc;
		protected unsafe void* old_font;
		protected unsafe void* hfont;
		protected unsafe sbyte* glyph_bitmap;
		protected unsafe uint* d3d_bitmap;

		/// <summary>
		/// Pairs a texture with a vertex; the constructor starts pitch at 0.
		/// </summary>
		public struct DrawResource
		{
			public DrawResource(Texture t_, Vertex v_)
			{
				tex = t_;
				vtx = v_;
				pitch = 0;
			}

			public Texture tex;
			public Vertex vtx;
			public int pitch;
		}


		~FontSetting()
		{
			Dispose(false);
		}

		unsafe void finalizer_proc()
		{
			MyAllocHandle.free(d3d_bitmap);
			MyAllocHandle.free(glyph_bitmap);
		}

		unsafe void disposeProc()
		{
			MyAllocHandle.free(d3d_bitmap);
			MyAllocHandle.free(glyph_bitmap);
		}

		/// <summary>
		/// フォントを指定する
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool Set(string name_, float size_)
		{
			// Any earlier font is disposed before the new one replaces it, so repeated calls do
			// not pile up fonts.
			if (font != null)
			{
				font.Dispose();
				font = null;
			}
			font = new System.Drawing.Font(name_, size_);
			name = String.Copy(name_);
			size = size_;
			return true;
		}

		/// <summary>
		/// デバイスコンテキストを確立する。
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool Begin()
		{
			// Fails when Set was never called. Otherwise it keeps the object previously selected
			// into the device context so End can put it back.
			if (null == font) return false;
			hdc = Module1.GetDC(0);
			hfont = font.ToHfont().ToPointer();
			old_font = Module1.SelectObject(hdc, hfont);
			is_begin = true;
			return true;
		}

		/// <summary>
		/// デバイスコンテキストを開放する。
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public unsafe bool End()
		{
			// Returns false unless Begin succeeded. Otherwise it restores the previous font,
			// deletes the handle Begin created and clears the flag.
			if (!is_begin) return false;
			Module1.SelectObject(hdc, old_font);
			Module1.DeleteObject(hfont);
			hfont = null;
			is_begin = false;
			return true;
		}

		/// <summary>
		/// 有効ならば真を返す。
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool IsValid()
		{
			return is_begin;
		}


		/// <summary>
		/// フォントの高さをピクセル単位で返す
		/// </summary>
		public float GetHeight([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)] System.Char code_)
		{
			// code_ is not used. The result is System.Drawing's line spacing for the font, so Set
			// must have been called.
			return font.GetHeight();
		}


		/// <summary>
		/// 現在のフォント情報を返す
		/// </summary>
		public float GetSize()
		{
			return size;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public virtual unsafe FontSetting op_Assign(FontSetting f_)
		{
			System.Drawing.Font old_font_object = font;
			// The clone is made before the old font is disposed, so assigning an object to itself
			// still leaves a valid font.
			font = (System.Drawing.Font)f_.font.Clone();
			if (old_font_object != null) old_font_object.Dispose();
			name = f_.name;
			size = f_.size;
			is_begin = f_.is_begin;
			hdc = f_.hdc;
			old_font = f_.old_font;
			return this;
		}

		[System.Runtime.CompilerServices.SpecialName]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool op_Inequality(FontSetting f_)
		{
			return !op_Equality(f_);
		}

		[System.Runtime.CompilerServices.SpecialName]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool op_Equality(FontSetting f_)
		{
			// False when this object has no font; otherwise Font.Equals compares the two fonts'
			// attributes rather than their identity.
			return null != font && font.Equals(f_.font);
		}


		protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			// Disposing frees both buffers, nulls the pointers and disposes the managed font. The
			// finalizer path only frees the buffers and leaves managed objects alone.
			if (disposing)
			{
				MyAllocHandle.free(d3d_bitmap);
				MyAllocHandle.free(glyph_bitmap);
				d3d_bitmap = null;
				glyph_bitmap = null;
				if (font != null)
				{
					font.Dispose();
					font = null;
				}
			}
			else
			{
				finalizer_proc();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Keeps the finalizer from calling Dispose(false) and freeing the buffers a second
			// time.
			GC.SuppressFinalize(this);
		}
	}
}
