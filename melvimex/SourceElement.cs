/*
 * Base for elements that produce picture and sound; it keeps a size, a play range [InPoint,
 * OutPoint), attached effects and sub-elements. ControlInstanceResource creates or frees instance
 * resources according to the play range, Draw renders through OnDraw and then passes the picture
 * through each effect in order, and renderAudio hands out audio only while resources exist.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// 映像・音声を出す要素の基底。付けられたエフェクトを持つ。
	/// </summary>
	public abstract class SourceElement : Element
	{
		private int width;
		private int height;
		private long inPoint = 0;
		/// <summary>
		/// The default range starts at 0 and never ends.
		/// </summary>
		private long outPoint = long.MaxValue;
		private List<EffectElement> effectList = new List<EffectElement>();
		private List<SourceElement> subElementList = new List<SourceElement>();

		public virtual int Width
		{
			get { return this.width; }
			set { this.width = value; }
		}
		public virtual int Height
		{
			get { return this.height; }
			set { this.height = value; }
		}
		public virtual int previewWidth
		{
			get { return this.Width; }
		}
		public virtual int previewHeight
		{
			get { return this.Height; }
		}

		/// <summary>1フレームの時間 (フレームレートがなければ 0)</summary>
		public virtual long OneFrameTime
		{
			get
			{
				double frame_rate = this.FrameRate;
				// Example: 30 frames per second gives 1e9 / 30 = 33,333,333 ns, and a rate of 0 or
				// below gives 0.
				return (0.0 < frame_rate) ? (long)(1.0E+9 / frame_rate) : 0;
			}
		}
		public abstract double FrameRate { get; }
		public abstract bool hasVisual { [return: MarshalAs(UnmanagedType.U1)] get; }
		public abstract bool hasAudio { [return: MarshalAs(UnmanagedType.U1)] get; }
		public virtual bool isMovieSource
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return false; }
		}
		public virtual bool isTextSource
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return false; }
		}
		public virtual bool hasAnotherViewMode
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return false; }
		}

		#region 再生区間
		public long InPoint
		{
			get { return this.inPoint; }
		}
		public long OutPoint
		{
			get { return this.outPoint; }
		}
		public void setInOutPoint(long in_point, long out_point)
		{
			this.inPoint = in_point;
			this.outPoint = out_point;
		}

		/// <summary>InPoint から OutPoint の手前までが再生区間</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isPlayTime(DrawSchedule schd)
		{
			// The range is half-open, so a render time equal to OutPoint is already outside.
			return this.inPoint <= schd.renderTime && schd.renderTime < this.outPoint;
		}

		/// <summary>スケジュールが再生を始めるメディア上の時間</summary>
		public long getPlayStartTime(DrawSchedule schd)
		{
			// Clamps the render time into the range. Example: with range 1000 to 5000, time 200
			// gives 1000 and time 7000 gives 5000; if InPoint exceeds OutPoint, OutPoint wins.
			return Math.Min(Math.Max(schd.renderTime, this.inPoint), this.outPoint);
		}
		#endregion

		#region エフェクト・下位要素
		/// <summary>エフェクトを付ける(エフェクトの SourceElement はこの要素を指す)</summary>
		public void addEffect(EffectElement effect)
		{
			// The effect is repointed here but not removed from any other element's list.
			effect.SourceElement = this;
			this.effectList.Add(effect);
		}

		protected void writeEffectList(ProjectWriter writer)
		{
			writer.beginNode("EffectList");
			foreach (EffectElement effect in this.effectList)
			{
				effect.save(writer);
			}
			writer.endNode();
		}

		public List<SourceElement> SubElementList
		{
			get { return this.subElementList; }
			set { this.subElementList = value; }
		}

		public List<SourceElement> subElementDeepCopy()
		{
			List<SourceElement> result = new List<SourceElement>(this.subElementList.Count);
			foreach (SourceElement element in this.subElementList)
			{
				// Each sub-element copies itself, so the new list and its elements are separate
				// from this one.
				result.Add((SourceElement)element.deepCopy());
			}
			return result;
		}
		#endregion

		#region インスタンスリソース・描画
		/// <summary>自身と付いているエフェクトのインスタンスリソースを再生区間に合わせる</summary>
		public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			// Resources are created only from None and freed only from Creating or Created, so
			// repeated calls in the same state do nothing; the attached effects then get the same
			// call whether or not this element plays.
			if (this.isPlayTime(schd)) {
				if (ResourceState.None == this.InstanceResourceState) {
					this.OnCreateInstanceResource(schd, setting);
				}
			} else {
				if (ResourceState.Creating == this.InstanceResourceState || ResourceState.Created == this.InstanceResourceState) {
					this.OnClearInstanceResource();
				}
			}
			foreach (EffectElement effect in this.effectList)
			{
				effect.ControlInstanceResource(schd, setting);
			}
		}

		public abstract void OnDraw(TargetTexture output, DrawSchedule info);

		/// <summary>
		/// 出力先に描画し、付いているエフェクトを順にかける(前の結果を入力にする)
		/// </summary>
		public virtual void Draw(CycleTarget output, DrawSchedule info)
		{
			this.OnDraw(output.GetTargetTexture(), info);
			foreach (EffectElement effect in this.effectList)
			{
				// After Cycle, the effect reads the previous output through GetRefTexture and
				// writes to the new target; on a false return, a second Cycle moves the target on
				// again.
				output.Cycle();
				if (!effect.Draw(output.GetRefTexture(), output.GetTargetTexture(), info))
				{
					output.Cycle();
				}
			}
		}

		public abstract AudioPacket onRenderAudio(DrawSchedule info);

		/// <summary>インスタンスリソースがなければ null、あれば onRenderAudio の結果</summary>
		public virtual AudioPacket renderAudio(DrawSchedule info)
		{
			// onRenderAudio is called only while instance resources exist, so an element whose
			// resources were cleared returns null.
			if (ResourceState.None == this.InstanceResourceState) return null;
			return this.onRenderAudio(info);
		}
		#endregion
	}
}
