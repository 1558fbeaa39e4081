/*
 * A capture source whose drawing, loading and audio overrides do nothing and always report
 * readiness; the real work goes through a DShowCapture object. SetUpInterfaceToDevices creates
 * that object, subscribes four of its events and sets the state to Created.
 * ShutDownInterfaceToDevices unsubscribes them, disposes the object and sets the state to None.
 * The device-list and HasInterfaceToDevices queries create the capture object on demand. The other
 * device calls either check it for null or expect it to exist already. Capture events are
 * forwarded through the matching raise_ methods.
 */
using System.Collections.Generic;
using melvimex;

namespace MediaPlugins
{
    public sealed class SourceCaptor : CaptureSourceElement
    {
        /// <summary>
        /// This field is null until SetUpInterfaceToDevices runs and again after
        /// ShutDownInterfaceToDevices. Every method that delegates to it depends on that set-up.
        /// </summary>
        DShowCapture dshow_ = null;
        /// <summary>
        /// This field is set by SetPluginResource and read by the shader and mask getters.
        /// </summary>
        SourceCaptorResource resource_;

        // コンストラクタ
        public SourceCaptor()
            : base()
        {
            Info.Name = "SourceCaptor";
            Info.Auth = "DravoNia inc.";
            Info.DetailInfo = "source captor";
            Info.CharCode = "DravoNia.SourceCaptor";
            Info.MajorVersion = 1;
            Info.MinorVersion = 0;
            Info.BuildVersion = 0;
        }

        void releaseLoading()
        {
            // Releasing the loading state here only shuts down the device interface; no other
            // state is held.
            this.ShutDownInterfaceToDevices();
        }

        #region リソース生成関連

        public override sealed PluginResource CreatePluginResource()
        {
            return new SourceCaptorResource();
        }

        public override sealed void SetPluginResource(PluginResource res)
        {
            // The cast throws InvalidCastException if the resource is not a SourceCaptorResource.
            resource_ = (SourceCaptorResource)res;
        }

        /// <summary>
        /// 描画命令
        /// </summary>
        /// <param name="output">描画先レンダリングターゲット</param>
        /// <param name="info">ドロースケジュール情報</param>
        public override sealed void OnDraw(TargetTexture output, DrawSchedule info)
        {
            /* do nothing */
        }
        /// <summary>
        /// リソースの読み込み
        /// </summary>
        /// <param name="schd">スケジュール情報</param>
        public override sealed void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            /* do nothing */
        }
        /// <summary>
        /// リソースの解放
        /// </summary>
        public override sealed void OnClearInstanceResource()
        {
            /* do nothing */
        }
        /// <summary>
        /// 描画可能か
        /// </summary>
        /// <returns>描画可</returns>
        public override sealed bool isReadyToDraw(DrawSchedule schd)
        {
            // Always returns true whatever the schedule, so this element never holds back a draw.
            return true;
        }
        /// <summary>
        /// リソースが準備できているか
        /// </summary>
        /// <returns>準備完了</returns>
        public override sealed bool isResourceReady(DrawSchedule schd)
        {
            // Also unconditionally true, because OnCreateInstanceResource loads nothing.
            return true;
        }
        /// <summary>
        /// オーディオ出力命令
        /// </summary>
        /// <param name="info">ドロースケジュール情報</param>
        public override sealed AudioPacket onRenderAudio(DrawSchedule info)
        {
            // This method always returns null. Audio packets are passed to the capture object
            // through SetOutputAudioPacket instead.
            return null;
        }

        #endregion


        /// <summary>
        /// データストリームの情報取得
        /// </summary>
        /// <returns>メディア情報</returns>
        public override sealed System.ValueType getMediaInfo()
        {
            // The inherited mediaInfo is refreshed from the capture object only while it exists;
            // otherwise the last stored value is returned.
            if (dshow_ != null)
            {
                mediaInfo = dshow_.GetGrabInfo();
            }
            return mediaInfo;
        }

        #region インターフェイス

        /// <summary>
        /// デバイスとのインターフェイスを初期化する
        /// </summary>
        public override sealed void SetUpInterfaceToDevices()
        {
            dshow_ = new DShowCapture();
            // These four subscriptions route the capture object's callbacks into this element's
            // overrides, which raise the element's own events.
            dshow_.OnAnalyzed += OnAnalyzedGrabInfo;
            dshow_.OnRenderedVideoData += OnRenderedSampleVideoData;
            dshow_.OnRenderedAudioData += OnRenderedSampleAudioData;
            dshow_.OnResolutionChangedEvt += OnResolutionChanged;
            // The state becomes Created as soon as the capture object exists, before any device
            // has been chosen.
            this.InstanceResourceState = ResourceState.Created;
        }

        /// <summary>
        /// デバイスとのインターフェイスを解放する
        /// </summary>
        public override sealed void ShutDownInterfaceToDevices()
        {
            // Handlers are removed before Dispose, so the disposed capture object holds no
            // references back to this element.
            if (dshow_ != null)
            {
                dshow_.OnAnalyzed -= OnAnalyzedGrabInfo;
                dshow_.OnRenderedVideoData -= OnRenderedSampleVideoData;
                dshow_.OnRenderedAudioData -= OnRenderedSampleAudioData;
                dshow_.OnResolutionChangedEvt -= OnResolutionChanged;
                dshow_.Dispose();
            }
            // Nulling and resetting the state outside the check means a repeated shutdown only
            // sets these two values again.
            dshow_ = null;
            this.InstanceResourceState = ResourceState.None;
        }

        /// <summary>
        /// 接続されているビデオデバイス名のリストを得る
        /// </summary>
        /// <returns>取得したビデオデバイス名リスト</returns>
        public override sealed System.Collections.Generic.SortedList<string, string> GetConnectedVideoDevicesNameList()
        {
            // Asking for the device list has a side effect: it creates the capture object and
            // moves the state to Created if it did not exist yet.
            if (dshow_ == null)
            {
                SetUpInterfaceToDevices();
            }
            return dshow_.ConnectedVideoDevicesNameList;
        }

        /// <summary>
        /// 接続されているオーディオデバイス名のリストを得る
        /// </summary>
        /// <returns>取得したオーディオデバイス名リスト</returns>
        public override sealed System.Collections.Generic.SortedList<string, string> GetConnectedAudioDevicesNameList()
        {
            if (dshow_ == null)
            {
                SetUpInterfaceToDevices();
            }
            return dshow_.ConnectedAudioDevicesNameList;
        }

        /// <summary>
        /// キャプチャに使用するデータソースのデバイスを変更する
        /// </summary>
        /// <param name="video_device">使用するビデオデバイス名</param>
        /// <param name="audio_device">使用するオーディオデバイス名</param>
        /// <returns>デバイスの変更に成功したか</returns>
        public override sealed bool ChooseDevice(string video_device, string audio_device)
        {
            // Unlike the list getters, this method does not create the capture object; it returns
            // false when none exists.
            if (dshow_ != null)
            {
                return dshow_.ChooseDevice(video_device, audio_device);
            }
            return false;
        }

        public override sealed void TransferDeviceCommand(CaptureDeviceMode cmd)
        {
            // Precondition: SetUpInterfaceToDevices must already have run. The assertion is
            // checked only in debug builds, and a null field then throws NullReferenceException on
            // the call.
            Debug.Assert(dshow_ != null);
            dshow_.TransferDeviceCommand(cmd);
        }

        /// <summary>
        /// デバイスとのインターフェイスが用意できているか
        /// </summary>
        /// <returns>インターフェイスが用意できている</returns>
        public override sealed bool HasInterfaceToDevices()
        {
            if (dshow_ == null)
            {
                // Like the list getters, this query creates the capture object first, so it
                // reports on a freshly set-up interface rather than false.
                SetUpInterfaceToDevices();
            }
            return dshow_.HasInterfaceToDevices();
        }

        /// <summary>
        /// デバイスコントローラーが使用できるかどうか
        /// </summary>
        public override sealed bool HasDeviceController()
        {
            Debug.Assert(dshow_ != null);
            return dshow_.HasDeviceController();
        }

        /// <summary>
        /// 現在選択されているデバイスをファイルに書き出す
        /// </summary>
        /// <param name="file_path">書き出し先ファイルパス</param>
        public override sealed void WriteDeviceToFile(string file_path)
        {
            Debug.Assert(dshow_ != null);
            dshow_.WriteDeviceToFile(file_path);
        }

        /// <summary>
        /// ファイルから直接デバイスに書き込む
        /// </summary>
        /// <param name="file_path">書き出すファイルパス</param>
        public override sealed void WriteFileToDevice(string file_path)
        {
            Debug.Assert(dshow_ != null);
            dshow_.WriteFileToDevice(file_path);
        }

        /// <summary>
        /// ファイル書き込みをキャンセルする
        /// </summary>
        public override sealed void CancelWriting()
        {
            Debug.Assert(dshow_ != null);
            dshow_.CancelWriting();
        }

        /// <summary>
        /// キャプチャのモード取得
        /// </summary>
        public override sealed CaptureDeviceMode GetCaptureDeviceMode()
        {
            Debug.Assert(dshow_ != null);
            return dshow_.GetCaptureDeviceMode();
        }

        /// <summary>
        /// 情報の解析が終わった
        /// </summary>
        /// <param name="isVideo">ビデオストリームがある</param>
        /// <param name="isAudio">オーディオストリームがある</param>
        public override sealed void OnAnalyzedGrabInfo(bool isVideo, bool isAudio)
        {
            // Forwards the capture object's analysis result (whether video and audio streams
            // exist) to this element's OnAnalyzed subscribers.
            raise_OnAnalyzed(isVideo, isAudio);
        }

        /// <summary>
        /// カラーフォーマットの取得
        /// </summary>
        /// <returns>現在のカラーフォーマットの情報</returns>
        public override sealed ColorFmt GetColorFmt()
        {
            Debug.Assert(dshow_ != null);
            return dshow_.GetColorFmt();
        }

        /// <summary>
        /// 描画先テクスチャのセット
        /// </summary>
        /// <param name="texture">描画先テクスチャ</param>
        public override sealed void SetOutputTexture(Texture texture)
        {
            // There is no null check here, so SetUpInterfaceToDevices must have run before the
            // output texture is set.
            dshow_.SetOutputTexture(texture);
        }

        /// <summary>
        /// サンプルデータのレンダリング完了時
        /// </summary>
        public override sealed void OnRenderedSampleVideoData()
        {
            raise_OnRenderedVideoData();
        }

        /// <summary>
        /// オーディオ設定を取得する
        /// </summary>
        /// <param name="setting">オーディオ設定の取得先</param>
        public override unsafe sealed void GetAudioSetting(AudioSetting* setting)
        {
            // The caller's pointer is passed straight through, so the caller owns the memory and
            // it must stay valid for the duration of the call.
            dshow_.GetAudioSetting(setting);
        }

        /// <summary>
        /// 出力するオーディオパケットのセット
        /// </summary>
        /// <param name="packet">オーディオパケット</param>
        public override sealed void SetOutputAudioPacket(AudioPacket packet)
        {
            dshow_.SetOutputAudioPacket(packet);
        }

        /// <summary>
        /// サンプルデータのレンダリング完了時
        /// </summary>
        public override sealed void OnRenderedSampleAudioData()
        {
            raise_OnRenderedAudioData();
        }

        /// <summary>
        /// ビデオピクセルシェーダの取得
        /// </summary>
        /// <returns>現在使用中のピクセルシェーダ</returns>
        public override sealed PixelShader GetYUY2ToRGBPixelShader()
        {
            // The field is read once into a local, so the null check and the property read use the
            // same object.
            var resource = resource_;
            return resource != null ? resource.YUY2ToRGBPixelShader : null;
        }

        /// <summary>
        /// ビデオマスクテクスチャの取得
        /// </summary>
        public override sealed StaticTexture GetMaskTexture()
        {
            var resource = resource_;
            return resource != null ? resource.MaskTexture : null;
        }

        /// <summary>
        /// 出力テクスチャのフォーマット
        /// </summary>
        public override sealed CaptureOutputFormat GetOutputFormat()
        {
            // Without a capture object, unknown is reported instead of creating one.
            return dshow_ != null ? dshow_.GetOutputFormat() : CaptureOutputFormat.unknown;
        }

        /// <summary>
        /// ビデオデバイスの映像レンダリングフォーマットを取得する
        /// </summary>
        public override sealed CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat()
        {
            // The standard render format is the default reported when no capture object exists.
            return dshow_ != null ? dshow_.GetPreviewVideoRenderFormat() : CapturePreviewVideoRenderFormat.standard;
        }

        /// <summary>
        /// ビデオの解像度が変更された
        /// </summary>
        /// <param name="width">実際の解像度の幅</param>
        /// <param name="height">実際の解像度の高さ</param>
        public override sealed void OnResolutionChanged(int width, int height)
        {
            // Forwards the actual width and height reported by the capture object to this
            // element's resolution-changed subscribers.
            raise_OnResolutionChangedEvt(width, height);
        }

        #endregion

        /// <summary>
        /// Explicit disposal shuts down the device interface and then disposes the base, inside
        /// try/finally so the base call still runs if shutdown throws. The finalizer path only
        /// disposes the base and does not touch the capture object.
        /// </summary>
        protected override sealed void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
            {
                try
                {
                    releaseLoading();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
