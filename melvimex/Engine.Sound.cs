/*
 * Routes element audio into SoundDevice's per-element buffers, with each access made under a lock
 * on the buffers dictionary.
 */
namespace melvimex
{
	public static partial class Engine
	{
		/// <summary>
		/// 要素の音声をその要素のバッファに積み、サウンドデバイスに鳴らさせる
		/// </summary>
		public static void soundPlay(SourceElement element, AudioPacket packet)
		{
			lock (SoundDevice.buffers)
			{
				LayersAudioBuffer buffer;
				if (!SoundDevice.buffers.TryGetValue(element, out buffer))
				{
					// A buffer is made only for an element's first packet, using that packet's
					// rate and channel count; later packets reuse the buffer as it was created.
					buffer = new LayersAudioBuffer(packet.samplesPerSec, packet.numChannels, 1);
					SoundDevice.buffers.Add(element, buffer);
				}
				buffer.setAudioPacket(packet);
			}
		}

		/// <summary>
		/// 要素の音声を止め、積まれていた分を捨てる
		/// </summary>
		public static void soundStop(SourceElement element)
		{
			lock (SoundDevice.buffers)
			{
				LayersAudioBuffer buffer;
				if (SoundDevice.buffers.TryGetValue(element, out buffer))
				{
					// Removed from the dictionary before it is disposed; an element without a
					// buffer is left as it is.
					SoundDevice.buffers.Remove(element);
					buffer.Dispose();
				}
			}
		}
	}
}
