/*
 * Plays a local media file through a QTPlayer, drawing its frames into a dynamic texture and
 * handing out audio packets. OnCreateInstanceResource fills a DecodeContext, queues it on the
 * thread pool with local_thread_entry and leaves the state at Creating. Once the state is Created,
 * onPreDraw asks the player to fetch, isReadyToDraw applies pause and checks whether grab data is
 * available, OnDraw copies the current image and draws it, and onRenderAudio returns packets.
 * releaseLoading returns the state to None, and the context object is shared with the work item
 * and used as a lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using melvimex;

namespace MediaPlugins
{
    public sealed partial class QTDecoder : LocalFileSourceElement
    {
        /// <summary>
        /// The vertex, texture and player are used only while the state is Created; releaseLoading
        /// disposes each of them and sets it to null.
        /// </summary>
        private Vertex vertex_;
        private DynamicTexture dynamic_texture_;
        private QTPlayer player = null;
        private QTDecoderResource resource;
        /// <summary>
        /// This is returned by getMediaInfo and cleared by resetMediaInfo. It is copied into each
        /// new DecodeContext when loading starts.
        /// </summary>
        private ValueType media_info = null;

        /// <summary>
        /// A seek sets this flag in onRenderAudio. It stays set until a non-null packet is marked
        /// needReset, and releaseLoading clears it.
        /// </summary>
        bool audioFirstFrameChecker = false;

        #region リソース生成関連
        // クラス内クラス
        class DecodeContext
        {
            /// <summary>
            /// The loading context is created for each OnCreateInstanceResource call and passed as
            /// the thread-pool work item's state. releaseLoading locks on this object itself.
            /// </summary>
            public QTPlayer Player;
            public Vertex Vertex;
            public DynamicTexture Texture;
            public Exception Error;
            public bool Failed;

            public ValueType MediaInfo;

            public long StartTime;
            public bool IsActive;
            public bool IsReady;
            /// <summary>
            /// releaseLoading sets this flag under the context lock when the element is cleared
            /// before loading has reached Created.
            /// </summary>
            public bool CancelRequested;

            // 読み込みで作ったものを解放する
            public void release()
            {
                // Each object is disposed and then set to null, so calling release a second time
                // does nothing.
                if (Player != null) { Player.Dispose(); Player = null; }
                if (Vertex != null) { Vertex.Dispose(); Vertex = null; }
                if (Texture != null) { Texture.Dispose(); Texture = null; }
            }
        };

        /// <summary>
        /// This field holds the context of the most recent load. OnCreateInstanceResource replaces
        /// it, and OnClearInstanceResource sets it to null after releaseLoading has run.
        /// </summary>
        DecodeContext local_thread_params = null;

        // ロード終了後ぽ後始末
        private void releaseLoading()
        {
            // In the Created state the player, vertex and texture sit in this element's fields, so
            // they are disposed here rather than through the context.
            if (this.InstanceResourceState == ResourceState.Created)
            {
                if (player != null) { player.Dispose(); player = null; }
                if (vertex_ != null) { vertex_.Dispose(); vertex_ = null; }
                if (dynamic_texture_ != null) { dynamic_texture_.Dispose(); dynamic_texture_ = null; }
            }
            else
            {
                if(local_thread_params != null)
                {
                    lock (local_thread_params)
                    {
                        // Setting the cancel flag and checking IsActive happen inside one lock on
                        // the context. While IsActive is still true, only the flag is set and
                        // nothing is disposed here.
                        local_thread_params.CancelRequested = true;
                        // 読み込みが終わっていれば、受け取られなかったものをここで解放する
                        if (!local_thread_params.IsActive) local_thread_params.release();
                    }
                }
            }
            audioFirstFrameChecker = false;
            // The state goes back to None whether or not loading had finished, so a later
            // OnCreateInstanceResource starts from scratch.
            this.InstanceResourceState = ResourceState.None;
        }

        #endregion

        /// <summary>
        /// The constructor fills the descriptive Info fields and sets the version to 1.0.0.
        /// </summary>
        public QTDecoder()
            : base()
        {
            Info.Name = "QTDecoder";
            Info.Auth = "DravoNia inc.";
            Info.DetailInfo = "decode video by QuickTime SDK";
            Info.CharCode = "DravoNia.QTDecoder";
            Info.MajorVersion = 1;
            Info.MinorVersion = 0;
            Info.BuildVersion = 0;
        }

        /// <summary>
        /// Logs the call and then runs OnClearInstanceResource, so both dispose paths release any
        /// loading state and move the element to None.
        /// </summary>
        private void dtor()
        {
            Console.WriteLine("Finalize : QuickTime Decoder " + DateTime.Now);
            this.OnClearInstanceResource();
        }

        /// <summary>
        /// Returns a new list on each call, with eleven lowercase extensions written without a
        /// leading dot.
        /// </summary>
        public override sealed List<string> CreateExtList()
        {
            List<string> extList = new List<string>();

            extList.Add("mov");
            extList.Add("3g2");
            extList.Add("3gp");
            extList.Add("dv");
            extList.Add("flc");
            extList.Add("m4v");
            extList.Add("pct");
            extList.Add("m4a");
            extList.Add("aac");
            extList.Add("aif");
            extList.Add("aiff");

            return extList;
        }
        public override sealed PluginResource CreatePluginResource()
        {
            return new QTDecoderResource();
        }

        public override sealed void SetPluginResource(PluginResource res)
        {
            // The cast throws InvalidCastException if the resource is not the type made by
            // CreatePluginResource.
            resource = (QTDecoderResource)res;
        }

        public override sealed void onPreDraw(DrawSchedule next_schedule)
        {
            // 待機 -> 上演開始でも準備をはじめておく
            if (this.InstanceResourceState == ResourceState.Created)
            {
                // Audio is requested only for forward play. For example, a schedule in the PAUSE
                // state fetches with need_audio set to false.
                bool need_audio = (next_schedule.state == PlayState.PLAY_FORWARD);
                player.fetch(
                    next_schedule.isSeeked,
                    need_audio,
                    next_schedule.isStrictMode,
                    next_schedule.timeRemapState,
                    next_schedule.renderTime);
            }
        }

        public override sealed void OnDraw(TargetTexture output, DrawSchedule info)
        {
            // The assertion is checked only in debug builds. Drawing needs the player and texture
            // that exist in the Created state.
            Debug.Assert(this.InstanceResourceState == ResourceState.Created);

            // フレームを描画する
            player.getImage(dynamic_texture_);

            DrawArg arg = new DrawArg();
            arg.Vertex = vertex_;
            arg.RenderingTarget = output;
            arg.Texture0 = dynamic_texture_;
            {
                // Linear filtering is chosen only when the frame size differs from the target
                // size, for example a 1280x720 frame drawn to a 1920x1080 output. When the sizes
                // match, TextureFilter keeps its default value.
                if (dynamic_texture_.Width != output.Width || arg.Texture0.Height != output.Height)
                {
                    arg.TextureFilter = TextureFiltering.Linear;
                }
            }

            Drawing.Draw(arg);
        }

        #region リソース管理

        public override sealed void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            DecodeContext context = new DecodeContext();
            // The context is stored before it is queued, so releaseLoading can cancel it even if
            // the work item has not started yet.
            local_thread_params = context;

            context.MediaInfo = media_info;
            context.IsActive = true;
            // The start time comes from getPlayStartTime applied to the creating schedule.
            // IsActive and IsReady are both true before the work item is queued.
            context.StartTime = getPlayStartTime(schd);
            context.IsReady = true;
            // スレッド起動
            ThreadPool.QueueUserWorkItem(local_thread_entry, local_thread_params);
            this.InstanceResourceState = ResourceState.Creating;
        }
        public override sealed void OnClearInstanceResource()
        {
            Debug.Print("QTDecoder clear! " + fileUri);
            // None に遷移する
            releaseLoading();
            // After releaseLoading has flagged or released the old context, the reference is
            // dropped so the next load uses a fresh one.
            local_thread_params = null;
        }
        public override sealed bool isReadyToDraw(DrawSchedule schd)
        {
            // Pause is applied before the base check, so the player's pause state follows the
            // schedule even when the frame is not yet ready.
            if (this.InstanceResourceState == ResourceState.Created)
            {
                // 一時停止制御
                if (schd.state == PlayState.PAUSE)
                {
                    player.Pause(true);
                }
                else
                {
                    player.Pause(false);
                }
            }
            bool avail = base.isReadyToDraw(schd);
            if (avail)
            {
                if (schd.isStrictMode)
                {
                    if (hasVisual)
                    {
                        // In strict mode, a source with video also needs isUpdate as well as grab
                        // data. An audio-only source needs grab data only.
                        return player.canGetGrabData && player.isUpdate;
                    }
                    else if (hasAudio)
                    {
                        return player.canGetGrabData;
                    }
                    Debug.Assert(false);
                }
                else
                {
                    return player.canGetGrabData;
                }
            }
            // If the base reports that the element is not ready, the method returns false without
            // checking the player.
            return avail;
        }

        public override sealed AudioPacket onRenderAudio(DrawSchedule info)
        {
            // Null is returned when loading has not finished, when the media has no audio, or when
            // nothing is buffered and the silent case does not apply.
            if (this.InstanceResourceState != ResourceState.Created)
            {
                Debug.Print("### ERROR ! in RenderAudio");
                return null;
            }

            if (!player.hasAudio())
            {
                return null;
            }

            // The OR assignment keeps a seek flagged across calls that return no packet, so the
            // next real packet still gets needReset.
            audioFirstFrameChecker |= info.isSeeked;

            // オーディオの出力
            if (player.getAudioBufferedCount() > 0)
            {
                var packet = player.getAudioPacket();
                if (packet != null && audioFirstFrameChecker)
                {
                    packet.needReset = true;
                    audioFirstFrameChecker = false;
                }
                return packet;
            }
            else if (info.isStrictMode)
            {
                // 音声が終了しているが、クロック時刻的にはまだ
                long silent_duration = player.VideoRenderedTime - player.AudioRenderedTime;
                // Silence is produced only when all audio has been rendered and video is ahead.
                // For example, video at 5000, audio rendered at 4800 and audio duration 4800 give
                // silent_duration 200, which becomes one silent packet.
                if (player.AudioDuration <= player.AudioRenderedTime && 0 < silent_duration)
                {
                    // システムクロックの基準で再生を続けられるように、無音の AudioPacket を流す
                    return player.outputSilentPacket(silent_duration);
                }
            }
            return null;
        }

        #endregion
        public override bool isMovieSource
        {
            get { return true; }
        }
        public override bool hasAnotherViewMode
        {
            get { return false; }
        }
        public override sealed ValueType getMediaInfo()
        {
            return media_info;
        }

        public override sealed void resetMediaInfo()
        {
            media_info = null;
        }

        /// <summary>
        /// Both branches run dtor inside try, so base.Dispose still runs with the matching flag
        /// even if dtor throws.
        /// </summary>
        protected override sealed void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
            {
                try
                {
                    dtor();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    dtor();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
