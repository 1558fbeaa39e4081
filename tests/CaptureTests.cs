/*
 * Drives a CaptureGraph from Engine.CreateCaptureGraph through device choice, play, pause, stop,
 * recording, a resolution change and shutdown. It counts the graph's start, stop and frame events
 * in the fields. Frames come in while the test thread waits, so the tests poll with waitFor and
 * check for quiet with assertNoFrames. xUnit makes a new instance for each test, so the counters
 * start at zero every time.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace melvimex.Tests
{
	public class CaptureTests
	{
		/// <summary>
		/// started holds the target from the latest onStartRendering; frames is raised with
		/// Interlocked.Increment.
		/// </summary>
		private IRenderTarget started;
		private int starts, stops, frames;

		/// <summary>Engine から作ったグラフで、一覧にあるビデオデバイスと録音デバイスのコンボの項目を選ぶ</summary>
		private CaptureGraph chooseDevices()
		{
			CaptureGraph graph = Engine.CreateCaptureGraph();
			graph.onStartRendering += (g, video, target, audio) => { started = target; ++starts; };
			graph.onStopRendering += g => ++stops;
			graph.onRendered += target => Interlocked.Increment(ref frames);
			// Takes the first listed video device and the first item of the device combo. An
			// unknown name must be refused without starting rendering; only the real name starts
			// it.
			string video_device = graph.GetConnectedVideoDevicesNameList().Keys[0];
			ParamComboBox devices = (ParamComboBox)graph.findParam(CaptureGraph.DeviceSelectCharCode);
			devices.ValueNotAnimated = devices.Items.Keys[0];
			Assert.False(graph.OnChooseDevice("no such camera"));
			Assert.Equal(0, starts);
			Assert.True(graph.OnChooseDevice(video_device));
			return graph;
		}

		/// <summary>
		/// Checks the condition up to 100 times, 10 ms apart, about one second, then returns its
		/// final value, so a timeout fails the assert and does not hang.
		/// </summary>
		private static bool waitFor(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); ++i) Thread.Sleep(10);
			return condition();
		}

		/// <summary>しばらく待っても onRendered が来ないこと(命令の前に出たフレームは待ち流す)</summary>
		private void assertNoFrames()
		{
			// The first 60 ms let frames already on their way arrive; only frames in the next 150
			// ms count.
			Thread.Sleep(60);
			int before = frames;
			Thread.Sleep(150);
			Assert.Equal(before, frames);
		}

		[Fact]
		public void ChoosingStartsRenderingAtTheDeviceSizeAndFramesFlowOnlyWhilePlaying()
		{
			using (CaptureGraph graph = chooseDevices())
			{
				Assert.Equal(1, starts);
				Assert.True(graph.Width > 0 && graph.HasVideo && graph.HasAudio);
				Assert.Equal(graph.Width, started.Width);
				Assert.Equal(graph.Height, started.Height);
				Assert.NotNull(graph.GetYUY2ToRGBPixelShader());
				Assert.Equal(0xFFFFFFFFu, graph.GetMaskTexture().Pixels[0]);

				graph.Play();
				Assert.Equal(CaptureDeviceMode.Play, graph.GetCaptureDeviceMode());
				Assert.True(waitFor(() => frames >= 2));
				TargetTexture target = (TargetTexture)started;
				Assert.NotNull(target.LastDrawArg.Texture0);
				// An opaque alpha byte in the first pixel shows that Draw copied a captured frame
				// into the target.
				Assert.Equal(0xFF000000u, target.Pixels[0] & 0xFF000000u);
				// While playing, the graph is a key in SoundDevice.buffers, which is read under
				// its lock.
				lock (SoundDevice.buffers) Assert.True(SoundDevice.buffers.ContainsKey(graph));

				graph.Pause();
				Assert.Equal(CaptureDeviceMode.Pause, graph.GetCaptureDeviceMode());
				assertNoFrames();
				graph.Play();
				// Delivery must resume until four frames in all have been counted.
				Assert.True(waitFor(() => frames >= 4));
				graph.Stop();
				Assert.Equal(CaptureDeviceMode.Stop, graph.GetCaptureDeviceMode());
				assertNoFrames();
			}
		}

		[Fact]
		public void RecordingWritesDeliveredFramesUntilCancelled()
		{
			string path = Path.GetTempFileName();
			try
			{
				using (CaptureGraph graph = chooseDevices())
				{
					graph.WriteDeviceToFile(path);
					Assert.Equal(CaptureDeviceMode.Record, graph.GetCaptureDeviceMode());
					Assert.True(waitFor(() => frames >= 3));
					graph.CancelWriting();
					Assert.Equal(CaptureDeviceMode.Play, graph.GetCaptureDeviceMode());
					// The length is taken right after CancelWriting and must not change while more
					// frames arrive. It must also be a whole number of frames of width * height *
					// 4 bytes, at least three of them.
					long length = new FileInfo(path).Length;
					Assert.True(waitFor(() => frames >= 6));
					Assert.Equal(length, new FileInfo(path).Length);
					Assert.True(length >= 3L * graph.Width * graph.Height * 4);
					Assert.Equal(0L, length % (graph.Width * graph.Height * 4));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ResolutionChangeRestartsRenderingAndShutdownStopsItOnce()
		{
			// Counts are compared with the value before the test, not with zero.
			int held = CaptureGraphCounter.Count;
			CaptureGraph graph = chooseDevices();
			Assert.Equal(held + 1, CaptureGraphCounter.Count);
			IRenderTarget first = started;

			// Reporting the same size still restarts rendering: one stop, a second start and a new
			// target, while the counter stays at held + 1.
			graph.OnResolutionChanged(graph.Width, graph.Height);
			Assert.Equal(1, stops);
			Assert.Equal(2, starts);
			Assert.NotSame(first, started);
			Assert.Equal(held + 1, CaptureGraphCounter.Count);

			graph.Play();
			Assert.True(waitFor(() => frames >= 1));
			// Shutdown stops rendering a second time, gives back the counted graph and drops the
			// graph's sound buffer.
			graph.ShutDownInterfaceToDevices();
			Assert.Equal(2, stops);
			Assert.Equal(held, CaptureGraphCounter.Count);
			lock (SoundDevice.buffers) Assert.False(SoundDevice.buffers.ContainsKey(graph));
			graph.Dispose();
		}

		[Fact]
		public void LeavingThePlayTimeReleasesTheResourcesOnce()
		{
			int held = CaptureGraphCounter.Count;
			using (CaptureGraph graph = chooseDevices())
			{
				// Time 1000 is the out point, which counts as outside the play time, as in
				// ElementTests.
				graph.setInOutPoint(0, 1000);
				graph.ControlInstanceResource(new DrawSchedule { renderTime = 1000 }, new AudioSetting());
				Assert.Equal(1, stops);
				Assert.Equal(held, CaptureGraphCounter.Count);
				Assert.Equal(ResourceState.None, graph.InstanceResourceState);
			}
			// Disposing after the resources were already released fires no second stop.
			Assert.Equal(1, stops);
		}
	}
}
