using System;
using System.Windows;

using System.Diagnostics;
using System.Runtime.InteropServices;

namespace melvimex
{
	public partial class LayersAudioBuffer : IDisposable
	{
		#region メンバ変数
        /// <summary>
        /// Taken by enter, exit and resetBuffer.
        /// </summary>
        private object thisLock;

        /// <summary>
        /// Minimum number of blocks added each time setAudioPacket grows the ring.
        /// </summary>
        private static int bufferCountUnit = 10;

        #region コンストラクタで決める固定データ
        /// <summary>
        /// オーディオの初期バッファ量
        /// </summary>
        private int defaultAudioBufferCount;
        #endregion

        #region バッファ操作で決定する固定データ
        /// <summary>
        /// 拡張したバッファ数
        /// </summary>
		private int extendBufferCount;
        /// <summary>
        /// バッファリングされているオーディオの最大バッファ
        /// </summary>
		private int bufferMaxDataCount;
        /// <summary>
        /// 1ブロックのバッファ量
        /// </summary>
		private int oneBlockBufferDataCount;
		#endregion

		#region バッファが決定した時点で決まる固定データ
        private AudioPacket m_audioPacket;
        /// <summary>
        /// オーディオバッファ
        /// </summary>
		private unsafe int* m_bufferSamples;
        #endregion

        #region バッファ操作で変動するデータ
        /// <summary>
        /// 書き込み位置
        /// </summary>
		private int wrotePosition;
        /// <summary>
        /// どの位置まで読み込んだか
        /// </summary>
		private int readPosition;
        #endregion
        #region 計算により参照可能なデータ
		/// <summary>
		/// The ring covers indices 0 to bufferMaxDataCount - 1. Positions count ints, not bytes or
		/// frames.
		/// </summary>
		private int ringStartPosition { get { return 0; } }
        private int ringEndPosition 
        { 
            get 
            {
                Debug.Assert(0 <= this.bufferMaxDataCount);
                return this.bufferMaxDataCount;
            }
        }
        /// <summary>
        /// 書き込み可能量
        /// </summary>
        private int restWritableDataCount
        {
            get
			{
				int wrote_position = this.wrotePosition;
				int read_position = this.readPosition;
				// Equal positions mean empty, so the full capacity is returned.
				if (wrote_position < read_position)
				{
					return read_position - wrote_position;
				}
				else
                {
                    return read_position - wrote_position + this.bufferMaxDataCount;
                }
            }
        }
		/// <summary>
        /// 読んでいいデータ量
        /// </summary>
        private int restReadableDataCount
        {
            get
            {
				int read_position = this.readPosition;
				int wrote_position = this.wrotePosition;
				// Equal positions return 0, the empty case.
				if (read_position <= wrote_position)
				{
					return wrote_position - read_position;
				}
				else
				{
					return wrote_position - read_position + this.bufferMaxDataCount;
				}
            }
        }

        /// <summary>
        /// 書き込み可能量(リングの終わりまで)
        /// </summary>
        private int restWritableDataCountToRingEnd
        {
            get
            {
                Debug.Assert(0 <= this.bufferMaxDataCount);
                // Space from wrotePosition to the physical end, wherever readPosition is.
                return this.bufferMaxDataCount - this.wrotePosition;
            }
        }
		/// <summary>
        /// 読んでいいデータ量(リングの終わりまで)
        /// </summary>
        private int restReadableDataCountToRingEnd
        {
            get
            {
                Debug.Assert(0 <= this.bufferMaxDataCount);
                return this.bufferMaxDataCount - this.readPosition;
            }

        }
        #endregion

        #region 可聴にしているデータ
        /// <summary>
        /// 状態遷移して演奏されているとみなしているサンプル数
        /// </summary>
        private long m_soundedDataCount;
        /// <summary>
        /// 遷移され演奏されたと思われるタイム
        /// </summary>
        private long m_baseSoundedTime;
        /// <summary>
        /// m_AudioBufferに書き込んだタイムスタンプ
        /// </summary>
		private long m_cumulativeDataCount;
        #endregion
        #endregion

        /// <summary>
        /// バッファのサイズを変更する
        /// </summary>
        private unsafe void bufferSwell(int buffer_add_count)
        {
			AudioPacket packet = this.audioPacket;
            // Only data buffered and not yet read is carried into the new allocation.
            int data_sc = packet.sampleCount * packet.numChannels;
            int* source_temp = null;
            if (0 < data_sc)
            {
				unsafe
                {
                    try
                    {
                        // Above 0x3fffffff ints the byte size would wrap past uint. Requesting
                        // uint.MaxValue keeps the request from becoming a wrapped, smaller size.
                        source_temp
							= (int*)MyAllocHandle.alloc(((uint)data_sc <= 0x3fffffff)
								? ((uint)data_sc * 4)
								: uint.MaxValue);
                    }
                    catch (Exception e)
                    {
						throw new OutOfMemoryException("audio alloc : 1 : " + ((uint)data_sc * 4).ToString(), e);
                    }
                }
                // readBuffer also lowers audioPacket.sampleCount by the frames copied out.
                this.readBuffer(source_temp, data_sc);
            }

			// Growth adds up: each call adds blocks to the total kept since the last resetBuffer.
			this.extendBufferCount = this.extendBufferCount + buffer_add_count;
			if (this.bufferSamples != null)
			{
				MyAllocHandle.free(this.bufferSamples);
				this.bufferSamples = null;
			}

			// For example, 11 blocks of 96000 gives 1056000 ints, which is 4224000 bytes.
			this.bufferMaxDataCount	= this.extendBufferCount * this.oneBlockBufferDataCount;
			Debug.Assert(0 <= this.bufferMaxDataCount);
			unsafe
			{
				try
				{
					this.bufferSamples
						= (int*)MyAllocHandle.alloc((((uint)this.bufferMaxDataCount <= 0x3fffffff)
							? ((uint)this.bufferMaxDataCount * 4)
							: uint.MaxValue));
				}
				catch (Exception e)
				{
					// The temporary copy is freed before rethrowing, and bufferSamples stays null.
					if (source_temp != null)
					{
						MyAllocHandle.free(source_temp);
					}
					throw new OutOfMemoryException("audio alloc : 2 : " + ((uint)this.bufferMaxDataCount * 4).ToString(), e);
				}
			}

			// Carried samples are rewritten from index 0, so both positions restart there.
			this.wrotePosition = 0;
            this.readPosition = 0;
            this.audioPacket.sampleCount = 0;
			if (0 < data_sc)
			{
				unsafe
                {
                    this.writeBuffer(source_temp, data_sc);
                    MyAllocHandle.free(source_temp);
                }
			}
        }
        /// <summary>
        /// A text dump of the ring state that recomputes each figure inline instead of through the
        /// properties.
        /// </summary>
        private string infoString()
        {
            string info = "";
			int wrote_position = this.wrotePosition;
			info = info + "\n wrotePosition = " + wrote_position.ToString();
			int read_position = this.readPosition;
			info = info + "\n readPosition = " + read_position.ToString();
			int buffer_max_data_count = this.bufferMaxDataCount;
			info = info + "\n bufferMaxDataCount = " + buffer_max_data_count.ToString();
            {
				int read_position0 = this.readPosition;
                int wrote_position0 = this.wrotePosition;
				int val;
				if (wrote_position0 < read_position0)
				{
					val = read_position0 - wrote_position0;
				}
				else
                {
                    val = read_position0 - wrote_position0 + buffer_max_data_count;
                }
                info += "\n restWritableDataCount = " + val.ToString();
            }
            {
                Debug.Assert(0 <= this.bufferMaxDataCount);
				int val = this.bufferMaxDataCount - wrote_position;
                info += "\n restWritableDataCountToRingEnd = " + val.ToString();
            }
            {
				int read_position0 = this.readPosition;
				int wrote_position0 = this.wrotePosition;
				int val;
				if (wrote_position0 >= read_position0)
				{
					val = wrote_position0 - read_position0;
				}
				else
                {
                    val = wrote_position0 - read_position0 + buffer_max_data_count;
                }
                info += "\n restReadableDataCount = " + val.ToString();
            }
            {
                Debug.Assert(0 <= this.bufferMaxDataCount);
				int val = this.bufferMaxDataCount - read_position;
                info += "\n restReadableDataCountToRingEnd = " + val.ToString();
            }
            return info;
        }

		/// <summary>
		/// thisLock and audioPacket must exist before resetBuffer, which locks and reads the
		/// format. extendBufferCount starts at 0, so a nonzero default_buffer_count always causes
		/// the first allocation.
		/// </summary>
		public LayersAudioBuffer(int samples_per_sec, int num_channels, int default_buffer_count)
		{
			this.defaultAudioBufferCount = default_buffer_count;
            this.thisLock = new object();

            this.audioPacket = new AudioPacket(samples_per_sec, num_channels);

			this.resetBuffer();

            this.baseSoundedTime = 0;
            this.soundedDataCount = 0;
            this.cumulativeDataCount = 0;
		}

		/// <summary>
        /// オブジェクトを解放する（明示的デストラクタ）
        /// </summary>
        /// <param name="isDisposing">明示的に解放を行った場合はtrue</param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
		{
			if (isDisposing)
			{
				unsafe
                {
                    if (this.bufferSamples != null)
                    {
                        MyAllocHandle.free(this.bufferSamples);
                        this.bufferSamples = null;
                    }
                }
                if (this.audioPacket != null)
                {
                    this.audioPacket.Dispose();
                    this.audioPacket = null;
                }
			}
			else
			{
                unsafe
                {
                    if (this.bufferSamples != null)
                    {
                        MyAllocHandle.free(this.bufferSamples);
                        this.bufferSamples = null;
                    }
                }
                if (this.audioPacket != null)
                {
                    this.audioPacket.Dispose();
                    this.audioPacket = null;
                }
			}
		}
		#region IDisposable Members
        /// <summary>
        /// オブジェクトを解放する
        /// </summary>
        public void Dispose()
		{
			Dispose(true);
            // Suppresses finalization once native memory has been released here.
            GC.SuppressFinalize(this);
		}

        #endregion

        /// <summary>
        /// 排他処理開始
        /// </summary>
        public void enter()
        {
            // Monitor is reentrant. exit must run on the same thread that called enter.
            System.Threading.Monitor.Enter(this.thisLock);
        }
        /// <summary>
        /// 排他処理終了
        /// </summary>
        public void exit()
        {
            System.Threading.Monitor.Exit(this.thisLock);
        }

		#region property
        public AudioPacket audioPacket
        {
            get { return this.m_audioPacket; }
            set { this.m_audioPacket = value; }
        }
        /// <summary>
        /// オーディオバッファ
        /// </summary>
        public unsafe int* bufferSamples
        {
            get { return this.m_bufferSamples; }
            set { this.m_bufferSamples = value; }
        }
        /// <summary>
        /// バッファが空の時はtrue
        /// </summary>
        public bool isBufferReset
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // True only when both positions are at index 0. An empty ring positioned elsewhere
                // reads false.
                return ((this.wrotePosition == 0) && (this.readPosition == 0));
            }
        }
        /// <summary>
        /// 状態遷移して演奏されているとみなしているサンプル数
        /// </summary>
        public long soundedDataCount
        {
            get { return this.m_soundedDataCount; }
            set { this.m_soundedDataCount = value; }
        }
        /// <summary>
        /// 遷移され演奏されたと思われるタイム
        /// </summary>
        private long baseSoundedTime
        {
            get { return this.m_baseSoundedTime; }
            set { this.m_baseSoundedTime = value; }
        }
        /// <summary>
        /// 遷移され演奏されたと思われるタイム
        /// </summary>
        public long soundedTime
        {
            get
            {
                AudioPacket packet = this.audioPacket;
                // Subtracting a negative adds seconds × 1e9. Example: 96000 ints at 2 channels and
                // 48000 Hz is 1 s, giving baseSoundedTime + 1000000000.
                return this.baseSoundedTime - (long)(this.soundedDataCount / (double)packet.numChannels / packet.samplesPerSec * -1.0E+9);
            }
        }
        /// <summary>
        /// m_AudioBufferに書き込んだタイムスタンプ
        /// </summary>
        public long cumulativeWroteTime
        {
            get
            {
                AudioPacket packet = this.audioPacket;
                // Uses the same formula over everything written since the last resetSoundedTime.
                return this.baseSoundedTime - (long)(this.cumulativeDataCount / (double)packet.numChannels / packet.samplesPerSec * -1.0E+9);
            }
        }
        private long cumulativeDataCount
        {
            get { return this.m_cumulativeDataCount; }
            set { this.m_cumulativeDataCount = value; }
        }
        #endregion

        /// <summary>
        /// resetTime : AudioDrawSchedule.time
        /// </summary>
        /// <param name="resetTime"></param>
        public void resetSoundedTime(long resetTime)
        {
            // Restarts the time bases only; buffered samples are left untouched.
            this.baseSoundedTime = resetTime;
            this.soundedDataCount = 0;
            this.cumulativeDataCount = 0;
        }
        /// <summary>
        /// バッファをリセットする
        /// </summary>
		public unsafe void resetBuffer()
		{
			this.enter();
			try
			{
				// Positions are reset even when the allocation is kept.
				this.resetPosition();
					// The allocation is replaced only when the ring size differs from the default
					// block count.
					if (this.extendBufferCount != this.defaultAudioBufferCount)
					{
						if (this.bufferSamples != null)
						{
							MyAllocHandle.free(this.bufferSamples);
							this.bufferSamples = null;
						}
						this.extendBufferCount = this.defaultAudioBufferCount;
						// One block holds one second of interleaved samples. At 2 channels and
						// 48000 Hz that is 96000 ints, or 384000 bytes.
						this.oneBlockBufferDataCount = this.audioPacket.numChannels * this.audioPacket.samplesPerSec;
						this.bufferMaxDataCount = this.audioPacket.numChannels 
							* this.audioPacket.samplesPerSec 
							* this.defaultAudioBufferCount;
						unsafe
						{
							try
							{
								this.bufferSamples
									= (int*)MyAllocHandle.alloc((((uint)this.bufferMaxDataCount <= 0x3fffffff)
										? ((uint)this.bufferMaxDataCount * 4)
										: uint.MaxValue));
							}
							catch (Exception e)
							{
								throw new OutOfMemoryException("audio alloc : " + ((uint)this.bufferMaxDataCount * 4).ToString(), e);
							}
						}
					}
			}
            finally
            {
                // Releases the lock taken by enter(), even when allocation throws.
                System.Threading.Monitor.Exit(this.thisLock);
            }
		}
        /// <summary>
        /// ポジションだけリセットする
        /// </summary>
        public void resetPosition()
        {
            this.wrotePosition = 0;
            this.readPosition = 0;
            // sampleCount is cleared along with the positions so it agrees with an empty ring.
            this.audioPacket.sampleCount = 0;
        }

        /// <summary>
        /// 設定した量を取り出して自身はリセットする
        /// </summary>
        /// <param name="get_dataCount"></param>
        /// <returns></returns>
        public unsafe AudioPacket getAudioPacket(int get_dataCount)
        {
			Debug.Assert(0 <= get_dataCount);
			AudioPacket base_packet = this.audioPacket;
			AudioPacket newPacket = new AudioPacket(base_packet.samplesPerSec, base_packet.numChannels);
            // Frames are get_dataCount / numChannels, rounded down, but the ring still gives up
            // the full get_dataCount ints.
            newPacket.sampleCount = get_dataCount / newPacket.numChannels;
            try
            {
                newPacket.samples
					= (int*)MyAllocHandle.alloc(((uint)get_dataCount <= 0x3fffffff)
						? ((uint)get_dataCount * 4)
						: uint.MaxValue);
            }
            catch (Exception e)
            {
				throw new OutOfMemoryException("audio alloc : " + ((uint)get_dataCount * 4).ToString(), e);
            }
            // Takes no lock itself.
            this.readBuffer(newPacket.samples, get_dataCount);
            return newPacket;
        }

        /// <summary>
        /// 保持しているタイム
        /// </summary>
        /// <returns>保持しているタイム</returns>
        public long bufferedTime
        {
            get
            {
                AudioPacket packet = this.audioPacket;
                // numChannels cancels out. Example: 24000 frames at 48000 Hz is 0.5 × 1e9 =
                // 500000000.
                return (long)(packet.sampleCount * packet.numChannels / (double)(packet.numChannels * packet.samplesPerSec) * 1.0E+9);
            }
        }
    }
}
