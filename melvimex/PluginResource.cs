using System;

namespace melvimex
{
	/// <summary>
	/// プラグインが CreatePluginResource で作り、同じ種類の要素で共有するリソースの基底
	/// </summary>
	public abstract class PluginResource : IDisposable
	{
		/// <summary>
		/// Does nothing by default. Subclasses release what they created.
		/// </summary>
		public virtual void Dispose()
		{
		}
	}
}
