/*
 * Answers the size, frame rate and video and audio flags of a local file from the MediaInfo struct
 * that getMediaInfo returns.
 */
using System;
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// ローカルファイルを読む要素の基底。大きさ・フレームレート・映像と音声の有無はメディア情報から得る。
	/// </summary>
	public abstract class LocalFileSourceElement : FileSourceElement
	{
		/// <summary>
		/// getMediaInfo runs again on every property read; a null result yields a zeroed MediaInfo,
		/// so width, height and frame rate read 0 and both flags read false.
		/// </summary>
		private MediaInfo mediaInfo
		{
			get
			{
				ValueType info = this.getMediaInfo();
				return (info != null) ? (MediaInfo)info : new MediaInfo();
			}
		}

		public override int Width
		{
			get { return this.mediaInfo.width; }
		}
		public override int Height
		{
			get { return this.mediaInfo.height; }
		}
		public override double FrameRate
		{
			get { return this.mediaInfo.frameRate; }
		}
		public override bool hasVisual
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.mediaInfo.hasVideo; }
		}
		public override bool hasAudio
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.mediaInfo.hasAudio; }
		}
	}
}
