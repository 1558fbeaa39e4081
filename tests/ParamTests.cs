/*
 * Tests parameter objects: defaults, deep copies and value comparison of TransformParam, keyframe
 * interpolation and limit clamping on ParamDouble, stepped keyframes on ParamCheckBox, and a
 * save/load round trip. The round trip writes one holder's parameter list with ProjectWriter, then
 * reads the XML back and hands each Param element to the parameter in a second holder that has the
 * same CharCode.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace melvimex.Tests
{
	public class ParamTests
	{
		/// <summary>
		/// Times are in nanoseconds, so this is one second.
		/// </summary>
		private const long Sec = 1000000000L;

		// EffectElement は WPF の型を持つので Mono では読み込めない: Element から直接
		private sealed class ParamHolder : Element
		{
			public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting) { }
			public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { }
			public override void OnClearInstanceResource() { }
			/// <summary>
			/// Writes only the parameter list, which is all the round trip test reads back.
			/// </summary>
			public override void save(ProjectWriter writer) { this.writeParamList(writer); }
		}

		[Fact]
		public void TransformParamDefaultsCopyAndSetValue()
		{
			TransformParam p = new TransformParam();
			Assert.Equal((320.0, 240.0), p.anchorPoint.GetValue(0));
			Assert.Equal(1.0, p.scale.GetValue(0));
			Assert.False(p.verticalFlip.GetValue(0));
			Assert.True(p.rotate.AddKeyframe(Sec));
			Assert.False(p.verticalFlip.AddKeyframe(Sec));

			TransformParam copy = (TransformParam)p.deepCopy();
			Assert.True(copy.HasSameValue(p));
			copy.translate.ValueNotAnimated = (10, 20);
			copy.rotate.ClearKeyframe();
			Assert.False(copy.HasSameValue(p));
			Assert.False(p.rotate.HasSameValue(copy.rotate));

			p.setValue(copy);
			Assert.True(p.HasSameValue(copy));
			Assert.Equal((10.0, 20.0), p.translate.GetValue(5 * Sec));
		}

		[Fact]
		public void KeyframesInterpolateAndStayWithinLimits()
		{
			ParamDouble d = new ParamDouble("d", "D", 1, 0, 0.2) { AnimationIsEnable = true };
			Assert.Equal(0.2, d.GetValue(Sec));
			d.AddKeyframe(Sec);
			d.ValueNotAnimated = 0.6;
			d.AddKeyframe(3 * Sec);
			d.ValueNotAnimated = 0.9;
			d.AddKeyframe(5 * Sec);
			// Before the first keyframe the value holds at that keyframe's 0.2.
			Assert.Equal(0.2, d.GetValue(0));
			// Keyframes 0.2 at 1 s and 0.6 at 3 s interpolate linearly: halfway, at 2 s, gives
			// 0.4.
			Assert.Equal(0.4, d.GetValue(2 * Sec), 12);
			Assert.Equal(0.9, d.GetValue(9 * Sec));
			Assert.True(d.RemoveKeyframe(5 * Sec));
			// With the 5 s keyframe gone, the value after the last keyframe holds 0.6.
			Assert.Equal(0.6, d.GetValue(9 * Sec));

			d.ValueNotAnimated = 7;
			Assert.Equal(1.0, d.ValueNotAnimated);
			d.resetLimitValue(0.3, 0.5);
			Assert.Equal(0.5, d.ValueNotAnimated);
			// New limits clamp the keyframes too: 0.2 becomes 0.3 and 0.6 becomes 0.5.
			Assert.Equal(0.3, d.GetValue(0));
			Assert.Equal(0.5, d.GetValue(9 * Sec));

			ParamCheckBox c = new ParamCheckBox("c", "C", false, "") { AnimationIsEnable = true };
			c.AddKeyframe(0);
			c.ValueNotAnimated = true;
			c.AddKeyframe(2 * Sec);
			// A checkbox does not interpolate: it stays false until the 2 s keyframe.
			Assert.False(c.GetValue(Sec + Sec / 2));
			Assert.True(c.GetValue(2 * Sec));
		}

		[Fact]
		public void SavedParamListLoadsBack()
		{
			ParamHolder saved = new ParamHolder();
			ParamHolder loaded = new ParamHolder();
			// Both holders get identical lists, so findParam on the loaded one finds a parameter
			// for every CharCode the saved one wrote.
			foreach (ParamHolder e in new[] { saved, loaded })
			{
				e.ParamList.Add(new ParamDouble("d", "D", 10, -10, 0) { AnimationIsEnable = true });
				e.ParamList.Add(new ParamVector2("v", "V", 1, 2) { AnimationIsEnable = true });
				e.ParamList.Add(new ParamCheckBox("c", "C", false, ""));
				e.ParamList.Add(new ParamComboBox("s", "S", "a", new SortedList<string, string> { { "a", "A" }, { "b", "B" } }));
			}
			ParamDouble d = (ParamDouble)saved.ParamList[0];
			// One third checks that a non-terminating double survives the XML round trip exactly.
			d.ValueNotAnimated = 1.0 / 3;
			d.AddKeyframe(Sec);
			d.ValueNotAnimated = -2.5;
			ParamVector2 v = (ParamVector2)saved.ParamList[1];
			v.AddKeyframe(0);
			v.ValueNotAnimated = (0.1, -7);
			((ParamCheckBox)saved.ParamList[2]).ValueNotAnimated = true;
			((ParamComboBox)saved.ParamList[3]).ValueNotAnimated = "b";

			string path = Path.Combine(Path.GetTempPath(), "ParamTests_" + System.Guid.NewGuid() + ".xml");
			try
			{
				// The writer is disposed before the reader opens the same file.
				using (ProjectWriter writer = new ProjectWriter(path)) saved.save(writer);
				using (XmlReader reader = XmlReader.Create(path))
				{
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element && reader.Name == "Param")
							loaded.findParam(reader.GetAttribute("CharCode")).load(reader);
					}
				}
			}
			finally { File.Delete(path); }

			Assert.True(d.HasSameValue((ParamDouble)loaded.ParamList[0]));
			Assert.True(v.HasSameValue((ParamVector2)loaded.ParamList[1]));
			Assert.True(((ParamCheckBox)loaded.ParamList[2]).ValueNotAnimated);
			Assert.Equal("b", ((ParamComboBox)loaded.ParamList[3]).ValueNotAnimated);
		}
	}
}
