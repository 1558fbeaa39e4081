/*
 * Tests LayersAudioBuffer's ring and Engine's per-element sound queues using small packets whose
 * ints count up from a given first value, so any loss, repeat or reordering shows in the values
 * read back. The first test feeds and drains one buffer so that a write and a read each cross the
 * ring's end and the buffer grows while data is still held. The second checks that
 * Engine.soundStop drops only the stopped element's entry in SoundDevice.buffers.
 */
using System.Collections.Generic;
using Xunit;

namespace melvimex.Tests
{
	public class AudioTests
	{
		private const int Rate = 8, Channels = 2; // 1 ブロック = 16 データ

		/// <summary>
		/// Builds a packet of dataCount ints, that is dataCount / Channels samples, holding first,
		/// first+1, and so on; each caller disposes it with using.
		/// </summary>
		private static unsafe AudioPacket packet(int first, int dataCount)
		{
			AudioPacket p = new AudioPacket(Rate, Channels);
			p.sampleCount = dataCount / Channels;
			p.samples = (int*)MyAllocHandle.alloc((uint)dataCount * 4);
			for (int i = 0; i < dataCount; i++) p.samples[i] = first + i;
			return p;
		}

		/// <summary>
		/// Asks the buffer for dataCount ints, checks that exactly dataCount / Channels samples
		/// came back, and appends them to got in order.
		/// </summary>
		private static unsafe void take(LayersAudioBuffer buffer, int dataCount, List<int> got)
		{
			using (AudioPacket p = buffer.getAudioPacket(dataCount))
			{
				Assert.Equal(dataCount / Channels, p.sampleCount);
				for (int i = 0; i < dataCount; i++) got.Add(p.samples[i]);
			}
		}

		/// <summary>
		/// Nanoseconds that dataCount ints last: ns(12) is 12 / 2 / 8 = 0.75 s, which is 750000000.
		/// </summary>
		private static long ns(int dataCount) { return (long)(dataCount / (double)Channels / Rate * 1.0E+9); }

		[Fact]
		public void PacketsWrittenPastRingEndAndSizeComeBackInOrder()
		{
			const long baseTime = 1000000000;
			List<int> got = new List<int>();
			using (LayersAudioBuffer buffer = new LayersAudioBuffer(Rate, Channels, 1))
			{
				buffer.resetSoundedTime(baseTime);
				using (AudioPacket p = packet(0, 12)) buffer.setAudioPacket(p);
				take(buffer, 8, got);
				using (AudioPacket p = packet(12, 8)) buffer.setAudioPacket(p);   // 書き込みがリング終端を越える
				// 12 written, 8 taken, 8 written leaves 12 held.
				Assert.Equal(ns(12), buffer.bufferedTime);
				take(buffer, 10, got);                                            // 読み込みがリング終端を越える
				using (AudioPacket p = packet(20, 240)) buffer.setAudioPacket(p); // 残り 2 を抱えたまま拡張単位を超えて拡張
				// 12 held, 10 taken and 240 written leaves 242.
				Assert.Equal(ns(242), buffer.bufferedTime);
				take(buffer, 242, got);

				Assert.Equal(0, buffer.bufferedTime);
				Assert.Equal(baseTime + ns(260), buffer.cumulativeWroteTime);
				Assert.Equal(baseTime, buffer.soundedTime); // 取り出しは演奏済みに数えない(演奏側が soundedDataCount を進める)
			}
			// Values 0 to 259 in order show that nothing was lost, repeated or reordered across
			// the wraps and the growth.
			for (int i = 0; i < 260; i++) Assert.Equal(i, got[i]);
			Assert.Equal(260, got.Count);
		}

		[Fact]
		public void SoundStopEmptiesOnlyThatElementsQueue()
		{
			SourceElement a = new ElementTests.TestSource(), b = new ElementTests.TestSource();
			using (AudioPacket p = packet(0, 40)) { Engine.soundPlay(a, p); Engine.soundPlay(a, p); Engine.soundPlay(b, p); }
			// Two 40-int packets queued for a add up to 80.
			Assert.Equal(ns(80), SoundDevice.buffers[a].bufferedTime);

			Engine.soundStop(a);
			Assert.False(SoundDevice.buffers.ContainsKey(a));
			using (AudioPacket p = packet(0, 6)) Engine.soundPlay(a, p);
			// After soundStop, the next soundPlay for a starts from nothing: both times are ns(6),
			// and none of the earlier 80 ints is carried over.
			Assert.Equal(ns(6), SoundDevice.buffers[a].bufferedTime);
			Assert.Equal(ns(6), SoundDevice.buffers[a].cumulativeWroteTime);
			Assert.Equal(ns(40), SoundDevice.buffers[b].bufferedTime);
			// Clears both entries so that the static table is left empty.
			Engine.soundStop(a);
			Engine.soundStop(b);
		}
	}
}
