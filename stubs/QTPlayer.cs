// Stand-in for QuickTime's movie player (QTPlayer): hands the work on to Debian's ffprobe / ffmpeg, run as
// processes — media info, the frame at a time as BGRA, the audio as signed 32-bit interleaved samples.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace melvimex
{
	public class QTPlayer : IDisposable
	{
		private readonly string path;
		private readonly MediaInfo info;
		private readonly long audioDuration;
		private readonly Queue<AudioPacket> audioPackets = new Queue<AudioPacket>();
		private byte[] frame;
		private long frameIndex = -1;

		/// <summary>ファイルを開き、start_time のフレームと音声を用意する</summary>
		public QTPlayer(string path, long start_time)
		{
			this.path = path;
			this.info = readMediaInfo(path, out this.audioDuration);
			this.fetch(true, this.info.hasAudio, true, TimeRemapState.NoTimeRemap, start_time);
		}

		public MediaInfo Info { get { return this.info; } }
		public bool canGetGrabData { get { return !this.info.hasVideo || this.frame != null; } }
		/// <summary>最後に求められた時刻のフレームを持っているなら true</summary>
		public bool isUpdate { get; private set; }
		/// <summary>映像を用意した区間の終わり</summary>
		public long VideoRenderedTime { get; private set; }
		/// <summary>音声を出した区間の終わり</summary>
		public long AudioRenderedTime { get; private set; }
		public long AudioDuration { get { return this.audioDuration; } }

		/// <summary>ffprobe でメディア情報を読む。メディアでなければ InvalidDataException</summary>
		public static MediaInfo readMediaInfo(string path, out long audio_duration)
		{
			string text = System.Text.Encoding.UTF8.GetString(run("ffprobe", "-v error -show_entries stream=codec_type,width,height,avg_frame_rate,sample_rate,channels,duration:format=duration -of compact=p=0 " + quote(path)));
			MediaInfo mi = new MediaInfo();
			audio_duration = 0;
			foreach (string line in text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Dictionary<string, string> v = new Dictionary<string, string>();
				foreach (string kv in line.Trim().Split('|'))
				{
					int eq = kv.IndexOf('=');
					if (eq > 0) v[kv.Substring(0, eq)] = kv.Substring(eq + 1);
				}
				string type;
				v.TryGetValue("codec_type", out type);
				if (type == "video" && !mi.hasVideo)
				{
					mi.hasVideo = true;
					mi.width = int.Parse(v["width"]);
					mi.height = int.Parse(v["height"]);
					string[] rate = v["avg_frame_rate"].Split('/');
					double den = number(rate[1]);
					mi.frameRate = (den != 0) ? number(rate[0]) / den : 0;
				}
				else if (type == "audio" && !mi.hasAudio)
				{
					mi.hasAudio = true;
					mi.audioSetting.samplesPerSec = int.Parse(v["sample_rate"]);
					mi.audioSetting.numChannels = int.Parse(v["channels"]);
					mi.audioSetting.bitPerSample = 32;
					audio_duration = (long)(number(v["duration"]) * 1.0E+9);
				}
				else if (type == null && v.ContainsKey("duration"))
				{
					mi.duration = (long)(number(v["duration"]) * 1.0E+9);
				}
			}
			if (!mi.hasVideo && !mi.hasAudio) throw new InvalidDataException(path + ": no video or audio stream");
			return mi;
		}

		/// <summary>time のフレームを用意し、need_audio なら time からの1フレーム分の音声を積む</summary>
		public unsafe void fetch(bool is_seeked, bool need_audio, bool is_strict, TimeRemapState remap, long time)
		{
			long span = (this.info.frameRate > 0) ? (long)(1.0E+9 / this.info.frameRate) : 100000000;
			if (this.info.hasVideo)
			{
				long index = (long)Math.Floor(time * this.info.frameRate / 1.0E+9 + 1.0E-6);
				if (index != this.frameIndex)
				{
					// -ss より前の時刻のフレームは捨てられるので、フレームの始まりの少し前から読む
					double seek = Math.Max(0.0, index / this.info.frameRate - 1.0E-4);
					byte[] data = run("ffmpeg", "-v error -ss " + seconds(seek) + " -i " + quote(this.path) + " -frames:v 1 -f rawvideo -pix_fmt bgra -");
					bool got = data.Length >= this.info.width * this.info.height * 4;
					if (got) { this.frame = data; this.frameIndex = index; }
					this.isUpdate = got;
				}
			}
			this.VideoRenderedTime = time + span;
			if (is_seeked)
			{
				while (this.audioPackets.Count > 0) this.audioPackets.Dequeue().Dispose();
				this.AudioRenderedTime = time;
			}
			if (need_audio && this.info.hasAudio && this.AudioRenderedTime < this.VideoRenderedTime && this.AudioRenderedTime < this.audioDuration)
			{
				long from = this.AudioRenderedTime;
				byte[] data = run("ffmpeg", "-v error -ss " + seconds(from / 1.0E+9) + " -i " + quote(this.path) + " -t " + seconds((this.VideoRenderedTime - from) / 1.0E+9) + " -vn -f s32le -acodec pcm_s32le -");
				int count = data.Length / 4 / this.info.audioSetting.numChannels;
				if (count > 0)
				{
					AudioPacket packet = this.newPacket(count);
					Marshal.Copy(data, 0, (IntPtr)packet.samples, count * this.info.audioSetting.numChannels * 4);
					this.audioPackets.Enqueue(packet);
				}
				// 出せる音声がもうなければ終わりまで出したとする
				this.AudioRenderedTime = (count > 0) ? from + count * 1000000000L / this.info.audioSetting.samplesPerSec : this.audioDuration;
			}
		}

		public unsafe void getImage(DynamicTexture texture)
		{
			if (this.frame == null) return;
			fixed (byte* pixels = this.frame)
			{
				texture.Transfer(pixels, this.info.width * 4, this.info.height);
			}
		}

		/// <summary>同期してデコードするので、止めておく再生はない</summary>
		public void Pause(bool pause)
		{
		}

		public bool hasAudio()
		{
			return this.info.hasAudio;
		}

		public int getAudioBufferedCount()
		{
			return this.audioPackets.Count;
		}

		public AudioPacket getAudioPacket()
		{
			return (this.audioPackets.Count > 0) ? this.audioPackets.Dequeue() : null;
		}

		/// <summary>duration ナノ秒分の無音</summary>
		public unsafe AudioPacket outputSilentPacket(long duration)
		{
			int count = (int)(duration * this.info.audioSetting.samplesPerSec / 1000000000L);
			AudioPacket packet = this.newPacket(count);
			for (int i = 0; i < count * this.info.audioSetting.numChannels; ++i) packet.samples[i] = 0;
			this.AudioRenderedTime += duration;
			return packet;
		}

		public void Dispose()
		{
			while (this.audioPackets.Count > 0) this.audioPackets.Dequeue().Dispose();
			this.frame = null;
		}

		private unsafe AudioPacket newPacket(int count)
		{
			AudioPacket packet = new AudioPacket(this.info.audioSetting.samplesPerSec, this.info.audioSetting.numChannels);
			packet.samples = (int*)MyAllocHandle.alloc((uint)(count * this.info.audioSetting.numChannels * 4));
			packet.sampleCount = count;
			return packet;
		}

		private static byte[] run(string exe, string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo(exe, args);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			using (Process p = Process.Start(psi))
			{
				var error = p.StandardError.ReadToEndAsync();
				MemoryStream output = new MemoryStream();
				p.StandardOutput.BaseStream.CopyTo(output);
				p.WaitForExit();
				if (p.ExitCode != 0) throw new InvalidDataException(error.Result.Trim());
				return output.ToArray();
			}
		}

		private static string quote(string s) { return "\"" + s.Replace("\"", "\\\"") + "\""; }
		private static string seconds(double s) { return s.ToString("0.######", CultureInfo.InvariantCulture); }
		private static double number(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }
	}
}
