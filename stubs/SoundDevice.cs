// Stands in for the engine's sound output device (DirectSound), which plays each element's queued audio:
// here it only holds the per-element buffers that Engine.soundPlay fills and Engine.soundStop drops.
using System.Collections.Generic;

namespace melvimex
{
	public static class SoundDevice
	{
		/// <summary>要素ごとの音声バッファ(このテーブルをロックして読み書きする)</summary>
		public static readonly Dictionary<SourceElement, LayersAudioBuffer> buffers = new Dictionary<SourceElement, LayersAudioBuffer>();
	}
}
