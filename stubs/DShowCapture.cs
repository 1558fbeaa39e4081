// Stand-in for DirectShow capture (dshowclr's DShowCapture): one video and one audio device that deliver
// a generated picture and tone once a frame time while playing or recording. A recording is the delivered
// frames' BGRA pixels one after another; WriteFileToDevice plays such a file back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace melvimex
{
	public sealed unsafe class DShowCapture : IDisposable
	{
		public const string VideoDeviceName = "Capture Camera";
		public const string AudioDeviceName = "Capture Microphone";

		public event CaptureSourceOnAnalyzed OnAnalyzed;
		public event CaptureSourceOnRenderedVideoData OnRenderedVideoData;
		public event CaptureSourceOnRenderedAudioData OnRenderedAudioData;
		public event CaptureSourceOnResolutionChanged OnResolutionChangedEvt;

		private readonly object sync = new object();
		private MediaInfo grabInfo;
		private CaptureDeviceMode mode = CaptureDeviceMode.Stop;
		private Texture outputTexture;
		private AudioPacket outputPacket;
		private FileStream recordFile;
		private FileStream playbackFile;
		private Thread thread;
		private volatile bool disposed;
		private long frameCount;

		/// <summary>
		/// In this stub the list always holds one fixed device name, whereas a real DirectShow
		/// capture enumerates the video input devices attached to the machine.
		/// </summary>
		public SortedList<string, string> ConnectedVideoDevicesNameList
		{
			get { return new SortedList<string, string> { { VideoDeviceName, VideoDeviceName } }; }
		}

		public SortedList<string, string> ConnectedAudioDevicesNameList
		{
			get { return new SortedList<string, string> { { AudioDeviceName, AudioDeviceName } }; }
		}

		/// <summary>知っているデバイスなら解析して OnAnalyzed を出し、フレームの送り出しを始める。音声デバイスは空でもよい</summary>
		public bool ChooseDevice(string video_device, string audio_device)
		{
			bool audio = !string.IsNullOrEmpty(audio_device);
			if (video_device != VideoDeviceName || (audio && audio_device != AudioDeviceName))
				return false;
			MediaInfo info = new MediaInfo();
			info.width = 320;
			info.height = 240;
			info.frameRate = 30.0;
			info.hasVideo = true;
			info.hasAudio = audio;
			info.aspectRatioX = info.aspectRatioY = 1;
			info.colorFormat = ColorFmt.A8R8G8B8;
			if (audio)
			{
				info.audioSetting.samplesPerSec = 48000;
				info.audioSetting.bitPerSample = 32;
				info.audioSetting.numChannels = 2;
			}
			lock (this.sync)
			{
				this.grabInfo = info;
				if (this.thread == null)
				{
					this.thread = new Thread(this.run);
					this.thread.IsBackground = true;
					this.thread.Start();
				}
			}
			CaptureSourceOnAnalyzed handler = this.OnAnalyzed;
			if (handler != null) handler(true, audio);
			return true;
		}

		public MediaInfo GetGrabInfo()
		{
			return this.grabInfo;
		}

		public ColorFmt GetColorFmt()
		{
			return this.grabInfo.colorFormat;
		}

		public void GetAudioSetting(AudioSetting* setting)
		{
			*setting = this.grabInfo.audioSetting;
		}

		public void SetOutputTexture(Texture texture)
		{
			lock (this.sync) this.outputTexture = texture;
		}

		public void SetOutputAudioPacket(AudioPacket packet)
		{
			lock (this.sync) this.outputPacket = packet;
		}

		public bool HasInterfaceToDevices()
		{
			return true;
		}

		public bool HasDeviceController()
		{
			return true;
		}

		public CaptureOutputFormat GetOutputFormat()
		{
			return CaptureOutputFormat.unknown;
		}

		public CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat()
		{
			return CapturePreviewVideoRenderFormat.standard;
		}

		public CaptureDeviceMode GetCaptureDeviceMode()
		{
			return this.mode;
		}

		/// <summary>モードを変える。Stop は書き出しと再生中のファイルを閉じる</summary>
		public void TransferDeviceCommand(CaptureDeviceMode cmd)
		{
			lock (this.sync)
			{
				this.mode = cmd;
				if (cmd == CaptureDeviceMode.Stop)
					this.closeFiles();
			}
		}

		/// <summary>送り出すフレームをファイルに書きながら録画する</summary>
		public void WriteDeviceToFile(string file_path)
		{
			lock (this.sync)
			{
				this.closeFiles();
				this.recordFile = new FileStream(file_path, FileMode.Create, FileAccess.Write);
				this.mode = CaptureDeviceMode.Record;
			}
		}

		/// <summary>録画したファイルのフレームを終わりまで送り出す</summary>
		public void WriteFileToDevice(string file_path)
		{
			lock (this.sync)
			{
				this.closeFiles();
				this.playbackFile = new FileStream(file_path, FileMode.Open, FileAccess.Read);
				this.mode = CaptureDeviceMode.Play;
			}
		}

		/// <summary>録画をやめ(書いた分は残す)、プレビューを続ける</summary>
		public void CancelWriting()
		{
			lock (this.sync)
			{
				if (this.recordFile == null) return;
				this.closeFiles();
				this.mode = CaptureDeviceMode.Play;
			}
		}

		private void closeFiles()
		{
			if (this.recordFile != null) this.recordFile.Dispose();
			if (this.playbackFile != null) this.playbackFile.Dispose();
			this.recordFile = this.playbackFile = null;
		}

		private void run()
		{
			while (!this.disposed)
			{
				Thread.Sleep((int)(1000.0 / this.grabInfo.frameRate));
				bool video = false, audio = false;
				lock (this.sync)
				{
					if (this.disposed || (this.mode != CaptureDeviceMode.Play && this.mode != CaptureDeviceMode.Record))
						continue;
					video = this.outputTexture != null && this.writeFrame(this.outputTexture);
					audio = this.outputPacket != null && this.grabInfo.hasAudio;
					if (audio) this.writeAudio(this.outputPacket);
					++this.frameCount;
				}
				CaptureSourceOnRenderedVideoData video_handler = this.OnRenderedVideoData;
				CaptureSourceOnRenderedAudioData audio_handler = this.OnRenderedAudioData;
				if (video && video_handler != null) video_handler();
				if (audio && audio_handler != null) audio_handler();
			}
		}

		/// <summary>1フレームを texture に書く(再生中はファイルから、それ以外は動く縞模様)。録画中はファイルにも書く</summary>
		private bool writeFrame(Texture texture)
		{
			uint[] pixels = texture.Pixels;
			byte[] bytes = new byte[pixels.Length * 4];
			if (this.playbackFile != null)
			{
				if (this.playbackFile.Read(bytes, 0, bytes.Length) < bytes.Length)
				{
					this.closeFiles();
					this.mode = CaptureDeviceMode.Stop;
					return false;
				}
				Buffer.BlockCopy(bytes, 0, pixels, 0, bytes.Length);
				return true;
			}
			for (int y = 0; y < texture.Height; ++y)
				for (int x = 0; x < texture.Width; ++x)
					pixels[y * texture.Width + x] = 0xFF000000u | (uint)((x + this.frameCount) & 0xFF) << 16 | (uint)(y & 0xFF) << 8 | (uint)(this.frameCount & 0xFF);
			if (this.recordFile != null)
			{
				Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
				this.recordFile.Write(bytes, 0, bytes.Length);
			}
			return true;
		}

		/// <summary>1フレーム分の 440Hz の音を packet に書く</summary>
		private void writeAudio(AudioPacket packet)
		{
			AudioSetting s = this.grabInfo.audioSetting;
			int count = (int)(s.samplesPerSec / this.grabInfo.frameRate);
			if (packet.samples == null || packet.sampleCount != count)
			{
				packet.samples = (int*)MyAllocHandle.alloc((uint)(count * s.numChannels * 4));
				packet.sampleCount = count;
			}
			long first = this.frameCount * count;
			for (int i = 0; i < count; ++i)
			{
				int v = (int)(Math.Sin(2.0 * Math.PI * 440.0 * (first + i) / s.samplesPerSec) * (int.MaxValue / 8));
				for (int c = 0; c < s.numChannels; ++c)
					packet.samples[i * s.numChannels + c] = v;
			}
		}

		/// <summary>送り出しを止め、ファイルを閉じる</summary>
		public void Dispose()
		{
			lock (this.sync)
			{
				this.disposed = true;
				this.mode = CaptureDeviceMode.Stop;
				this.closeFiles();
			}
		}
	}
}
