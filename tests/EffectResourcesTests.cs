/*
 * Scans every .cs file under MediaPlugins for GetManifestResourceStream names and quoted
 * plugins\\*.fx paths. Each name must be an embedded resource of Engine's assembly, and each .fx
 * file must sit in plugins beside the test output.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace melvimex.Tests
{
	public class EffectResourcesTests
	{
		[Fact]
		public void EveryIconAndShaderFileTheEffectsAskForShipsWithTheAssembly()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			string root = dir;
			while (!File.Exists(Path.Combine(root, "melvimex.csproj"))) root = Path.GetDirectoryName(root);
			string[] names = typeof(Engine).Assembly.GetManifestResourceNames();
			int resources = 0, shaders = 0;
			foreach (string file in Directory.GetFiles(Path.Combine(root, "MediaPlugins"), "*.cs", SearchOption.AllDirectories))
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
			// The minimum counts make sure the patterns matched real calls and did not pass on
			// nothing.
			Assert.True(resources >= 21 && shaders >= 2);
		}
	}
}
