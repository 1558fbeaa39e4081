/*
 * Builds and uses the capture graph's per-instance resources. These are a frame texture the
 * capture source writes into, a vertex and a render target of the source size, and, when there is
 * audio, an AudioPacket the source fills. OnCreateInstanceResource sets them up under the graph
 * lock. The device callbacks take the same lock, then draw the latest frame into the render target
 * or pass the packet to Engine.soundPlay.
 */
using System;
using System.Collections.Generic;

namespace melvimex
{
/**
 *  キャプチャデバイスのレンダリンググラフ: インスタンスリソースと、デバイスから届いたフレーム・音声の描画
 */
public unsafe sealed partial class CaptureGraph
{
    /// <summary>
    ///    元ソースの大きさ・フォーマットでインスタンスリソースを作り(作り直し)、描画開始イベントを発行する
    /// </summary>
    public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) {
        try {
            enterLock();
            // Any existing resources are cleared first, so calling this again rebuilds them at the
            // current Width, Height and color format.
            ClearInstanceResource();
            base.InstanceResourceState = ResourceState.Creating;

            frameTexture = new DynamicTexture(Width, Height, GetColorFmt());
            frameVertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, Width, Height);
            renderTarget = new TargetTexture(Width, Height, Width, Height);
            captureSource.SetOutputTexture(frameTexture);
            if(HasAudio) {
                AudioSetting source_setting;
                // The source writes its audio format into this stack variable through the pointer;
                // the packet's rate and channel count come from it.
                captureSource.GetAudioSetting(&source_setting);
                audioSetting = source_setting;
                audioPacket = new AudioPacket(audioSetting.samplesPerSec, audioSetting.numChannels);
                captureSource.SetOutputAudioPacket(audioPacket);
            }
            interfaceConnecting = true;
            setInstanceResourceCreated();
            base.InstanceResourceState = ResourceState.Created;

            // Raised while the lock is still held, after the state has become Created.
            raise_onStartRendering(this, HasVideo, renderTarget, HasAudio);
        }finally {
            exitLock();
        }
    }

    /// <summary>
    ///    インスタンスリソースを解放する
    /// </summary>
    public sealed override void OnClearInstanceResource() {
        ClearInstanceResource();
        setInstanceResourceReleased();
    }

    /// <summary>
    ///    フレームが届いた: フレームテクスチャをレンダーターゲットへ描く(YUY2が使えなければシェーダで変換)
    /// </summary>
    public sealed override void OnRenderedSampleVideoData() {
        try {
            enterLock();
            if(renderTarget == null) {
                // A null render target means the instance resources are not built yet or were
                // cleared; the finally block still releases the lock.
                return;
            }
            DrawArg arg = new DrawArg();
            arg.RenderingTarget = renderTarget;
            arg.Texture0 = frameTexture;
            arg.Vertex = frameVertex;
            if(needsYUY2Conversion) {
                // c0.x: 2画素を1テクセルに詰めたテクスチャの幅
                arg.PixelShader = GetYUY2ToRGBPixelShader();
                arg.PixelShaderConstant = new List<Vector4>();
                // Width / 2 is integer division: a 1920-pixel frame gives 960 texels, which
                // matches two pixels per texel in the YUY2 shader.
                arg.PixelShaderConstant.Add(new Vector4(Width / 2, 0.0f, 0.0f, 0.0f));
            }
            Drawing.Draw(arg);
            raise_onRendered(renderTarget);
        }catch(Exception e) {
            // Drawing errors are reported through the event instead of being thrown back to the
            // device callback.
            raise_onRenderingError(this, e);
        }finally {
            exitLock();
        }
    }

    /// <summary>
    ///    音声が届いた: エンジンのサウンド出力へ渡す
    /// </summary>
    public sealed override void OnRenderedSampleAudioData() {
        try {
            enterLock();
            // audioPacket is set only when the source had audio at creation. Exceptions here are
            // not caught; they pass to the caller after the lock is released.
            if(audioPacket != null) {
                Engine.soundPlay(this, audioPacket);
            }
        }finally {
            exitLock();
        }
    }
}
}
