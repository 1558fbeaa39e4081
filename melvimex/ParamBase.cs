/*
 * Holds one parameter's plain value plus an optional time-sorted keyframe list, and GetValue
 * answers by keyframe lookup with interpolation supplied by subclasses through InterpolateValue.
 * Subclasses also supply limit, which stored values pass through, and toText and parse, which save
 * and load use for the XML form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace melvimex
{
	/// <summary>
	/// キーフレームを持てるパラメータの基底。
	/// キーフレームのないときは ValueNotAnimated、あるときは時刻に合わせた値を返す。
	/// </summary>
	public abstract class ParamBase<T> : IParam
	{
		private T value;
		/// <summary>キーフレーム(時刻 → 値)</summary>
		protected SortedList<long, T> keyframes = new SortedList<long, T>();

		protected ParamBase(string name, string char_code, T default_value)
		{
			this.Name = name;
			this.CharCode = char_code;
			this.value = default_value;
			this.Enable = true;
			this.Visible = true;
			this.IsExpanded = true;
		}

		public string Name { get; set; }
		public string CharCode { get; set; }
		public bool Enable { get; set; }
		public bool Visible { get; set; }
		public string GroupName { get; set; }
		public bool IsExpanded { get; set; }
		/// <summary>キーフレームを持てるかどうか</summary>
		public bool AnimationIsEnable { get; set; }

		/// <summary>アニメーションなしの値</summary>
		public T ValueNotAnimated
		{
			get { return this.value; }
			// Every write through this setter is clamped by limit, which setValue and load rely
			// on.
			set { this.value = this.limit(value); }
		}

		/// <summary>値を許される範囲に収める</summary>
		protected virtual T limit(T v) { return v; }
		/// <summary>キーフレーム間の値(既定: 前のキーフレームの値)</summary>
		protected virtual T InterpolateValue(T from, T to, double ratio) { return from; }
		protected virtual string toText(T v) { return Convert.ToString(v, CultureInfo.InvariantCulture); }
		protected virtual T parse(string text) { return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }

		/// <summary>時刻 time の値</summary>
		public T GetValue(long time)
		{
			IList<long> times = this.keyframes.Keys;
			IList<T> values = this.keyframes.Values;
			if (times.Count == 0) return this.value;
			int i = 0;
			while (i < times.Count && times[i] <= time) i++;
			if (i == 0) return values[0];
			if (i == times.Count) return values[i - 1];
			return this.InterpolateValue(values[i - 1], values[i], (double)(time - times[i - 1]) / (times[i] - times[i - 1]));
		}

		/// <summary>今の ValueNotAnimated を時刻 time のキーフレームにする</summary>
		public bool AddKeyframe(long time)
		{
			if (!this.AnimationIsEnable) return false;
			// The current value is already limited; a keyframe at an existing time is overwritten,
			// and when AnimationIsEnable is false nothing changes.
			this.keyframes[time] = this.value;
			return true;
		}

		public bool RemoveKeyframe(long time)
		{
			return this.keyframes.Remove(time);
		}

		public void ClearKeyframe()
		{
			this.keyframes.Clear();
		}

		/// <summary>値とキーフレームが同じかどうか</summary>
		public bool HasSameValue(ParamBase<T> target)
		{
			EqualityComparer<T> eq = EqualityComparer<T>.Default;
			// Both lists are sorted by time, so comparing them index by index compares the whole
			// keyframe sets.
			if (!eq.Equals(this.value, target.value) || this.keyframes.Count != target.keyframes.Count) return false;
			for (int i = 0; i < this.keyframes.Count; i++)
			{
				if (this.keyframes.Keys[i] != target.keyframes.Keys[i] || !eq.Equals(this.keyframes.Values[i], target.keyframes.Values[i])) return false;
			}
			return true;
		}

		public object deepCopy()
		{
			// MemberwiseClone shares every other field with the original; only the keyframe list
			// gets its own copy, so editing one object's keyframes leaves the other's alone.
			ParamBase<T> copy = (ParamBase<T>)this.MemberwiseClone();
			copy.keyframes = new SortedList<long, T>(this.keyframes);
			return copy;
		}

		public object GetDeepCopy()
		{
			return this.deepCopy();
		}

		/// <summary>ほかのパラメータの値とキーフレームを受け取る</summary>
		public void setValue(IParam source)
		{
			// The cast throws InvalidCastException when source is not a ParamBase of the same T.
			ParamBase<T> src = (ParamBase<T>)source;
			this.ValueNotAnimated = src.value;
			this.keyframes.Clear();
			foreach (KeyValuePair<long, T> key in src.keyframes)
			{
				// The values come from another parameter that may have other limits, so each is
				// clamped again here.
				this.keyframes[key.Key] = this.limit(key.Value);
			}
		}

		/// <summary>&lt;Param CharCode Value&gt; と子の &lt;Keyframe Time Value/&gt; を書き出す</summary>
		public void save(ProjectWriter writer)
		{
			writer.beginNode("Param");
			writer.writeAttribute("CharCode", this.CharCode);
			writer.writeAttribute("Value", this.toText(this.value));
			foreach (KeyValuePair<long, T> key in this.keyframes)
			{
				writer.beginNode("Keyframe");
				writer.writeAttribute("Time", key.Key.ToString(CultureInfo.InvariantCulture));
				writer.writeAttribute("Value", this.toText(key.Value));
				writer.endNode();
			}
			writer.endNode();
		}

		/// <summary>Param ノードの上にある reader から読み込み、ノードの終わりまで進める</summary>
		public void load(XmlReader reader)
		{
			this.ValueNotAnimated = this.parse(reader.GetAttribute("Value"));
			this.keyframes.Clear();
			// A self-closing Param has no children and no end tag to read past, so the reader
			// stays on it.
			if (reader.IsEmptyElement) return;
			// The loop stops at the first end tag, which is Param's own while Keyframe elements
			// are self-closing as save writes them; other child elements are skipped.
			while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Keyframe")
				{
					this.keyframes[long.Parse(reader.GetAttribute("Time"), CultureInfo.InvariantCulture)] = this.limit(this.parse(reader.GetAttribute("Value")));
				}
			}
		}
	}
}
