/*
 * A plain value struct of media properties; durations are in nanoseconds, the aspect ratio is the
 * pair aspectRatioX to aspectRatioY, and audioSetting describes the audio stream.
 */
namespace melvimex
{
	/// <summary>
	/// メディア(ファイル・キャプチャデバイス)の情報。ValueType として受け渡す。
	/// 時間の単位はナノ秒。
	/// </summary>
	public struct MediaInfo
	{
		public int width;
		public int height;
		public double frameRate;
		public long duration;
		public bool hasVideo;
		public bool hasAudio;
		public bool isInterlaced;
		public int aspectRatioX;
		public int aspectRatioY;
		public ColorFmt colorFormat;
		public AudioSetting audioSetting;
	}
}
