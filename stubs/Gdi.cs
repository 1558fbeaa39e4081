// Stand-in for the Windows GDI device context (GetDC, SelectObject as Module1.gh, and Hdc): one screen device
// context that remembers the object selected into it.
using System.Runtime.InteropServices;

public unsafe struct Hdc
{
	public void* selected;
}

public static unsafe class Module1
{
	private static readonly Hdc* screen;

	static Module1()
	{
		screen = (Hdc*)Marshal.AllocHGlobal(sizeof(Hdc));
		*screen = new Hdc();
	}

	/// <summary>GetDC: 画面のデバイスコンテキスト</summary>
	public static Hdc* gh(int hwnd)
	{
		return screen;
	}

	/// <summary>SelectObject: obj を選び、それまで選ばれていたものを返す</summary>
	public static void* gh(Hdc* hdc, void* obj)
	{
		void* old = hdc->selected;
		hdc->selected = obj;
		return old;
	}
}
