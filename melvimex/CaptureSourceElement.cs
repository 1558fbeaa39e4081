/*
 * Defines the base for elements fed by a capture device. Size, frame rate and the video and audio
 * flags all come from one boxed MediaInfo held in mediaInfo, with a default MediaInfo used while
 * it is null. Derived classes implement device listing, selection, control, file transfer and
 * output hookup. They report device activity through the raise_ helpers, which forward to the
 * public events. The OnRenderedSample methods are empty hooks that subclasses can override.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// キャプチャデバイスから映像・音声を得る要素の基底。大きさなどはデバイスのメディア情報から得る。
	/// </summary>
	public abstract unsafe class CaptureSourceElement : SourceElement
	{
		/// <value>デバイスのメディア情報(MediaInfo)</value>
		protected ValueType mediaInfo;

		#region イベント
		public event CaptureSourceOnAnalyzed OnAnalyzed;
		public event CaptureSourceOnRenderedVideoData OnRenderedVideoData;
		public event CaptureSourceOnRenderedAudioData OnRenderedAudioData;
		public event CaptureSourceOnResolutionChanged OnResolutionChangedEvt;

		protected void raise_OnAnalyzed(bool isVideo, bool isAudio)
		{
			// The delegate is copied to a local first, so a handler removed between the null check
			// and the call cannot cause a NullReferenceException. Each raise_ method uses this
			// pattern.
			CaptureSourceOnAnalyzed handler = this.OnAnalyzed;
			if (handler != null) handler(isVideo, isAudio);
		}
		protected void raise_OnRenderedVideoData()
		{
			CaptureSourceOnRenderedVideoData handler = this.OnRenderedVideoData;
			if (handler != null) handler();
		}
		protected void raise_OnRenderedAudioData()
		{
			CaptureSourceOnRenderedAudioData handler = this.OnRenderedAudioData;
			if (handler != null) handler();
		}
		protected void raise_OnResolutionChangedEvt(int width, int height)
		{
			CaptureSourceOnResolutionChanged handler = this.OnResolutionChangedEvt;
			if (handler != null) handler(width, height);
		}
		#endregion

		#region メディア情報
		private MediaInfo info
		{
			// MediaInfo is a value type, so a null field yields default values: zero width, height
			// and frame rate, and false flags. A boxed value of any other type makes the cast
			// throw InvalidCastException.
			get { return (this.mediaInfo != null) ? (MediaInfo)this.mediaInfo : new MediaInfo(); }
		}
		public override int Width
		{
			get { return this.info.width; }
		}
		public override int Height
		{
			get { return this.info.height; }
		}
		public override double FrameRate
		{
			get { return this.info.frameRate; }
		}
		public virtual bool HasVideo
		{
			// MarshalAs U1 marshals the bool as one byte for callers across interop; the other
			// bool members carry the same attribute.
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.info.hasVideo; }
		}
		public virtual bool HasAudio
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.info.hasAudio; }
		}
		public virtual bool IsInterlaced
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.info.isInterlaced; }
		}
		public virtual int AspectRatioX
		{
			get { return this.info.aspectRatioX; }
		}
		public virtual int AspectRatioY
		{
			get { return this.info.aspectRatioY; }
		}
		public override bool hasVisual
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.HasVideo; }
		}
		public override bool hasAudio
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.HasAudio; }
		}
		public abstract ValueType getMediaInfo();
		#endregion

		#region デバイス
		/// <summary>
		/// Unlike the abstract shutdown, this has an empty body, so subclasses need not override
		/// setup.
		/// </summary>
		public virtual void SetUpInterfaceToDevices()
		{
		}
		public abstract void ShutDownInterfaceToDevices();
		public abstract SortedList<string, string> GetConnectedVideoDevicesNameList();
		public abstract SortedList<string, string> GetConnectedAudioDevicesNameList();
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool ChooseDevice(string video_device, string audio_device);
		public abstract void TransferDeviceCommand(CaptureDeviceMode cmd);
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool HasInterfaceToDevices();
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool HasDeviceController();
		public abstract void WriteDeviceToFile(string file_path);
		public abstract void WriteFileToDevice(string file_path);
		public abstract void CancelWriting();
		public abstract CaptureDeviceMode GetCaptureDeviceMode();
		public abstract ColorFmt GetColorFmt();
		public abstract void SetOutputTexture(Texture texture);
		/// <summary>
		/// The implementation writes the audio format into memory owned by the caller; CaptureGraph
		/// passes the address of a stack variable.
		/// </summary>
		public abstract void GetAudioSetting(AudioSetting* setting);
		public abstract void SetOutputAudioPacket(AudioPacket packet);
		public abstract PixelShader GetYUY2ToRGBPixelShader();
		public abstract StaticTexture GetMaskTexture();
		public abstract CaptureOutputFormat GetOutputFormat();
		public abstract CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat();
		#endregion

		#region デバイスからの通知
		public abstract void OnAnalyzedGrabInfo(bool isVideo, bool isAudio);
		public abstract void OnResolutionChanged(int width, int height);
		/// <summary>
		/// These are empty by default, so a subclass that does not override them ignores
		/// rendered-sample notifications.
		/// </summary>
		public virtual void OnRenderedSampleVideoData()
		{
		}
		public virtual void OnRenderedSampleAudioData()
		{
		}
		#endregion
	}
}
