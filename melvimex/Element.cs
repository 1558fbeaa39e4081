/*
 * Supplies the base of all elements: the ElementInfo description, the ordered parameter list and
 * the instance resource state. Subclasses create and clear their resources through
 * OnCreateInstanceResource and OnClearInstanceResource. Readiness to draw is judged by whether
 * InstanceResourceState has reached Created. deepCopy clones the element with its own parameter
 * copies and its state reset to None, leaving resource creation to the copy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// 要素の情報
	/// </summary>
	public class ElementInfo
	{
		public string Name { get; set; }
		public string Auth { get; set; }
		public string DetailInfo { get; set; }
		public string CharCode { get; set; }
		public int MajorVersion { get; set; }
		public int MinorVersion { get; set; }
		public int BuildVersion { get; set; }
		public string GroupName { get; set; }
	}

	/// <summary>
	/// すべての要素の基底
	/// </summary>
	public abstract class Element : IDeepCopyable, IDisposable
	{
		private readonly ElementInfo info = new ElementInfo();
		private List<IParam> paramList = new List<IParam>();
		/// <summary>
		/// Volatile, so a state written on one thread is read fresh on another instead of from a
		/// cached value.
		/// </summary>
		private volatile ResourceState instanceResourceState = ResourceState.None;

		public ElementInfo Info
		{
			get { return this.info; }
		}

		public List<IParam> ParamList
		{
			get { return this.paramList; }
			// Replaces the list object itself; paramDeepCopy, findParam and writeParamList then
			// work on the new list.
			set { this.paramList = value; }
		}

		public ResourceState InstanceResourceState
		{
			get { return this.instanceResourceState; }
			protected set { this.instanceResourceState = value; }
		}

		/// <summary>パラメータのリストを複製する</summary>
		public List<IParam> paramDeepCopy()
		{
			// Keeps the original order; each item is that parameter's own deepCopy result, cast to
			// IParam.
			List<IParam> result = new List<IParam>(this.paramList.Count);
			foreach (IParam param in this.paramList)
			{
				result.Add((IParam)param.deepCopy());
			}
			return result;
		}

		/// <summary>CharCode でパラメータを探す。なければ null</summary>
		public IParam findParam(string char_code)
		{
			foreach (IParam param in this.paramList)
			{
				// Returns the first match, so a later parameter with the same code is never found;
				// no match gives null.
				if (param.CharCode == char_code) return param;
			}
			return null;
		}

		protected void writeParamList(ProjectWriter writer)
		{
			writer.beginNode("ParamList");
			foreach (IParam param in this.paramList)
			{
				param.save(writer);
			}
			writer.endNode();
		}

		/// <summary>派生クラスに固有のデータを書き出す</summary>
		protected virtual void writeOptionalData(ProjectWriter writer)
		{
		}

		#region インスタンスリソース
		/// <summary>再生区間ならインスタンスリソースを作り、区間外なら解放する</summary>
		public abstract void ControlInstanceResource(DrawSchedule schd, AudioSetting setting);

		public virtual void ClearInstanceResource()
		{
			this.OnClearInstanceResource();
		}

		public abstract void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting);
		public abstract void OnClearInstanceResource();

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isReadyToDraw(DrawSchedule schd)
		{
			return this.isResourceReady(schd);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isResourceReady(DrawSchedule schd)
		{
			// Only Created counts; both Creating and None report not ready.
			return ResourceState.Created == this.InstanceResourceState;
		}

		/// <summary>次の描画の準備(描画の前に呼ばれる)</summary>
		public virtual void onPreDraw(DrawSchedule next_schedule)
		{
		}
		#endregion

		#region プラグインリソース
		public virtual PluginResource CreatePluginResource()
		{
			return null;
		}

		public virtual void SetPluginResource(PluginResource res)
		{
		}
		#endregion

		/// <summary>インスタンスリソースを持たない複製を作る</summary>
		public virtual object deepCopy()
		{
			// MemberwiseClone copies every field shallowly, so the copy shares the same
			// ElementInfo object and any other reference fields; only the state and the parameter
			// list are replaced below.
			Element copy = (Element)this.MemberwiseClone();
			copy.instanceResourceState = ResourceState.None;
			copy.paramList = this.paramDeepCopy();
			return copy;
		}

		/// <summary>プロジェクトに書き出す。書き出すもののない要素は何もしない</summary>
		public virtual void save(ProjectWriter writer)
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			// SuppressFinalize keeps any subclass finalizer from running after Dispose.
			GC.SuppressFinalize(this);
		}
	}
}
