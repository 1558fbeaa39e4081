/*
 * Keeps effect particles as fractions of the picture, and on each procAndRender call turns them
 * into a CPU mask of filled circles that is uploaded to a temporary texture and drawn onto the
 * target through the mask shader. The shader lives in a ParticleEffectElementResource that
 * createParticleEffectPluginResource fills and SetPluginResource hands in, while the rectangle
 * vertex belongs to the instance and is made and freed by the instance-resource callbacks.
 * deepCopy and writeOptionalData carry the particle list along, and the two subclasses differ in
 * whether initialize adds pen checkboxes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace melvimex
{
	/// <summary>
	/// 粒子: ペンで絵の上に塗った一点。X, Y は絵の幅・高さに対する割合、Radius は絵の高さに対する割合
	/// </summary>
	public sealed class C_Particle
	{
		public double X;
		public double Y;
		public double Radius;

		public C_Particle(double x, double y, double radius)
		{
			this.X = x;
			this.Y = y;
			this.Radius = radius;
		}
	}

	/// <summary>
	/// 力場。IForceFieldCommand が処理する対象
	/// </summary>
	public sealed class C_ForceField
	{
	}

	/// <summary>
	/// 粒子エフェクトのプラグインリソース。粒子をマスクとして描くシェーダを持つ
	/// </summary>
	public class ParticleEffectElementResource : PluginResource
	{
		/// <summary>粒子の覆うところを白く、ほかを黒くする</summary>
		public PixelShader maskShader;

		public override void Dispose()
		{
			// Only the mask shader is released, and a null one is skipped.
			if (this.maskShader != null) this.maskShader.Dispose();
		}
	}

	/// <summary>
	/// ペンで塗った範囲(粒子)を持つエフェクトの基底
	/// </summary>
	public abstract class ParticleEffectElement : EffectElement
	{
		private List<C_Particle> particles = new List<C_Particle>();
		private ParticleEffectElementResource particleResource;
		/// <summary>要素の大きさの矩形</summary>
		protected Vertex rectVertex;

		/// <summary>ペンで塗った範囲</summary>
		public List<C_Particle> Particles
		{
			get { return this.particles; }
		}

		/// <summary>元の頂点を持たず、粒子は複製した複製を作る</summary>
		public override object deepCopy()
		{
			ParticleEffectElement copy = (ParticleEffectElement)base.deepCopy();
			// The copy must not hold the original's vertex, since OnClearInstanceResource on
			// either one would dispose it for both; the copy builds its own in
			// OnCreateInstanceResource.
			copy.rectVertex = null;
			copy.particles = this.particlesDeepCopy();
			return copy;
		}

		/// <summary>粒子(ペンで塗った範囲)の複製。deepCopy で新しく作った複製に渡す</summary>
		protected List<C_Particle> particlesDeepCopy()
		{
			// New particle objects, so changing a copy's particles leaves the original's in place.
			return this.particles.ConvertAll(p => new C_Particle(p.X, p.Y, p.Radius));
		}

		/// <summary>派生クラスのリソースに粒子の描画に使うものを作る</summary>
		protected void createParticleEffectPluginResource(ParticleEffectElementResource res)
		{
			// The shader samples the texture and copies its alpha into every channel, so a covered
			// mask pixel draws opaque white and an uncovered one draws all zero.
			res.maskShader = new PixelShader(
				"ps_1_4\n" +
				"texld r0, t0\n" +
				"mov r0, r0.a\n");
		}

		public override void SetPluginResource(PluginResource res)
		{
			// The cast throws InvalidCastException if the resource is of another type.
			this.particleResource = (ParticleEffectElementResource)res;
		}

		public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			this.rectVertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, this.SourceElement.Width, this.SourceElement.Height);
			this.InstanceResourceState = ResourceState.Created;
		}

		public override void OnClearInstanceResource()
		{
			if (this.rectVertex != null) { this.rectVertex.Dispose(); this.rectVertex = null; }
			this.InstanceResourceState = ResourceState.None;
		}

		/// <summary>
		/// command があれば粒子を処理させ、粒子の範囲を白いマスクとして target に destColorOp で描く
		/// </summary>
		protected unsafe void procAndRender(I_ParticleCommand command, TargetTexture target, DrawSchedule schedule, DrawArg.DestColorOp destColorOp)
		{
			int w = target.Width, h = target.Height;
			// The mask starts all zero, so uncovered pixels stay transparent black.
			uint[] mask = new uint[w * h];
			foreach (C_Particle p in this.particles)
			{
				// Proc receives the stored particle itself, so any change it makes persists into
				// later frames and into saving.
				if (command != null) command.Proc(p, schedule);
				// The radius is scaled by the height on both axes so circles stay round in pixels.
				// Example: on a 200 by 100 target, particle (0.5, 0.5, 0.1) has centre (100, 50)
				// and r = 10, so rows 40 to 60 and columns 90 to 110 are tested.
				double cx = p.X * w, cy = p.Y * h, r = p.Radius * h;
				for (int y = Math.Max(0, (int)(cy - r)); y < Math.Min(h, (int)(cy + r) + 1); y++)
				{
					for (int x = Math.Max(0, (int)(cx - r)); x < Math.Min(w, (int)(cx + r) + 1); x++)
					{
						// Distances are measured from pixel centres, hence the half-pixel offset.
						double dx = x + 0.5 - cx, dy = y + 0.5 - cy;
						if (dx * dx + dy * dy <= r * r) mask[y * w + x] = 0xFFFFFFFF;
					}
				}
			}
			using (DynamicTexture tex = new DynamicTexture(w, h, ColorFmt.A8R8G8B8))
			{
				// The array is pinned for the copy, and each row is w * 4 bytes.
				fixed (uint* pixels = mask) tex.Transfer(pixels, w * 4, h);
				DrawArg arg = new DrawArg();
				arg.RenderingTarget = target;
				// Keeps what the target already holds so destColorOp can combine the mask with it.
				arg.notClearRenderTarget = true;
				arg.Vertex = this.rectVertex;
				arg.Texture0 = tex;
				arg.PixelShader = this.particleResource.maskShader;
				arg.destColorOp = destColorOp;
				Drawing.Draw(arg);
			}
		}

		/// <summary>粒子を書き出す</summary>
		protected override void writeOptionalData(ProjectWriter writer)
		{
			writer.beginNode("Particles");
			foreach (C_Particle p in this.particles)
			{
				writer.beginNode("Particle");
				writer.writeAttribute("X", p.X.ToString("R", CultureInfo.InvariantCulture));
				writer.writeAttribute("Y", p.Y.ToString("R", CultureInfo.InvariantCulture));
				writer.writeAttribute("Radius", p.Radius.ToString("R", CultureInfo.InvariantCulture));
				writer.endNode();
			}
			writer.endNode();
		}
	}

	/// <summary>
	/// ペンで塗った範囲にだけ掛けられるエフェクトの基底。ペンのチェックボックスを持つ
	/// </summary>
	public abstract class CustomParticleEffectElement : ParticleEffectElement
	{
		public const string MaskCheckBoxCharCode = "InvertMask";
		public const string ClippingPenCharCode = "DravoNia.Clipping";
		public const string BlindPenCharCode = "DravoNia.Blind";

		/// <summary>ペンで塗った範囲にだけ掛けるか</summary>
		protected ParamCheckBox paramEffectPenSwitch;

		/// <summary>ペンそのものとして働くエフェクトか</summary>
		public bool isPenEffect { get; protected set; }

		/// <summary>エフェクト自身のパラメータの後にペンのチェックボックスを加える</summary>
		protected void initialize()
		{
			// The pen switch goes first and the invert-mask box second, after whatever the
			// subclass has already added; MessageTable.get throws if a text key is missing.
			this.paramEffectPenSwitch = new ParamCheckBox(MessageTable.get("textEffectPenSwitch"), "EffectPenSwitch", false, "");
			this.ParamList.Add(this.paramEffectPenSwitch);
			this.ParamList.Add(new ParamCheckBox(MessageTable.get("textInvertMask"), MaskCheckBoxCharCode, false, ""));
		}
	}

	/// <summary>
	/// 画面全体に掛けるエフェクトの基底。ペンのチェックボックスを持たない
	/// </summary>
	public abstract class SimpleParticleEffectElement : ParticleEffectElement
	{
		/// <summary>エフェクト自身のパラメータで足りるので加えるものはない</summary>
		protected void initialize()
		{
		}
	}
}
