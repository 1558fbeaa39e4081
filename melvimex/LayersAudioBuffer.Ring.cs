/*
 * Copies interleaved 32-bit samples into and out of a ring of ints, splitting each copy in two
 * where it reaches the ring end, and keeps audioPacket.sampleCount as the number of frames the
 * ring holds. setAudioPacket first grows the ring through bufferSwell when the packet would not
 * fit, then writes the packet and adds its sample total to cumulativeDataCount.
 */
using System;

namespace melvimex
{
	public partial class LayersAudioBuffer
	{
		/// <summary>
		/// 書き込み位置からリングへ data_count 個のサンプルを書き込む
		/// </summary>
		private unsafe void writeBuffer(int* source, int data_count)
		{
			// Example: with 100 slots left before the ring end and data_count 150, 100 samples go
			// at wrotePosition and the other 50 at ringStartPosition; when everything fits, the
			// second copy moves zero bytes.
			int first = Math.Min(data_count, this.restWritableDataCountToRingEnd);
			Buffer.MemoryCopy(source, this.bufferSamples + this.wrotePosition, first * 4L, first * 4L);
			Buffer.MemoryCopy(source + first, this.bufferSamples + this.ringStartPosition, (data_count - first) * 4L, (data_count - first) * 4L);
			this.wrotePosition = (this.wrotePosition + data_count) % this.ringEndPosition;
			// Integer division turns samples into frames.
			this.audioPacket.sampleCount += data_count / this.audioPacket.numChannels;
		}

		/// <summary>
		/// 読み込み位置からリングの data_count 個のサンプルを取り出す(演奏済みの数は演奏側が進める)
		/// </summary>
		private unsafe void readBuffer(int* dest, int data_count)
		{
			int first = Math.Min(data_count, this.restReadableDataCountToRingEnd);
			Buffer.MemoryCopy(this.bufferSamples + this.readPosition, dest, first * 4L, first * 4L);
			Buffer.MemoryCopy(this.bufferSamples + this.ringStartPosition, dest + first, (data_count - first) * 4L, (data_count - first) * 4L);
			this.readPosition = (this.readPosition + data_count) % this.ringEndPosition;
			this.audioPacket.sampleCount -= data_count / this.audioPacket.numChannels;
		}

		/// <summary>
		/// パケットのサンプルを書き込む。入りきらない時はバッファを拡張してから書く
		/// </summary>
		public unsafe void setAudioPacket(AudioPacket packet)
		{
			int data_count = packet.sampleCount * packet.numChannels;
			// Using <= means an exact fit also grows the ring, so the write position never lands
			// on the read position.
			if (this.restWritableDataCount <= data_count)
			{
				// 書き込み位置が読み込み位置に追いつかない(満杯と空が区別できる)だけのブロック数
				int need = (this.audioPacket.sampleCount * this.audioPacket.numChannels + data_count) / this.oneBlockBufferDataCount + 1 - this.extendBufferCount;
				// Example: 1000 samples held, 500 incoming, 512 per block and 2 blocks already
				// added give 1500 / 512 + 1 - 2 = 1, so the ring grows by at least bufferCountUnit
				// blocks.
				this.bufferSwell(Math.Max(bufferCountUnit, need));
			}
			this.writeBuffer(packet.samples, data_count);
			this.cumulativeDataCount += data_count;
		}
	}
}
