/*
 * Declares class attributes that give effect types a priority and a category, the category record
 * itself, and the abstract base class for effects attached to a source element. The category
 * attribute fetches its category from EffectElementCategoryContainer when the attribute is
 * constructed. An effect's resources follow its SourceElement's play time: ControlInstanceResource
 * creates them when the source enters play time and clears them when it leaves. Draw skips OnDraw
 * while the resource state is None.
 */
using System;
using System.Runtime.InteropServices;

namespace melvimex {
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class EffectElementPriorityAttribute : System.Attribute {
		private readonly double priority;
		public EffectElementPriorityAttribute(double priority) {
			this.priority = priority;
		}
		public double Priority {
			get { return this.priority; }
		}
	}

	public sealed class EffectElementCategory {
		private readonly EffectElementCategoryKey key;
		private readonly String name;
		private readonly double priority;
		public EffectElementCategory(EffectElementCategoryKey key, String name, double priority) {
			this.key = key;
			this.name = name;
			this.priority = priority;
		}
		public EffectElementCategoryKey Key {
			get { return this.key; }
		}
		public String Name {
			get { return this.name; }
		}
		public double Priority {
			get { return this.priority; }
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class EffectElementCategoryAttribute : System.Attribute {
		private readonly EffectElementCategory category;
		public EffectElementCategoryAttribute(EffectElementCategoryKey category_key) {
			this.category = EffectElementCategoryContainer.of(category_key);
		}
		public EffectElementCategory Category {
			get { return this.category; }
		}
	}


	///////////////////////////////////////////////////// 抽象関数.
	public abstract class EffectElement : Element {
		/// <summary>
		/// Must be set before ControlInstanceResource or isResourceReady runs, since both call
		/// isPlayTime on it.
		/// </summary>
		private SourceElement srcElem=null;

		public SourceElement SourceElement {
			get { return this.srcElem; }
			set { this.srcElem = value; }
		}


		/// <summary>
		/// InstanceResourceState が ResourceState.None なら false を返す。
		/// それ以外の場合は OnDraw を呼び出し、その結果を返す。
		/// </summary>
		/// <param name="output">出力先</param>
		/// <param name="info"></param>
		/// <returns>描画したか</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Draw(Texture input, TargetTexture output, DrawSchedule info) {
			// Returns false without drawing while no resources exist; the Creating and Created
			// states both go on to OnDraw.
			if (this.InstanceResourceState == ResourceState.None) return false;
			return this.OnDraw(input, output, info);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool OnDraw(Texture input, TargetTexture output, DrawSchedule info);

		/// <summary>エフェクトのアイコンを作る</summary>
		public virtual System.Windows.UIElement CreateIcon() {
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isReadyToDraw(DrawSchedule schd)
		{
			// isResourceReady と一緒
			return this.isResourceReady(schd);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isResourceReady(DrawSchedule schd)
		{
			// Outside play time the effect counts as ready even without resources, so it does not
			// hold back frames where it has nothing to draw.
			if (this.srcElem.isPlayTime(schd)) {
				if (ResourceState.Created != this.InstanceResourceState) return false;
			}
			return true;
		}

		public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			Debug.Assert(this.srcElem != null);

			if (this.srcElem.isPlayTime(schd)) {
				if (ResourceState.None == this.InstanceResourceState) {
					this.OnCreateInstanceResource(schd, setting);
				}
			} else {
				// Clears only from Creating or Created, since the None state has nothing to clear.
				if (ResourceState.Creating == this.InstanceResourceState || ResourceState.Created == this.InstanceResourceState) {
					this.OnClearInstanceResource();
				}
			}
		}

		public override void ClearInstanceResource()
		{
			this.OnClearInstanceResource();
		}

		public override void save(ProjectWriter writer) {
			writer.beginNode("Effect");
			writer.writeAttribute("Name", this.Info.Name);
			writer.writeAttribute("CharCode", this.Info.CharCode);
			// The version is written as major.minor.build, for example 1.2.0.
			writer.writeAttribute("Version", String.Format("{0}.{1}.{2}", this.Info.MajorVersion, this.Info.MinorVersion, this.Info.BuildVersion));
			this.writeParamList(writer);
			this.writeOptionalData(writer);
			writer.endNode();
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			if (disposing) {
				try { } finally { base.Dispose(true); }
			} else {
				try { } finally { base.Dispose(false); }
			}
		}
	}
}
