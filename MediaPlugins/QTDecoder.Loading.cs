/*
 * Loads a QuickTime player on a worker thread and hands the results to the decoder on the drawing
 * side. local_thread_entry fills a DecodeContext with the player, media info, vertex and texture,
 * or with the exception, and clears IsActive last under the context lock. isResourceReady polls
 * that flag while the state is Creating, copies the results into the decoder's fields, and moves
 * to Created or back to None. initMediaInfo reads media info synchronously, and both paths leave
 * any failure in Error.
 */
using System;
using System.Threading;
using melvimex;

namespace MediaPlugins
{
    public sealed partial class QTDecoder
    {
        /// <summary>ファイルを読めなかった理由(メディア情報の読み込み、またはリソース生成の失敗)。なければ null</summary>
        public Exception Error { get; private set; }

        // スレッド: StartTime の位置でプレーヤーを開き、頂点とテクスチャを作る
        private void local_thread_entry(object param)
        {
            DecodeContext context = (DecodeContext)param;
            try
            {
                // Any exception from these steps, including texture creation, lands in the catch,
                // so a half-built context is marked Failed and released below.
                context.Player = new QTPlayer(fileUri, context.StartTime);
                MediaInfo info = context.Player.Info;
                context.MediaInfo = info;
                context.Vertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, info.width, info.height);
                context.Texture = new DynamicTexture(info.width, info.height, ColorFmt.A8R8G8B8);
            }
            catch (Exception e)
            {
                context.Error = e;
                context.Failed = true;
            }
            // 取り消しがスレッドの終了後なら、作ったものは releaseLoading が解放する
            lock (context)
            {
                if (context.CancelRequested || context.Failed)
                {
                    context.release();
                }
                // This is written last and with a volatile write, so a thread that sees false
                // through Volatile.Read also sees the fields set above.
                Volatile.Write(ref context.IsActive, false);
            }
        }

        // スレッドが終わっていれば結果を受け取り、Creating から Created (失敗なら None) に遷移する
        public override sealed bool isResourceReady(DrawSchedule schd)
        {
            DecodeContext context = local_thread_params;
            // The && order matters: context is dereferenced only while the state is Creating, when
            // a load is in flight.
            if (this.InstanceResourceState == ResourceState.Creating && !Volatile.Read(ref context.IsActive))
            {
                this.Error = context.Error;
                // Cleared in both outcomes, so the next call does not take the same context again.
                local_thread_params = null;
                if (context.Failed)
                {
                    // Going back to None rather than to Created keeps the element from reporting
                    // ready, and Error keeps the cause.
                    this.InstanceResourceState = ResourceState.None;
                }
                else
                {
                    player = context.Player;
                    vertex_ = context.Vertex;
                    dynamic_texture_ = context.Texture;
                    media_info = context.MediaInfo;
                    this.InstanceResourceState = ResourceState.Created;
                }
            }
            return base.isResourceReady(schd);
        }

        // 複製は元の読み込み中のコンテキストを持たない(複製の解放で元の読み込みを取り消さない)
        public override sealed object deepCopy()
        {
            QTDecoder copy = (QTDecoder)base.deepCopy();
            copy.local_thread_params = null;
            return copy;
        }

        public override sealed void initMediaInfo(bool force_init)
        {
            // Reads only once unless force_init is set. A failure leaves media_info null, so the
            // next unforced call tries again, and a success clears any earlier Error.
            if (media_info == null || force_init)
            {
                try
                {
                    long audio_duration;
                    media_info = QTPlayer.readMediaInfo(fileUri, out audio_duration);
                    this.Error = null;
                }
                catch (Exception e)
                {
                    // メディアでなければ情報なしのまま。理由は Error で見られる
                    this.Error = e;
                    media_info = null;
                }
            }
        }

        public override sealed void setMediaInfo(ValueType info)
        {
            // Stored as given, with no type check, and Error is left untouched.
            media_info = info;
        }
    }
}
