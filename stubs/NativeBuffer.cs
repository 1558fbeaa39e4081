// Stand-in for C++'s std::vector<sbyte> (NativeBuffer, NativeMethods), through which DigitalInkEffect copies its
// stroke bitmap. Laid out as the original 32-bit build: first element at +12, last at +16, end of storage at +20.
using System;
using System.Runtime.InteropServices;

namespace melvimex
{
	[StructLayout(LayoutKind.Sequential)]
	public struct NativeBuffer
	{
		private int proxy, allocator, reserved;
		public int first, last, end;
	}

	public static unsafe class NativeMethods
	{
		/// <summary>空のバッファを作る (new std::vector)</summary>
		public static NativeBuffer* New()
		{
			NativeBuffer* v = (NativeBuffer*)Marshal.AllocHGlobal(sizeof(NativeBuffer));
			*v = new NativeBuffer();
			return v;
		}

		/// <summary>count 個の value にする (assign)。足りなければ確保し直す</summary>
		public static void Assign(NativeBuffer* v, uint count, sbyte value)
		{
			if ((uint)(v->end - v->first) < count)
			{
				Destroy(v);
				v->first = Marshal.AllocHGlobal((int)count).ToInt32();
				v->end = v->first + (int)count;
			}
			v->last = v->first + (int)count;
			for (sbyte* p = (sbyte*)v->first; p != (sbyte*)v->last; p++) *p = value;
		}

		public static sbyte* ElementAt(NativeBuffer* v, uint index)
		{
			return (sbyte*)v->first + index;
		}

		/// <summary>要素の領域を解放する (デストラクタ)</summary>
		public static void Destroy(NativeBuffer* v)
		{
			if (v->first != 0) Marshal.FreeHGlobal(new IntPtr(v->first));
			v->first = v->last = v->end = 0;
		}

		/// <summary>バッファ自体を解放する (delete)</summary>
		public static void Delete(NativeBuffer* v)
		{
			Marshal.FreeHGlobal((IntPtr)v);
		}

		public static void ThrowOutOfRange()
		{
			throw new ArgumentOutOfRangeException("index", "invalid vector<T> subscript");
		}
	}
}
