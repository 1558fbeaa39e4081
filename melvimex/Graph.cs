namespace melvimex
{
	/// <summary>
	/// タイムラインのレンダリンググラフ。namespace__.cs のハンドラの型にだけ現れる。
	/// </summary>
	public abstract class Graph
	{
	}

	/// <summary>
	/// インスタンスリソースを持っているキャプチャグラフの数
	/// </summary>
	public static class ck
	{
		private static int count;

		public static int Count
		{
			get { return count; }
		}

		public static void awi()
		{
			System.Threading.Interlocked.Increment(ref count);
		}

		public static void awj()
		{
			System.Threading.Interlocked.Decrement(ref count);
		}
	}
}
