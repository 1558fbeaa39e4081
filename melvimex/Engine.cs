/*
 * Small engine services: restoring the current directory and giving the culture used for text
 * layout.
 */
using System.Globalization;
using System.IO;
using System.Reflection;

namespace melvimex
{
	/// <summary>
	/// エンジンが提供するサービス
	/// </summary>
	public static partial class Engine
	{
		/// <summary>
		/// カレントディレクトリをアセンブリのフォルダに戻す(plugins\*.fx はそこに置かれる)
		/// </summary>
		public static void resetCurrentDir()
		{
			// Uses the location of the assembly that contains Engine, not the process entry
			// assembly.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
		}

		/// <summary>文字の組版に使うカルチャ</summary>
		public static CultureInfo CultureInfo
		{
			// Read on each access, so a change to the thread's UI culture shows up on the next
			// call.
			get { return CultureInfo.CurrentUICulture; }
		}
	}
}
