using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using MediaPlugins;
using Xunit;

namespace melvimex.Tests
{
	public class EffectResourcesTests
	{
		private sealed class MoveRight : I_ParticleCommand
		{
			public void Proc(C_Particle tgt_, DrawSchedule schedule_) { tgt_.X += 0.5; }
		}

		// CreateIcon を持たないので Mono で読み込める
		private sealed class PenEffect : CustomParticleEffectElement
		{
			public PenEffect()
			{
				this.ParamList.Add(new ParamDouble("Level", "Level", 1, 0, 0));
				this.initialize();
			}
			public override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
			{
				this.procAndRender(new MoveRight(), output, info, DrawArg.DestColorOp.Add);
				return true;
			}
		}

		private static TargetTexture drawOn(ElementTests.TestSource source)
		{
			source.Width = 8;
			source.Height = 8;
			source.ControlInstanceResource(new DrawSchedule(), new AudioSetting());
			CycleTarget cycle = new CycleTarget(8, 8);
			source.Draw(cycle, new DrawSchedule());
			return cycle.GetTargetTexture();
		}

		[Fact]
		public void EveryIconAndShaderFileTheEffectsAskForShipsWithTheAssembly()
		{
			// 試験の実行器は影のコピーから読み込むので、元の場所は CodeBase で見る
			string dir = Path.GetDirectoryName(new Uri(typeof(Engine).Assembly.CodeBase).LocalPath);
			string root = dir;
			while (!File.Exists(Path.Combine(root, "melvimex.csproj"))) root = Path.GetDirectoryName(root);
			string[] names = typeof(Engine).Assembly.GetManifestResourceNames();
			int resources = 0, shaders = 0;
			foreach (string file in Directory.GetFiles(Path.Combine(root, "002_pluginstd"), "*.cs", SearchOption.AllDirectories))
			{
				string text = File.ReadAllText(file);
				foreach (Match m in Regex.Matches(text, "GetManifestResourceStream\\(@?\"([^\"]+)\"\\)"))
				{
					Assert.Contains(m.Groups[1].Value, names);
					resources++;
				}
				foreach (Match m in Regex.Matches(text, @"""plugins\\\\(\w+\.fx)"""))
				{
					Assert.True(File.Exists(Path.Combine(dir, "plugins", m.Groups[1].Value)), m.Groups[1].Value);
					shaders++;
				}
			}
			Assert.True(resources >= 22 && shaders >= 2);
		}

		[Fact]
		public void ParticleEffectPaintsItsParticlesAsAWhiteMask()
		{
			ElementTests.TestSource source = new ElementTests.TestSource();
			ParticleEffect effect = new ParticleEffect();
			ParticleEffectElementResource res = (ParticleEffectElementResource)effect.CreatePluginResource();
			effect.SetPluginResource(res);
			effect.Particles.Add(new C_Particle(0.25, 0.25, 0.125));
			source.addEffect(effect);

			TargetTexture output = drawOn(source);
			Assert.Same(res.maskShader, output.LastDrawArg.PixelShader);
			Assert.Equal(DrawArg.DestColorOp.Alpha, output.LastDrawArg.destColorOp);
			// 中心 (2,2)、半径 1 画素: 画素 (1..2, 1..2) だけが白
			Assert.Equal(4, output.Pixels.Count(p => p == 0xFFFFFFFF));
			Assert.Equal(0xFFFFFFFF, output.Pixels[1 * 8 + 1]);
			Assert.Equal(0xFFFFFFFF, output.Pixels[2 * 8 + 2]);
		}

		[Fact]
		public void PenBoxesFollowTheOwnParamsAndTheCommandMovesParticlesBeforeTheyAreDrawn()
		{
			PenEffect effect = new PenEffect();
			Assert.Equal(new[] { "Level", "EffectPenSwitch", CustomParticleEffectElement.MaskCheckBoxCharCode },
				effect.ParamList.Select(p => p.CharCode));

			effect.SetPluginResource(new ParticleEffect().CreatePluginResource());
			effect.Particles.Add(new C_Particle(0.25, 0.25, 0.125));
			ElementTests.TestSource source = new ElementTests.TestSource();
			source.addEffect(effect);

			TargetTexture output = drawOn(source);
			Assert.Equal(0.75, effect.Particles[0].X);
			Assert.Equal(DrawArg.DestColorOp.Add, output.LastDrawArg.destColorOp);
			Assert.Equal(0xFFFFFFFF, output.Pixels[1 * 8 + 5]);
			Assert.Equal(0u, output.Pixels[1 * 8 + 1]);
		}

		[Fact]
		public void ParticleEffectCopiesAndSavesItsParticles()
		{
			ParticleEffect effect = new ParticleEffect();
			effect.Particles.Add(new C_Particle(0.1 + 0.2, 0.5, 1.0 / 3));
			ParticleEffect copy = (ParticleEffect)effect.deepCopy();
			copy.Particles[0].X = 0;
			Assert.Equal(0.1 + 0.2, effect.Particles[0].X);

			string path = Path.GetTempFileName();
			using (ProjectWriter writer = new ProjectWriter(path)) effect.save(writer);
			using (XmlReader reader = XmlReader.Create(path))
			{
				Assert.True(reader.ReadToFollowing("Particles") && reader.ReadToDescendant("Particle"));
				Assert.Equal(0.1 + 0.2, double.Parse(reader.GetAttribute("X"), CultureInfo.InvariantCulture));
				Assert.Equal(1.0 / 3, double.Parse(reader.GetAttribute("Radius"), CultureInfo.InvariantCulture));
				Assert.False(reader.ReadToNextSibling("Particle"));
			}
			File.Delete(path);
		}
	}
}
