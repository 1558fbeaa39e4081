/*
 * Keeps digital ink strokes as raw ISF bytes in a keyframed parameter and hands them out for a
 * given time. createParamList adds one DigitalInkParam, built from a DigitalInkProperty, to an
 * element's parameter list. getSetting and readStrokeCollection later find that parameter by its
 * "Strokes" code and read its value at a time into a DigitalInkProperty. The parameter stores each
 * keyframe as Base64 of the ink bytes, and a WPF StrokeCollection is rebuilt by
 * ConvertToStrokeCollection only when asked. readStrokeCollection also records on the parameter
 * the last object it read, so a renderer can tell when the strokes changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Ink;

using melvimex;

namespace MediaPlugins
{
	/// <summary>デジタルインクの描画情報</summary>
	public sealed class DigitalInkProperty
	{
		// 表示するストローク
		public DigitalInkStrokeCollection viewStrokeCollection = new DigitalInkStrokeCollection(new byte[0]);
		// 前回読み込んだ時からストロークが変わったか
		public bool obtainedStrokeCollectionIsUpdated;
		// 描画を控える (編集中など)
		public bool restrictRendering;
	}

	/// <summary>ストロークの並び。インク (ISF) のまま変えずに持ち、使うたびに WPF のストロークにする</summary>
	public sealed class DigitalInkStrokeCollection
	{
		public readonly byte[] ink;

		public DigitalInkStrokeCollection(byte[] ink)
		{
			this.ink = ink;
		}

		public StrokeCollection ConvertToStrokeCollection()
		{
			// Empty ink gives an empty collection without reading a stream; the default
			// viewStrokeCollection above, built from a zero-length array, takes this branch.
			// Otherwise the bytes are parsed as ISF on every call, so each call returns a new
			// StrokeCollection.
			return (ink.Length == 0) ? new StrokeCollection() : new StrokeCollection(new MemoryStream(ink));
		}
	}

	/// <summary>ストロークのパラメータ。時刻ごとのストローク (キーフレーム) をインク (Base64) で保存する</summary>
	public sealed class DigitalInkParam : ParamBase<DigitalInkStrokeCollection>
	{
		// 描画を控える (編集中など)。保存しない
		public bool restrictRendering;
		// 前回読み込まれたストローク
		internal DigitalInkStrokeCollection lastRead;

		/// <summary>
		/// The property's current strokes are passed to the base with the name and code. Its
		/// restrictRendering is copied only once, here, so later changes to the property do not
		/// reach this parameter.
		/// </summary>
		public DigitalInkParam(string name, string char_code, DigitalInkProperty property)
			: base(name, char_code, property.viewStrokeCollection)
		{
			this.AnimationIsEnable = true;
			this.restrictRendering = property.restrictRendering;
		}

		/// <summary>
		/// Only the ink bytes go into the saved text; restrictRendering and lastRead are not part
		/// of it.
		/// </summary>
		protected override string toText(DigitalInkStrokeCollection v) { return Convert.ToBase64String(v.ink); }
		protected override DigitalInkStrokeCollection parse(string text) { return new DigitalInkStrokeCollection(Convert.FromBase64String(text)); }
	}

	/// <summary>デジタルインクの設定をパラメータに置き、時刻ごとに取り出す</summary>
	public static class DigitalInkPropertySetting
	{
		public static string TextTitle { get { return MessageTable.get("textDigitalInkEffectTitle"); } }
		public static string CharCode { get { return "DigitalInk"; } }
		private static string StrokesCharCode { get { return "Strokes"; } }

		public static void createParamList(List<IParam> param_list, DigitalInkProperty property)
		{
			param_list.Add(new DigitalInkParam(TextTitle, StrokesCharCode, property));
		}

		/// <summary>時刻 time の描画情報</summary>
		public static object getSetting(List<IParam> param_list, SourceElement source, long time)
		{
			DigitalInkParam param = find(param_list);
			DigitalInkProperty property = new DigitalInkProperty();
			property.viewStrokeCollection = param.GetValue(time);
			property.restrictRendering = param.restrictRendering;
			return property;
		}

		/// <summary>時刻 time のストロークを property に読み、前回読んだ時から変わったかを記す</summary>
		public static void readStrokeCollection(List<IParam> param_list, DigitalInkProperty property, bool firstTime, long time, SourceElement source)
		{
			DigitalInkParam param = find(param_list);
			property.viewStrokeCollection = param.GetValue(time);
			// This compares references, since DigitalInkStrokeCollection defines no equality. The
			// flag is true on the first read, or when GetValue returned a different object than
			// last time, even if the bytes are the same.
			property.obtainedStrokeCollectionIsUpdated = firstTime || property.viewStrokeCollection != param.lastRead;
			// This must follow the comparison above; storing first would make every later read
			// look unchanged.
			param.lastRead = property.viewStrokeCollection;
		}

		private static DigitalInkParam find(List<IParam> param_list)
		{
			// Returns null when no parameter has the Strokes code, and the callers above then fail
			// with a NullReferenceException, so createParamList must have filled the list first.
			return (DigitalInkParam)param_list.Find(p => p.CharCode == StrokesCharCode);
		}
	}
}
