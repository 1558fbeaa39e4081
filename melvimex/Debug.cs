/*
 * Thin wrappers over System.Diagnostics.Debug and the console error stream, used for engine
 * diagnostics.
 */
using System;

namespace melvimex
{
	/// <summary>
	/// エンジンのデバッグ出力
	/// </summary>
	public static class Debug
	{
		public static void Assert(bool condition)
		{
			// Debug.Assert and Debug.WriteLine are conditional on DEBUG, so Assert, DebugAssert
			// and Print do nothing when this assembly is built without it; Log always writes.
			System.Diagnostics.Debug.Assert(condition);
		}

		public static void DebugAssert(bool condition)
		{
			System.Diagnostics.Debug.Assert(condition);
		}

		public static void Print(string message)
		{
			System.Diagnostics.Debug.WriteLine(message);
		}

		public static void Log(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
