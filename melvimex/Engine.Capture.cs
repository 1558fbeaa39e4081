/*
 * Creates a capture graph around a new SourceCaptor, giving the captor its own freshly created
 * plugin resource before the graph is constructed.
 */
using MediaPlugins;

namespace melvimex
{
	public static partial class Engine
	{
		/// <summary>
		/// プラグインリソースを設定した SourceCaptor をキャプチャソースとするキャプチャグラフを作る
		/// </summary>
		public static CaptureGraph CreateCaptureGraph()
		{
			SourceCaptor source = new SourceCaptor();
			source.SetPluginResource(source.CreatePluginResource());
			return new CaptureGraph(source);
		}
	}
}
