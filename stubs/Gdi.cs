// Stand-in for the Windows GDI device context (Module1.GetDC, SelectObject, DeleteObject, and Hdc): one screen
// device context that remembers the object selected into it, and the objects deleted.
using System.Collections.Generic;
using System.Runtime.InteropServices;

public unsafe struct Hdc
{
	public void* selected;
}

public static unsafe class Module1
{
	private static readonly Hdc* screen;
	private static readonly HashSet<System.IntPtr> deleted = new HashSet<System.IntPtr>();

	static Module1()
	{
		screen = (Hdc*)Marshal.AllocHGlobal(sizeof(Hdc));
		*screen = new Hdc();
	}

	/// <summary>GetDC: 画面のデバイスコンテキスト</summary>
	public static Hdc* GetDC(int hwnd)
	{
		return screen;
	}

	/// <summary>SelectObject: obj を選び、それまで選ばれていたものを返す</summary>
	public static void* SelectObject(Hdc* hdc, void* obj)
	{
		void* old = hdc->selected;
		hdc->selected = obj;
		lock (deleted) deleted.Remove((System.IntPtr)obj);
		return old;
	}

	/// <summary>DeleteObject: 選ばれていない、まだ削除されていないオブジェクトを削除する</summary>
	public static bool DeleteObject(void* obj)
	{
		if (obj == null || obj == screen->selected) return false;
		lock (deleted) return deleted.Add((System.IntPtr)obj);
	}
}
