/*
 * A string parameter whose value is one of the Items code keys; Items is kept by reference, and no
 * code here checks the value against it.
 */
using System.Collections.Generic;

namespace melvimex
{
	/// <summary>選択肢のパラメータ。値は選択肢のコード</summary>
	public class ParamComboBox : ParamBase<string>
	{
		/// <param name="items">選択肢(コード → 表示文字列)。持ち主が後から書き換えることがある</param>
		public ParamComboBox(string name, string char_code, string default_code, SortedList<string, string> items)
			: base(name, char_code, default_code)
		{
			this.Items = items;
		}

		public SortedList<string, string> Items { get; private set; }
	}
}
