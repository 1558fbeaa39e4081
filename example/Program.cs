/*
 * Takes a media file and a project path, opens the file through QTDecoder and prints its media
 * info. It then draws one frame at the middle of the media: it schedules it and polls until the
 * decoder is ready. It prints the centre pixel and the first audio samples, saves the project, and
 * releases everything. The plugin resource must be set before the file is opened, and
 * ControlInstanceResource and onPreDraw must come before the readiness poll.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using melvimex;
using MediaPlugins;

namespace QTExample
{
	/// <summary>QTDecoder のホスト側: メディア情報、1フレームの描画と音声、プロジェクトの保存</summary>
	internal static class Program
	{
		private static unsafe int Main(string[] args)
		{
			// Exit codes: 2 for wrong usage, 1 when the decoder fails or times out, 0 on success.
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: QTExample <media file> <project.xml>");
				return 2;
			}
			QTDecoder decoder = new QTDecoder();
			PluginResource resource = decoder.CreatePluginResource();
			decoder.SetPluginResource(resource);
			decoder.fileUri = Path.GetFullPath(args[0]);
			decoder.initMediaInfo(false);
			ValueType boxed = decoder.getMediaInfo();
			// getMediaInfo returns a boxed struct or null; on null a default MediaInfo with zeroed
			// fields is printed instead.
			MediaInfo info = (boxed != null) ? (MediaInfo)boxed : new MediaInfo();
			// Duration is divided by 1e9 for seconds, e.g. 5000000000 prints 5.
			Console.WriteLine("media: {0}x{1}, {2} fps, {3} s, video {4}, audio {5} ({6} Hz, {7} ch)",
				info.width, info.height, info.frameRate, info.duration / 1.0E+9, info.hasVideo, info.hasAudio,
				info.audioSetting.samplesPerSec, info.audioSetting.numChannels);

			// 再生区間の中ほどを再生中として描く
			DrawSchedule schd = new DrawSchedule();
			// Half the duration, e.g. 10 s of media is drawn at 5 s.
			schd.renderTime = info.duration / 2;
			schd.state = PlayState.PLAY_FORWARD;
			schd.isSeeked = true;
			schd.isStrictMode = true;
			decoder.ControlInstanceResource(schd, info.audioSetting);
			decoder.onPreDraw(schd);
			Stopwatch watch = Stopwatch.StartNew();
			while (!decoder.isReadyToDraw(schd))
			{
				// Gives up when the resource state falls back to None or after 30 s; the message
				// shows decoder.Error when set, else "timed out".
				if (decoder.InstanceResourceState == ResourceState.None || watch.Elapsed.TotalSeconds > 30)
				{
					Console.Error.WriteLine("decoder failed: " + (decoder.Error != null ? decoder.Error.Message : "timed out"));
					decoder.ClearInstanceResource();
					return 1;
				}
				Thread.Sleep(10);
			}
			Console.WriteLine("ready at {0} s after {1} ms", schd.renderTime / 1.0E+9, watch.ElapsedMilliseconds);

			using (TargetTexture target = new TargetTexture(decoder.Width, decoder.Height, decoder.Width, decoder.Height))
			{
				decoder.OnDraw(target, schd);
				int x = target.Width / 2, y = target.Height / 2;
				// Pixels are row-major, so the centre is y*Width+x, e.g. 640x480 reads index
				// 240*640+320 = 153920; an empty texture prints 0.
				Console.WriteLine("frame: {0}x{1}, pixel ({2},{3}) = 0x{4:X8}", target.Width, target.Height, x, y,
					(target.Pixels.Length > 0) ? target.Pixels[y * target.Width + x] : 0);
			}

			using (AudioPacket packet = decoder.onRenderAudio(schd))
			{
				if (packet == null)
				{
					Console.WriteLine("audio: none");
				}
				else
				{
					Console.Write("audio: {0} samples/channel, {1} Hz, {2} ch, reset {3}:", packet.sampleCount, packet.samplesPerSec, packet.numChannels, packet.needReset);
					// The loop bound counts every channel, e.g. 1024 samples in stereo gives 2048
					// values, of which the first 8 are printed.
					for (int i = 0; i < Math.Min(8, packet.sampleCount * packet.numChannels); ++i) Console.Write(" " + packet.samples[i]);
					Console.WriteLine();
				}
			}

			using (ProjectWriter writer = new ProjectWriter(args[1]))
			{
				decoder.save(writer);
			}
			Console.WriteLine("project: " + Path.GetFullPath(args[1]));

			// The decoder is released before the plugin resource it was given at the start.
			decoder.ClearInstanceResource();
			decoder.Dispose();
			resource.Dispose();
			return 0;
		}
	}
}
