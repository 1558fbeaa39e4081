/*
 * TestSource is a minimal SourceElement whose resource hooks only set InstanceResourceState;
 * AudioTests also uses it as a dictionary key. The tests check that a source holds resources only
 * inside its in/out span, and that every MessageTable key named in the sources has text.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace melvimex.Tests
{
	public class ElementTests
	{
		internal sealed class TestSource : SourceElement
		{
			public override long OneFrameTime { get { return 0; } }
			public override double FrameRate { get { return 30; } }
			public override bool hasVisual { get { return true; } }
			public override bool hasAudio { get { return false; } }
			public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { this.InstanceResourceState = ResourceState.Created; }
			public override void OnClearInstanceResource() { this.InstanceResourceState = ResourceState.None; }
			public override void OnDraw(TargetTexture output, DrawSchedule info) { }
			public override AudioPacket onRenderAudio(DrawSchedule info) { return null; }
		}

		private static DrawSchedule at(long time)
		{
			DrawSchedule schd = new DrawSchedule();
			schd.renderTime = time;
			return schd;
		}

		[Fact]
		public void SourceHoldsResourcesOnlyInPlayTime()
		{
			TestSource source = new TestSource();
			source.setInOutPoint(100, 200);

			// 150 lies between the in point 100 and the out point 200, so resources are created
			// and the source is ready to draw.
			source.ControlInstanceResource(at(150), new AudioSetting());
			Assert.Equal(ResourceState.Created, source.InstanceResourceState);
			Assert.True(source.isReadyToDraw(at(150)));

			// At the out point 200 the source already counts as outside, so the resources are
			// cleared.
			source.ControlInstanceResource(at(200), new AudioSetting());
			Assert.Equal(ResourceState.None, source.InstanceResourceState);
			Assert.False(source.isReadyToDraw(at(200)));
		}

		[Fact]
		public void EveryMessageKeyTheCodeAsksForHasText()
		{
			string root = System.AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "melvimex.csproj"))) root = Path.GetDirectoryName(root);
			int keys = 0;
			foreach (string dir in new[] { "melvimex", "MediaPlugins" })
			{
				foreach (string file in Directory.GetFiles(Path.Combine(root, dir), "*.cs", SearchOption.AllDirectories))
				{
					// Only literal keys in MessageTable.get("...") calls are found; a key built at
					// run time is not checked.
					foreach (Match m in Regex.Matches(File.ReadAllText(file), "MessageTable\\.get\\(\"([^\"]+)\"\\)"))
					{
						Assert.False(string.IsNullOrEmpty(MessageTable.get(m.Groups[1].Value)), m.Groups[1].Value);
						keys++;
					}
				}
			}
			// More than 30 matches shows the pattern is still finding the calls.
			Assert.True(keys > 30);
		}
	}
}
