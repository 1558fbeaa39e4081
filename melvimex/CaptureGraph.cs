/*
 * Wraps one capture source and presents it as a graph element. The constructor subscribes to four
 * of the source's events, copies the source's audio device list into a combo-box parameter, and
 * creates the lock object. Most queries and device commands are passed straight on to the source;
 * a few also reset the isWriting and isRecording flags. The analysis and resolution-change
 * handlers rebuild the per-instance resources under aMutex. ClearInstanceResource releases those
 * resources and raises the stop event. Dispose(true) runs releaseMemory first, which unsubscribes
 * from the source, disposes it and clears the resources, and only then disposes the base.
 */
using System;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace melvimex
{
/**
 *  キャプチャデバイスのレンダリンググラフです。
 */
public unsafe sealed partial class CaptureGraph : CaptureSourceElement
{
    /// <value>チャンネル選択ダイアログの文字列</value>
    public static string CaptureGraphTextTitle = MessageTable.get("textSourceTitle");
    /// <value>音声録音デバイス選択ダイアログの文字列</value>
    public static string DeviceSelectTextTitle = MessageTable.get("textSoundRecording");
    /// <value>音声録音デバイス選択ダイアログのキー</value>
    public static string DeviceSelectCharCode = "DEVICES";
		
    /// <value>インターフェースの接続に成功している時、もしくは接続中はtrue</value>
    private bool interfaceConnecting;
    /// <value>キャプチャの為に使用する元ソース</value>
    private CaptureSourceElement captureSource;
    /// <value>録音デバイスのリストです</value>
    private SortedList<string, string> audioDeviceList;
    /// <value>録音デバイス選択ダイアログのパラメータです</value>
    private ParamComboBox audioDeviceParam;
    /// <value>音声設定です</value>
    private AudioSetting audioSetting;
    /// <value>動画レンダリングの開始時間です</value>
    private double renderStartTime;
    /// <value>動画レンダリングの終了時間です</value>
    private double renderEndTime;
    /// <value>キャプチャフレームのバーテックスです</value>
    private Vertex frameVertex;
    /// <value>キャプチャフレームのテクスチャです</value>
    private Texture frameTexture;
    /// <value>動画オブジェクトです</value>
    private IRenderTarget renderTarget;
    /// <value>音声オブジェクトです</value>
    private AudioPacket audioPacket;
    /// <value>書き出し中ならtrueです</value>
    private bool isWriting;
    /// <value>デバイスからファイルへ書き出し中ならtrue</value>
    private bool isRecording;
    /// <value>YUY2テクスチャが使えない環境でYUY2の変換が必要ならtrue</value>
    private bool needsYUY2Conversion;
    /// <value>インスタンスリソースを作成済みならtrue</value>
    private bool instanceResourceCreated;
    /// <value>排他制御用</value>
    private Object aMutex;
    /// <value>描画開始イベントのハンドラ</value>
    private CaptureGraphStartRenderingHandler startRenderingHandler;
    /// <value>描画終了イベントのハンドラ</value>
    private CaptureGraphStopRenderingHandler stopRenderingHandler;
    /// <value>エンコード完了イベントのハンドラ</value>
    private CaptureGraphRenderedHandler renderedHandler;
    /// <value>エンコード失敗イベントのハンドラ</value>
    private CaptureGraphErrorHandler renderingErrorHandler;
    
    /// <summary>
    ///    インスタンスリソースが作成済みであることを設定する
    /// </summary>
    private void setInstanceResourceCreated() {
        // The shared CaptureGraphCounter is incremented only when the flag goes from false to
        // true, so repeated calls count this instance once.
        if(!instanceResourceCreated) {
            CaptureGraphCounter.Increment();
            instanceResourceCreated = true;
        }
    }
    
    /// <summary>
    ///    インスタンスリソースが作成されていないことを設定する
    /// </summary>
    private void setInstanceResourceReleased() {
        // The counter is decremented only when the flag goes from true to false, so one instance
        // never decrements it twice.
        if(instanceResourceCreated) {
            CaptureGraphCounter.Decrement();
            instanceResourceCreated = false;
        }
    }
    
    /// <summary>
    ///    ロックする
    /// </summary>
    private void enterLock() {
        // Monitor locks are re-entrant on the same thread, so a method already holding aMutex can
        // call another locking method; for example, releaseMemory calls ClearInstanceResource.
        Monitor.Enter(aMutex);
    }
    
    /// <summary>
    ///    ロックを解除する
    /// </summary>
    private void exitLock() {
        // Monitor.Exit must run on the thread that entered the lock, or it throws
        // SynchronizationLockException.
        Monitor.Exit(aMutex);
    }
    
    /**
     *  キャプチャソースを設定して、インスタンスを作ります
     *
     *  @param source キャプチャソースです
     */
	public CaptureGraph(CaptureSourceElement source) {
        // If any step throws before success is set, the finally block disposes the base part so
        // the half-built object does not keep base resources; the exception still reaches the
        // caller.
        bool success=false;
		instanceResourceCreated=false;
		try {
            // These fields describe this element: a display name from the message table, a detail
            // string, an identifier and version 1.0.0.
            Info.Name = CaptureGraphTextTitle;
            Info.Auth = "DravoNia";
            Info.DetailInfo = "capture graph";
            Info.CharCode = "DravoNia.CaptureGraph";
            Info.MajorVersion = 1;
            Info.MinorVersion = 0;
            Info.BuildVersion = 0;
			
			captureSource = source;
			// releaseMemory later removes these handlers with newly created delegates; delegate
			// equality matches on target and method, so the removal still takes effect.
			captureSource.OnAnalyzed += new CaptureSourceOnAnalyzed(OnAnalyzedGrabInfo);
			captureSource.OnRenderedVideoData += new CaptureSourceOnRenderedVideoData(OnRenderedSampleVideoData);
			captureSource.OnRenderedAudioData += new CaptureSourceOnRenderedAudioData(OnRenderedSampleAudioData);
			captureSource.OnResolutionChangedEvt += new CaptureSourceOnResolutionChanged(OnResolutionChanged);
			
            // 録音デバイスのリスト
            audioDeviceList = new System.Collections.Generic.SortedList<string, string>(source.GetConnectedAudioDevicesNameList());
            // Registering the combo box in ParamList exposes the audio device choice;
            // OnChooseDevice later reads its current value.
            audioDeviceParam = new ParamComboBox(DeviceSelectTextTitle, DeviceSelectCharCode, "", audioDeviceList);
            ParamList.Add(audioDeviceParam);

			// フィールド
            interfaceConnecting = false;
            isWriting = false;
            // 排他制御用
            aMutex = new Object();

            success=true;

        }finally {
            if(!success)
    			base.Dispose(true);
        }
		
	}
    
    /// <summary>
    ///    メモリを解放する
    /// </summary>
    private void releaseMemory() {
        // A null aMutex marks memory as already released; setting it to null at the end makes a
        // second call do nothing.
        if(aMutex != null) {
            try {
                enterLock();
                // Handlers are detached before the source is disposed, so the source can no longer
                // call back into this graph while it is being torn down.
                if(captureSource != null) {
                    captureSource.OnAnalyzed -= new CaptureSourceOnAnalyzed(OnAnalyzedGrabInfo);
                    captureSource.OnRenderedVideoData -= new CaptureSourceOnRenderedVideoData(OnRenderedSampleVideoData);
                    captureSource.OnRenderedAudioData -= new CaptureSourceOnRenderedAudioData(OnRenderedSampleAudioData);
                    captureSource.OnResolutionChangedEvt -= new CaptureSourceOnResolutionChanged(OnResolutionChanged);
                    CaptureSourceElement source = captureSource;
                    if(source!=null) {
                        // The graph owns its source and disposes it; clearing the field makes
                        // Source return null and makes the null-checking forwarders fall back to
                        // null, false or unknown.
                        source.Dispose();
                        captureSource = null;
                    }
                }
                // Runs while aMutex is still held; the nested lock in ClearInstanceResource
                // succeeds because the lock is re-entrant.
                ClearInstanceResource();
            }finally {
                Monitor.Exit(aMutex);
            }
            aMutex = null;
        }
        
    }

    /// <summary>
    ///    描画開始イベント
    /// </summary>
    public event CaptureGraphStartRenderingHandler onStartRendering{ 
        // Synchronized on an instance accessor locks this object, not aMutex; Delegate.Combine
        // returns a new delegate, which replaces the stored one.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            startRenderingHandler = (CaptureGraphStartRenderingHandler)Delegate.Combine(startRenderingHandler, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            startRenderingHandler = (CaptureGraphStartRenderingHandler)Delegate.Remove(startRenderingHandler, value);
        }
    }
    /// <summary>
    ///    描画開始イベントを発行する
    /// </summary>
    protected void raise_onStartRendering(CaptureGraph sender, bool has_visual, IRenderTarget target, bool has_audio) {
        // The handler is copied to a local first, so a concurrent remove between the null check
        // and the call cannot leave a null delegate to invoke.
        CaptureGraphStartRenderingHandler handler = startRenderingHandler;
        if(handler != null) {
            handler.Invoke(sender, has_visual, target, has_audio);
        }
    }

    /// <summary>
    ///    描画終了イベント
    /// </summary>
    public event CaptureGraphStopRenderingHandler onStopRendering{ 
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            stopRenderingHandler = (CaptureGraphStopRenderingHandler)Delegate.Combine(stopRenderingHandler, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            stopRenderingHandler = (CaptureGraphStopRenderingHandler)Delegate.Remove(stopRenderingHandler, value);
        }
    }
    /// <summary>
    ///    描画終了イベントを発行する
    /// </summary>
    protected void raise_onStopRendering(CaptureGraph sender) {
        CaptureGraphStopRenderingHandler handler = stopRenderingHandler;
        if(handler != null) {
            handler.Invoke(sender);
        }
    }

    /// <summary>
    ///    エンコード完了イベント
    /// </summary>
    public event CaptureGraphRenderedHandler onRendered{ 
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            renderedHandler = (CaptureGraphRenderedHandler)Delegate.Combine(renderedHandler, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            renderedHandler = (CaptureGraphRenderedHandler)Delegate.Remove(renderedHandler, value);
        }
    }
    /// <summary>
    ///    エンコード完了イベントを発行する
    /// </summary>
    protected void raise_onRendered(IRenderTarget target) {
        CaptureGraphRenderedHandler handler = renderedHandler;
        if(handler != null) {
            handler.Invoke(target);
        }
    }

    /// <summary>
    ///    エンコードが失敗した際のイベント
    /// </summary>
    public event CaptureGraphErrorHandler onRenderingError{ 
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            renderingErrorHandler = (CaptureGraphErrorHandler)Delegate.Combine(renderingErrorHandler, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            renderingErrorHandler = (CaptureGraphErrorHandler)Delegate.Remove(renderingErrorHandler, value);
        }
    }
    /// <summary>
    ///    エンコード失敗イベントを発行する
    /// </summary>
    protected void raise_onRenderingError(CaptureGraph sender, System.Exception error) {
        // The exception is only passed to subscribers; nothing here rethrows it.
        CaptureGraphErrorHandler handler = renderingErrorHandler;
        if(handler != null) {
            handler.Invoke(sender, error);
        }
    }

    /// <summary>
    ///    キャプチャグラフを作成するのに使用するファクトリです
    /// </summary>
    /// <return>キャプチャグラフのインスタンスです</return>
    public static CaptureGraph createCaptureGraph() {
        // The factory is the Engine's; the public constructor needs a source supplied directly.
        return Engine.CreateCaptureGraph();
    }
    
    /// <summary>
    ///    元ソースを返します
    /// </summary>
    public CaptureSourceElement Source{
        get {
                // Becomes null after disposal.
                return captureSource;
        }
    }

    /// <summary>
    ///    インスタンスに関連するリソースを解放する
    /// </summary>
    public sealed override void ClearInstanceResource() {
        // Each resource is disposed under aMutex and its field set to null, so a repeated call
        // skips anything already released.
        try {
            enterLock();
            if(frameTexture!=null){
                frameTexture.Dispose();
                frameTexture=null;
            }
            if(frameVertex!=null){
                frameVertex.Dispose();
                frameVertex=null;
            }
            if(renderTarget!=null){
                // The render target is disposed only if it implements IDisposable; otherwise the
                // reference is just dropped.
                System.IDisposable targetDisposable=renderTarget as System.IDisposable;
                if(targetDisposable!=null) {
                    targetDisposable.Dispose();
                }
                renderTarget=null;
            }
            if(audioPacket!=null){
                audioPacket.Dispose();
                audioPacket=null;
            }
        }finally {
            Monitor.Exit(aMutex);
        }
        // Sound is stopped and the state reset after the lock is released, so the stop handlers
        // below run without holding aMutex.
        Engine.soundStop(this);
        base.InstanceResourceState=ResourceState.None;
        // This method does not clear instanceResourceCreated, so every call made while the flag is
        // set raises onStopRendering again.
        if(instanceResourceCreated) raise_onStopRendering(this);
    }

    /// <summary>
    ///    初期化されているかの確認をしない描画メソッド本体 出力:textureを使う場合
    /// </summary>
    public sealed override void OnDraw(TargetTexture output, DrawSchedule info) {
    }

    /// <summary>
    ///    初期化されているかの確認をしない描画メソッド本体 出力:cycleを使う場合
    /// </summary>
    public sealed override void Draw(CycleTarget output, DrawSchedule info) {
    }

    /// <summary>
    ///    初期化されているかの確認をしない、音声出力メソッド本体
    /// </summary>
    public sealed override AudioPacket onRenderAudio(DrawSchedule info) {
        // Always returns null, so no audio packet is produced through this path.
        return null;
    }

    /// <summary>
    ///    混合音声情報を取得
    /// </summary>
	public sealed override AudioPacket renderAudio(DrawSchedule info) {
        return null;
	}

    /// <summary>
    ///    オリジナル画像サイズ：横
    /// </summary>
    public override int Width{
        get {
            // This property and the other size and format properties below read captureSource
            // without a null check, so they may only be read while a source is attached, that is,
            // before disposal.
            return captureSource.Width;
        }
    }

    /// <summary>
    ///    オリジナル画像サイズ：縦
    /// </summary>
    public override int Height{
        get {
            return captureSource.Height;
        }
    }

    /// <summary>
    ///    1フレームの時間幅
    /// </summary>
    public override long OneFrameTime{
        get {
            return captureSource.OneFrameTime;
        }
    }

    /// <summary>
    ///    fps
    /// </summary>
    public override double FrameRate{
        get {
            return captureSource.FrameRate;
        }
    }

    /// <summary>
    ///    動画の有無
    /// </summary>
    public override bool HasVideo{
        get {
                return captureSource.HasVideo;
        }
    }

    /// <summary>
    ///    音声の有無
    /// </summary>
    public override bool HasAudio{
        get {
                return captureSource.HasAudio;
        }
    }

    /// <summary>
    ///    インターレースならtrue
    /// </summary>
    public override bool IsInterlaced{
        get {
                return captureSource.IsInterlaced;
        }
    }

    /// <summary>
    ///    ピクセルの縦横比　横
    /// </summary>
    public override int AspectRatioX{
        get {
            return captureSource.AspectRatioX;
        }
    }

    /// <summary>
    ///    ピクセルの縦横比　縦
    /// </summary>
    public override int AspectRatioY{
        get {
            return captureSource.AspectRatioY;
        }
    }

    /// <summary>
    ///    対象メディアの情報を返す
    /// </summary>
    public sealed override System.ValueType getMediaInfo() {
        return captureSource.getMediaInfo();
    }
    
    /// <summary>
    ///    キャプチャデバイスとの接続を解除する
    /// </summary>
    public sealed override void ShutDownInterfaceToDevices() {
        // Order on shutdown: the source disconnects, the local list and flags are cleared, then
        // resources are released. The stop event inside ClearInstanceResource still sees
        // instanceResourceCreated set, and only afterwards is the counter decremented.
        captureSource.ShutDownInterfaceToDevices();

        audioDeviceList.Clear();
        interfaceConnecting = false;
        isWriting = false;
    
        // 未解放リソースを開放
        ClearInstanceResource();
        
        // Same transition as setInstanceResourceReleased, so the counter drops once at most.
        if(instanceResourceCreated) {
            CaptureGraphCounter.Decrement();
            instanceResourceCreated = false;
        }
    }

    /// <summary>
    ///    キャプチャデバイスと接続中ならtrueを返す
    /// </summary>
    public bool InterfaceToDevicesIsConnecting{
        get {
                // HasDeviceController depends on this flag.
                return interfaceConnecting;
        }
    }

    /// <summary>
    ///   キャプチャデバイスに複数の入力がある場合
    ///   キャプチャデバイス名リストを取得する
    /// </summary>
    public sealed override System.Collections.Generic.SortedList<string, string> GetConnectedVideoDevicesNameList() {
        // The field is copied to a local, so the null check and the call use the same reference;
        // the method returns null when no source is attached.
        CaptureSourceElement source = captureSource;
        if(source!=null) {
            return source.GetConnectedVideoDevicesNameList();
        }
        return null;
    }

    /// <summary>
    ///    キャプチャデバイス名リストを取得する
    /// </summary>
    public sealed override System.Collections.Generic.SortedList<string, string> GetConnectedAudioDevicesNameList() {
        CaptureSourceElement source = captureSource;
        if(source!=null) {
            return source.GetConnectedAudioDevicesNameList();
        }
        return null;
    }

    /// <summary>
    ///    選択したデバイスでキャプチャを開始する
    /// </summary>
    public sealed override bool ChooseDevice(string video_device, string audio_device) {
        // isWriting is reset before the request is passed on; the result is the source's, or false
        // when there is no source.
        isWriting = false;

        CaptureSourceElement source = captureSource;
        if(source!=null) {
            return source.ChooseDevice(video_device, audio_device);
        }
        return false;
    }

    /// <summary>
    ///    キャプチャデバイスに何かしらの動作指示を送る
    /// </summary>
    public sealed override void TransferDeviceCommand(CaptureDeviceMode cmd) {
        // Every device command clears isRecording. For example, WriteDeviceToFile followed by Stop
        // leaves isRecording false.
        isRecording = false;

        captureSource.TransferDeviceCommand(cmd);
    }
    
    /// <summary>
    ///    キャプチャデバイスに入出力がある場合はtrueを返す
    /// </summary>
    public sealed override bool HasInterfaceToDevices() {
        return captureSource.HasInterfaceToDevices();
    }

    /// <summary>
    ///    キャプチャデバイスにコントローラがある場合はtrueを返す
    /// </summary>
    public sealed override bool HasDeviceController() {
        // Returns false without asking the source unless the connecting flag is set.
        if(interfaceConnecting) {
            return captureSource.HasDeviceController();
        }
        else {
            return false;
        }
    }

    /// <summary>
    ///    デバイスを選択した際のハンドラ
    /// </summary>
    public bool OnChooseDevice(string video_device) {
        // The audio device is taken from the combo box's current selection, not passed in by the
        // caller.
        return ChooseDevice(video_device, audioDeviceParam.ValueNotAnimated);
    }

    /// <summary>
    ///   キャプチャデバイスからファイルを書き出す
    ///
    ///   @param file_path 書き出しファイル名（フルパス指定）
    /// </summary>
    public sealed override void WriteDeviceToFile(string file_path) {
        isWriting = false;
        // isRecording stays true until the next TransferDeviceCommand clears it.
        isRecording = true;
        captureSource.WriteDeviceToFile(file_path);
    }
    
    /// <summary>
    ///   ファイルをキャプチャデバイスへ書き出す
    ///
    ///   @param file_path 書き出すファイル名（フルパス指定）
    /// </summary>
    public sealed override void WriteFileToDevice(string file_path) {
        captureSource.WriteFileToDevice(file_path);
    }

    /// <summary>
    ///    キャプチャデバイスからの書き出しをキャンセルする
    /// </summary>
    public sealed override void CancelWriting() {
        isWriting = false;
        captureSource.CancelWriting();

    }

    /// <summary>
    ///    現在実行しているキャプチャデバイスの動作モードを返す
    /// </summary>
    public sealed override CaptureDeviceMode GetCaptureDeviceMode() {
        return captureSource.GetCaptureDeviceMode();
    }

    /// <summary>
    ///    解析が完了した際のイベント呼び出し
    /// 
    ///    @note 元ソースのイベントを受けて、
    ///          このオブジェクトのイベントを呼び出す処理
    /// </summary>
    public sealed override void OnAnalyzedGrabInfo(bool isVideo, bool isAudio) {
        // Under aMutex, the media info is refreshed and the instance resources are rebuilt with
        // the current audioSetting before the YUY2 decision and the outgoing event.
        try {
            enterLock();

            mediaInfo=captureSource.getMediaInfo();
    
            Debug.DebugAssert(mediaInfo!=null);
    
            OnCreateInstanceResource(null, audioSetting);

            // Example: the source reports YUY2 and the drawing caps cannot use YUY2 textures, so
            // the flag is true. Any other format, or a device that supports YUY2 textures, sets it
            // false.
            if (GetColorFmt() == ColorFmt.YUY2 && !DrawingCaps.canUseYUY2Texture())
            {
                needsYUY2Conversion = true;
            }
            else
            {
                needsYUY2Conversion = false;
            }

            // The analyzed event is raised while aMutex is still held, so subscribers run inside
            // the lock, and another thread waiting on that lock waits until they return.
            raise_OnAnalyzed(isVideo, isAudio);
        }finally {
            Monitor.Exit(aMutex);
        }
    }
    
    /// <summary>
    ///    result渡すテクスチャのフォーマットを取得する
    /// </summary>
    public sealed override ColorFmt GetColorFmt() {
        return captureSource.GetColorFmt();
    }
    
    /// <summary>
    ///    result渡すテクスチャを設定する
    /// </summary>
    public sealed override void SetOutputTexture(Texture texture) {
        captureSource.SetOutputTexture(texture);
    }
    
    /// <summary>
    ///    音声プレビューで使用する情報を取得する
    /// </summary>
    public sealed override void GetAudioSetting(AudioSetting* setting) {
        // The pointer is passed through unchanged; the caller must provide valid AudioSetting
        // storage.
        captureSource.GetAudioSetting(setting);
    }
    
    /// <summary>
    ///    result渡す音声結果格納先を設定する
    /// </summary>
    public sealed override void SetOutputAudioPacket(AudioPacket packet) {
        captureSource.SetOutputAudioPacket(packet);
    }
    
    /// <summary>
    ///    YUY2対応HALが使われない環境でYUY2キャプチャ対応を行うのに使用する
    /// </summary>
    public sealed override PixelShader GetYUY2ToRGBPixelShader() {
        CaptureSourceElement source = captureSource;
        if(source!=null) {
            return source.GetYUY2ToRGBPixelShader();
        }
        else {
            return null;
        }
    }

    /// <summary>
    ///    マスクを使用しない場合に使用する透過情報を取得する
    /// </summary>
    public sealed override StaticTexture GetMaskTexture() {
		CaptureSourceElement source = captureSource;
		if(source!=null) {
			return source.GetMaskTexture();
		}
		else {
			return null;
		}
    }

    /// <summary>
    ///    キャプチャデバイスから取得される動画のフォーマットを取得する
    /// </summary>
    public sealed override CaptureOutputFormat GetOutputFormat() {
        CaptureSourceElement source = captureSource;
        if(source!= null) {
            return source.GetOutputFormat();
        }
        else {
            // unknown is returned when no source is attached.
            return CaptureOutputFormat.unknown;
        }
    }

    /// <summary>
    ///    キャプチャデバイスをプレビューで描画する動画のフォーマットを取得する
    /// </summary>
    public sealed override CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat() {
        CaptureSourceElement source = captureSource;
        if(source!=null) {
            return source.GetPreviewVideoRenderFormat();
        }
        else {
            return CapturePreviewVideoRenderFormat.unknown;
        }
        
    }

    /// <summary>
    ///    画像サイズが変更になった際のハンドラ
    /// </summary>
    public sealed override void OnResolutionChanged(int width, int height) {
        // Repeats the refresh done during analysis, but without the YUY2 check and without raising
        // an event.
        try {
            enterLock();

            mediaInfo = captureSource.getMediaInfo();
    
            // Width and Height here are read again from the source, so they show the new size.
            Debug.Print("CaptureGraph::OnResolutionChanged = "+Width+", "+Height);

            OnCreateInstanceResource(null, audioSetting);
        }finally {
            Monitor.Exit(aMutex);
        }
    }

    /// <summary>
    /// Each transport helper goes through TransferDeviceCommand, so each one also clears
    /// isRecording.
    /// </summary>
    public void Play() {
        TransferDeviceCommand(CaptureDeviceMode.Play);
    }
    public void Stop() {
        TransferDeviceCommand(CaptureDeviceMode.Stop);
    }
    public void Pause() {
        TransferDeviceCommand(CaptureDeviceMode.Pause);
    }
    public void FastForward() {
        TransferDeviceCommand(CaptureDeviceMode.FastForward);
    }
    public void FastRewind() {
        TransferDeviceCommand(CaptureDeviceMode.FastRewind);
    }
    public void PlayFastestForward() {
        TransferDeviceCommand(CaptureDeviceMode.PlayFastestForward);
    }
    public void PlaySlowestForward() {
        TransferDeviceCommand(CaptureDeviceMode.PlaySlowestForward);
    }
    /// <summary>
    /// The rewind helpers map to the Reverse device modes.
    /// </summary>
    public void PlayFastestRewind() {
        TransferDeviceCommand(CaptureDeviceMode.PlayFastestReverse);
    }
    public void PlaySlowestRewind() {
        TransferDeviceCommand(CaptureDeviceMode.PlaySlowestReverse);
    }

    //--------------------------------------
    // subject_base
    //

    protected sealed override void Dispose(bool disposing) {
        // On the managed path the graph releases its own resources first; the finally block still
        // disposes the base if releaseMemory throws. On the finalizer path only the base is
        // disposed, and no managed objects are touched.
        if(disposing) {
            try {
                releaseMemory();
            }finally {
                base.Dispose(true);
            }
        }
        else {
            base.Dispose(false);
        }
    }
}
}
