/*
 * Reads the embedded key-tab-text table once, when the class is first used, into a dictionary that
 * get looks up.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace melvimex
{
	/// <summary>
	/// 表示文字列の表。アセンブリに埋め込んだ MessageTable.txt (キー[TAB]文字列) から読む。
	/// </summary>
	public static class MessageTable
	{
		private static readonly Dictionary<string, string> table = load();

		private static Dictionary<string, string> load()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MessageTable.txt"))
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int tab = line.IndexOf('\t');
					// A line with no tab, or one that starts with a tab, is skipped; the text
					// after the first tab is kept whole, and a repeated key keeps its last line.
					if (tab > 0)
					{
						result[line.Substring(0, tab)] = line.Substring(tab + 1);
					}
				}
			}
			return result;
		}

		public static string get(string key)
		{
			// An unknown key throws KeyNotFoundException rather than returning null.
			return table[key];
		}
	}
}
