/*
 * Runs QTDecoder end to end against a small clip that ffmpeg generates in a per-instance temporary
 * directory, which Dispose removes. initMediaInfo reads the size, rate and duration.
 * ControlInstanceResource starts loading, isReadyToDraw is polled until the frame is ready, and
 * OnDraw and onRenderAudio then give a frame and audio for a schedule. Further tests cover a seek
 * through onPreDraw, ClearInstanceResource, disposing a copy while loading, the error state for a
 * file that is not media, and the file paths that save writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using MediaPlugins;
using Xunit;

namespace melvimex.Tests
{
	public class QTDecoderTests : IDisposable
	{
		/// <summary>
		/// xUnit constructs the class for each test, so every test gets its own directory.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "qtdecoder_" + Guid.NewGuid().ToString("N"));

		public QTDecoderTests()
		{
			Directory.CreateDirectory(this.dir);
		}

		public void Dispose()
		{
			Directory.Delete(this.dir, true);
		}

		// 0〜0.5秒は赤、0.5〜1秒は青の 16x12・10fps の映像と 8kHz の音声 (可逆)
		private string makeClip()
		{
			string path = Path.Combine(this.dir, "clip.mov");
			// ffmpeg must be on the path; the clip lasts 1 s with 10 frames.
			Process p = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y -f lavfi -i \"color=c=red:s=16x12:r=10:d=0.5,format=rgb24[a];color=c=blue:s=16x12:r=10:d=0.5,format=rgb24[b];[a][b]concat[out0]\" -f lavfi -i sine=frequency=440:sample_rate=8000 -t 1 -shortest -c:v qtrle -c:a pcm_s16le \"" + path + "\"") { UseShellExecute = false });
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
			return path;
		}

		private static DrawSchedule at(double seconds, bool seeked)
		{
			DrawSchedule schd = new DrawSchedule();
			// Seconds are converted to nanoseconds.
			schd.renderTime = (long)(seconds * 1.0E+9);
			schd.state = PlayState.PLAY_FORWARD;
			schd.isSeeked = seeked;
			schd.isStrictMode = true;
			return schd;
		}

		private static bool waitReady(QTDecoder decoder, DrawSchedule schd)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!decoder.isReadyToDraw(schd))
			{
				// Gives up when loading drops back to None or after 30 s, polling every 10 ms.
				if (decoder.InstanceResourceState == ResourceState.None || watch.Elapsed.TotalSeconds > 30) return false;
				Thread.Sleep(10);
			}
			return true;
		}

		private static uint drawPixel(QTDecoder decoder, DrawSchedule schd)
		{
			using (TargetTexture target = new TargetTexture(decoder.Width, decoder.Height, decoder.Width, decoder.Height))
			{
				decoder.OnDraw(target, schd);
				// The clip is a solid color, so the middle pixel stands for the whole frame.
				return target.Pixels[target.Pixels.Length / 2];
			}
		}

		[Fact]
		public unsafe void LifecycleDrawsTheFrameAtThePlayTimeAndRendersAudio()
		{
			QTDecoder decoder = new QTDecoder();
			decoder.fileUri = this.makeClip();
			decoder.initMediaInfo(false);
			MediaInfo info = (MediaInfo)decoder.getMediaInfo();
			Assert.Equal(new[] { 16, 12, 8000 }, new[] { info.width, info.height, info.audioSetting.samplesPerSec });
			Assert.Equal(10.0, info.frameRate);
			Assert.Equal(1000000000L, info.duration);

			DrawSchedule schd = at(0.75, true);
			decoder.ControlInstanceResource(schd, info.audioSetting);
			Assert.True(waitReady(decoder, schd));
			// At 0.75 s the pixel should be the blue half's.
			Assert.Equal(0xFF0000FFu, drawPixel(decoder, schd));
			using (AudioPacket packet = decoder.onRenderAudio(schd))
			{
				// 800 samples is 8000 Hz over the 10 fps rate.
				Assert.Equal(800, packet.sampleCount);
				// The schedule is marked as seeked, so the packet asks for a reset.
				Assert.True(packet.needReset);
				// The second sample is checked because the sine may start at zero.
				Assert.NotEqual(0, packet.samples[1]);
			}

			// シークした先のフレームを描く
			schd = at(0.25, true);
			decoder.onPreDraw(schd);
			// After onPreDraw with a seeked schedule, the frame is ready at once without polling.
			Assert.True(decoder.isReadyToDraw(schd));
			Assert.Equal(0xFFFF0000u, drawPixel(decoder, schd));

			decoder.ClearInstanceResource();
			Assert.Equal(ResourceState.None, decoder.InstanceResourceState);
		}

		[Fact]
		public void DisposingACopyMadeWhileLoadingLeavesTheOriginalLoading()
		{
			QTDecoder decoder = new QTDecoder();
			decoder.fileUri = this.makeClip();
			decoder.initMediaInfo(false);
			DrawSchedule schd = at(0.25, true);
			decoder.ControlInstanceResource(schd, new AudioSetting());
			((QTDecoder)decoder.deepCopy()).Dispose();
			Assert.True(waitReady(decoder, schd));
			Assert.Equal(0xFFFF0000u, drawPixel(decoder, schd));
			decoder.ClearInstanceResource();
		}

		[Fact]
		public void FileThatIsNotMediaEndsInTheErrorPath()
		{
			string path = Path.Combine(this.dir, "text.mov");
			File.WriteAllText(path, "not a movie");
			QTDecoder decoder = new QTDecoder();
			decoder.fileUri = path;
			// initMediaInfo is not called first; loading by itself reaches the error.
			decoder.ControlInstanceResource(at(0, true), new AudioSetting());
			Assert.False(waitReady(decoder, at(0, true)));
			Assert.Equal(ResourceState.None, decoder.InstanceResourceState);
			Assert.IsType<InvalidDataException>(decoder.Error);

			// Reading media info from the bad file gives null info and a width of 0.
			decoder.initMediaInfo(true);
			Assert.Null(decoder.getMediaInfo());
			Assert.Equal(0, decoder.Width);

			// 読めるファイルに置き換えて読み直すと失敗の理由は消える
			File.Copy(this.makeClip(), path, true);
			decoder.initMediaInfo(true);
			Assert.Equal(16, decoder.Width);
			// A successful reload clears the stored error.
			Assert.Null(decoder.Error);
		}

		[Fact]
		public void SavedProjectReadsBackThroughTheLoaders()
		{
			QTDecoder decoder = new QTDecoder();
			// The file need not exist, because save only writes paths.
			decoder.fileUri = Path.Combine(this.dir, "media", "my clip.mov");
			decoder.proxyFileUri = Path.Combine(this.dir, "proxy.mov");
			string project = Path.Combine(this.dir, "project", "p.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(project));
			using (ProjectWriter writer = new ProjectWriter(project))
			{
				decoder.save(writer);
			}
			using (XmlReader reader = XmlReader.Create(project))
			{
				// Positions the reader on the root element before the loaders read it.
				reader.MoveToContent();
				Assert.Equal(decoder.fileUri, FileSourceElement.loadFileUri(reader));
				// The relative path is computed from the project's directory, and the space is
				// kept as written.
				Assert.Equal("../media/my clip.mov", FileSourceElement.loadFileRelativeUri(reader));
				Assert.Equal(decoder.proxyFileUri, FileSourceElement.loadProxyFileUri(reader));
				Assert.Equal("QTDecoder", FileSourceElement.loadFileElementName(reader));
				Assert.Equal("DravoNia.QTDecoder", FileSourceElement.loadFileElementCharCode(reader));
			}
		}
	}
}
