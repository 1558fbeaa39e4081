/*
 * Wraps unmanaged sample buffers for audio passed between capture and sound output. MyAllocHandle
 * allocates and frees HGlobal memory. AudioPacket owns one such buffer through its samples
 * property. It frees the old buffer when a different pointer is assigned, and the current one on
 * Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// アンマネージメモリの確保と解放
	/// </summary>
	public static class MyAllocHandle
	{
		public static unsafe void* alloc(uint size)
		{
			// AllocHGlobal throws OutOfMemoryException rather than returning null when the block
			// cannot be allocated.
			return Marshal.AllocHGlobal(new IntPtr(size)).ToPointer();
		}

		public static unsafe void free(void* p)
		{
			Marshal.FreeHGlobal(new IntPtr(p));
		}
	}

	/// <summary>
	/// 音声データ(32bit サンプル、チャンネル交互)の受け渡し単位
	/// </summary>
	public class AudioPacket : IDisposable
	{
		private readonly int m_samplesPerSec;
		private readonly int m_numChannels;
		private unsafe int* m_samples;

		public AudioPacket(int samples_per_sec, int num_channels)
		{
			this.m_samplesPerSec = samples_per_sec;
			this.m_numChannels = num_channels;
		}

		public int samplesPerSec
		{
			get { return this.m_samplesPerSec; }
		}
		public int numChannels
		{
			get { return this.m_numChannels; }
		}
		/// <summary>1チャンネルあたりのサンプル数</summary>
		public int sampleCount { get; set; }
		/// <summary>再生位置をリセットして鳴らすべきならtrue</summary>
		public bool needReset { get; set; }

		/// <summary>サンプル列。MyAllocHandle で確保したものを持ち、Dispose で解放する</summary>
		public unsafe int* samples
		{
			get { return this.m_samples; }
			set
			{
				// Assigning the same pointer again keeps it. Assigning null or another pointer
				// frees the current buffer, so the packet takes ownership of whatever it is given.
				if (this.m_samples != null && this.m_samples != value)
				{
					MyAllocHandle.free(this.m_samples);
				}
				this.m_samples = value;
			}
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (this.m_samples != null)
			{
				MyAllocHandle.free(this.m_samples);
				// Nulling the field makes a second Dispose, or the finalizer after Dispose, do
				// nothing.
				this.m_samples = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~AudioPacket()
		{
			Dispose(false);
		}
	}
}
