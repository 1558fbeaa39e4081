/*
 * Declares the empty Graph base and a process-wide count of capture graphs that hold instance
 * resources.
 */
namespace melvimex
{
	/// <summary>
	/// タイムラインのレンダリンググラフ。EngineTypes.cs のハンドラの型にだけ現れる。
	/// </summary>
	public abstract class Graph
	{
	}

	/// <summary>
	/// インスタンスリソースを持っているキャプチャグラフの数
	/// </summary>
	public static class CaptureGraphCounter
	{
		private static int count;

		public static int Count
		{
			get { return count; }
		}

		public static void Increment()
		{
			// Interlocked keeps concurrent increments and decrements from losing updates.
			System.Threading.Interlocked.Increment(ref count);
		}

		public static void Decrement()
		{
			System.Threading.Interlocked.Decrement(ref count);
		}
	}
}
