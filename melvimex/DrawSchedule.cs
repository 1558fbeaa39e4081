/*
 * Carries the timing and state flags of one draw or audio request, passed to element methods such
 * as isResourceReady and ControlInstanceResource; its times are in nanoseconds.
 */
namespace melvimex
{
	/// <summary>
	/// 描画・音声出力の予定(時間の単位はナノ秒)
	/// </summary>
	public class DrawSchedule
	{
		/// <summary>描画するメディア上の時間</summary>
		public long renderTime;
		/// <summary>親要素が再生区間にあるならtrue</summary>
		public bool isParentPlayTime;
		public bool isRootElement;
		/// <summary>フレームを落とさずに描画するならtrue</summary>
		public bool isStrictMode;
		/// <summary>シークした直後ならtrue</summary>
		public bool isSeeked;
		public PlayState state;
		public TimeRemapState timeRemapState;
	}
}
