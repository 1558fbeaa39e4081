/*
 * Declares the shared vocabulary of the melvimex engine: string codes for preset animations, and
 * enums for formats, capture device modes, ink and stroke modes. It also declares delegate
 * signatures for capture and playback graph events, plain data structs such as DrawArg and
 * AudioSetting, and interfaces for encoders, keyframed parameters, render targets, transitions and
 * preset animations. None of these declarations holds state or behaviour of its own: other code
 * implements the interfaces, raises events through the delegates and fills the structs. Every enum
 * member has an explicit number, so code that casts or stores these values as integers depends on
 * those exact values.
 */
namespace melvimex {
/// <summary>
/// Animation identifiers are exposed as read-only properties, so callers cannot reassign them. The
/// strings are case-sensitive, so anything compared against them must match the casing returned
/// here exactly.
/// </summary>
public static class PresetAnimationCodes {
    public static string KenBurns {
        get { return "ken_burns"; }
    }

    public static string MoveLeft {
        get { return "move_left"; }
    }

    public static string MoveRight {
        get { return "move_right"; }
    }

    public static string MoveTop {
        get { return "move_top"; }
    }

    public static string MoveBottom {
        get { return "move_Bottom"; }
    }
}

/// <summary>
/// Audio format description. As a struct with public fields, a default AudioSetting has the sample
/// rate, bit depth and channel count all at zero.
/// </summary>
public struct AudioSetting {
    public int samplesPerSec;
    public int bitPerSample;
    public int numChannels;
}

/// <summary>
/// Unchecked is 0, which is the value every new field or array element of an enum starts with. An
/// unset stream type therefore reads Unchecked rather than None.
/// </summary>
public enum AudioStreamType {
    Unchecked = 0,
    None = 1,
    AAC = 2,
    AC3 = 3,
    Other = 4,
}

public enum COPYSURFACEMODE {
    NORMAL = 0,
    INVERSE = 1,
}

/// <summary>
/// Indetermination is 0, so a mode that was never set reads Indetermination rather than Stop.
/// </summary>
public enum CaptureDeviceMode {
    Indetermination = 0,
    Play = 1,
    Stop = 2,
    Pause = 3,
    FastForward = 4,
    FastRewind = 5,
    Record = 6,
    RecordPause = 7,
    StepForward = 8,
    StepReverse = 9,
    PlayFastestForward = 10,
    PlaySlowestForward = 11,
    PlayFastestReverse = 12,
    PlaySlowestReverse = 13,
}

/// <summary>
/// These capture-graph delegates mirror the Graph delegates further down but take a CaptureGraph.
/// CaptureGraphRenderedHandler receives only the output surface, with no audio packet and no
/// rendered flags.
/// </summary>
public delegate void CaptureGraphErrorHandler(CaptureGraph captureGraph, System.Exception exception);

public delegate void CaptureGraphRenderedHandler(IRenderTarget output_surface);

public delegate void CaptureGraphStartRenderingHandler(CaptureGraph captureGraph,
                                                       bool has_visual,
                                                       IRenderTarget back_buffer,
                                                       bool has_audio);

public delegate void CaptureGraphStopRenderingHandler(CaptureGraph captureGraph);

/// <summary>
/// unknown is 0, so a field that was never assigned falls back to it.
/// </summary>
public enum CaptureOutputFormat {
    unknown = 0,
    avi = 1,
    mts = 2,
}

public enum CapturePreviewVideoRenderFormat {
    unknown = 0,
    standard = 1,
    usingVMR = 2,
}

public delegate void CaptureSourceOnAnalyzed(bool isVideo, bool isAudio);

public delegate void CaptureSourceOnRenderedAudioData();

public delegate void CaptureSourceOnRenderedVideoData();

public delegate void CaptureSourceOnResolutionChanged(int width, int height);

/// <summary>
/// Unlike most format enums here, unknown is the last member (11), not 0. A default ColorFmt is
/// therefore A8R8G8B8, so a field that was never set reads as a real format rather than unknown.
/// </summary>
public enum ColorFmt {
    A8R8G8B8 = 0,
    X8R8G8B8 = 1,
    R8G8B8 = 2,
    YUY2 = 3,
    YV12 = 4,
    I420 = 5,
    NV12 = 6,
    A8 = 7,
    L8 = 8,
    V8U8 = 9,
    A8L8 = 10,
    unknown = 11,
}

public delegate void ComboBoxChangedEventHandler(ParamComboBox sender);

public enum DigitalInkEditingMode {
    None = 0,
    Ink = 1,
    GestureOnly = 2,
    InkAndGesture = 3,
    Select = 4,
    EraseByPoint = 5,
    EraseByStroke = 6,
    EraseByStrokeAndAnime = 7,
    AllErase = 8,
    PageFeed = 9,
}

/// <summary>
/// Being a struct, copying a DrawArg copies the references to its textures, lists, shaders and
/// effect, not the objects. A list changed through one copy is seen through the other. By default
/// all reference fields are null, notClearRenderTarget is false and both destination ops are None.
/// </summary>
public struct DrawArg {
    public IRenderTarget RenderingTarget;
    public bool notClearRenderTarget;
    public Texture Texture0;
    public Texture Texture1;
    public Texture Texture2;
    public Texture Texture3;
    public Texture Texture4;
    public Texture Texture5;
    public Texture Texture6;
    public Texture Texture7;
    public System.Collections.Generic.List<Texture> Textures;
    public Vertex Vertex;
    public Matrix44 ProjectionMatrix;
    public Matrix44 ViewMatrix;
    public Matrix44 LocalWorldMatrix;
    public TextureFiltering TextureFilter;
    public DrawArg.DestColorOp destColorOp;
    public DrawArg.DestAlphaOp destAlphaOp;
    public PixelShaderBase PixelShader;
    public System.Collections.Generic.List<Vector4> PixelShaderConstant;
    public VertexShader VertexShader;
    public System.Collections.Generic.List<Vector4> VertexShaderConstant;
    public DrawingEffect Effect;

    /// <summary>
    /// None is 0 in both blend enums, so a DrawArg that never sets them uses no destination op.
    /// </summary>
    public enum DestAlphaOp {
        None = 0,
        Max = 1,
    }

    public enum DestColorOp {
        None = 0,
        Alpha = 1,
        Add = 2,
        Sub = 3,
        Mul = 4,
        SmoothAdd = 5,
        PreMulAlpha = 6,
    }
}

public enum EffectElementCategoryKey {
    Pen = 0,
    Tuning = 1,
    Effect = 2,
}

public delegate void GraphErrorHandler(Graph graph, System.Exception exception);

public enum GraphLayerMode {
    ALPHA = 0,
    ADD = 1,
    SUB = 2,
    MUL = 3,
}

public delegate void GraphNotSupportedFileHandler(Graph graph);

public delegate void GraphReachedPlayEndTimeHandler(Graph graph);

/// <summary>
/// Each payload comes with its own bool. A handler can therefore tell whether output_surface and
/// output_packet were produced on this call.
/// </summary>
public delegate void GraphRenderedHandler(bool visual_rendered,
                                          IRenderTarget output_surface,
                                          bool audio_rendered,
                                          AudioPacket output_packet);

public delegate void GraphStartRenderingHandler(Graph graph,
                                                bool has_visual,
                                                IRenderTarget back_buffer,
                                                bool has_audio);

public delegate void GraphStopRenderingHandler(Graph graph);

public interface IDeepCopyable {
    object deepCopy();
}

/// <summary>
/// Video writes take a long sample time and return nothing. Audio writes take a data count and a
/// long time stamp and return an int.
/// </summary>
public interface IEncoder {
    ColorFmt getInputVideoColorFormat();
    void begin(string output_path, int src_width, int src_height, double src_fps, int src_num_channel, int src_freq);
    void writeVideo(SystemMemorySurface surface, long sample_time);
    int writeAudio(AudioPacket packet, int write_data_count, long time_stamp);
    void end();
}

public interface IForceFieldCommand {
    void Proc(C_ForceField tgt_, DrawSchedule schedule_);
}

public interface IForceIntegratedCodecState {
    System.Nullable<bool> UseIntegratedCodec { get; set; }
}

/// <summary>
/// IParam hides IDeepCopyable.deepCopy with new. An implementing class can therefore answer the two
/// calls differently through an explicit implementation, and callers holding an IDeepCopyable reach
/// the base one. GetDeepCopy is a third, separate copy method.
/// </summary>
public interface IParam : IDeepCopyable {
    string Name { get; set; }
    string CharCode { get; set; }
    bool Enable { get; set; }
    bool Visible { get; set; }
    string GroupName { get; set; }
    bool IsExpanded { get; set; }
    object GetDeepCopy();
    new object deepCopy();
    void save(ProjectWriter writer);
    void load(System.Xml.XmlReader reader);
    void setValue(IParam source);
}

public interface IParamInterpolateKeyframe {
    InterpolationTypes InterpolationType { get; set; }
    long Time { get; set; }
}

/// <summary>
/// The type parameter is named Type, which inside this interface shadows System.Type.
/// InterpolationType is redeclared with new, so implementers must satisfy both this property and
/// the base one.
/// </summary>
public interface IParamKeyframe<Type> : IParamInterpolateKeyframe {
    Type Value { get; set; }
    KeyframeRoleID RoleID { get; set; }
    new InterpolationTypes InterpolationType { get; set; }
    Type InterpolateValue(Type target, double ratio);
    void save(ProjectWriter writer);
    void load(System.Xml.XmlReader reader);
    object deepCopy();
}

/// <summary>
/// Keyframe times are long values. RemoveKeyframe and ShiftKeyframe each have a single-time form
/// and a list form, and the list forms return one bool for the whole batch.
/// </summary>
public interface IParamWithKeyframe : IParam {
    bool Animated { get; set; }
    bool EditableKeyframes { get; set; }
    bool AnimationIsEnable { get; set; }
    void BeginRecord(long time);
    bool AddKeyframe(long time);
    void FinishRecord(long time);
    void ClearKeyframe();
    bool RemoveKeyframe(System.Collections.Generic.List<long> times);
    bool RemoveKeyframe(long time);
    bool ShiftKeyframe(System.Collections.Generic.List<long> originals, long shift);
    bool ShiftKeyframe(long original, long shift);
    bool CanShiftKeyframe(System.Collections.Generic.List<long> originals, long shift);
    System.Collections.Generic.List<long> GetParamKeyframeTime();
    System.Collections.Generic.List<long> GetTempKeyframeTime();
    System.Collections.Generic.List<System.Collections.Generic.List<long>> GetParamKeyframeTimeGroup();
    System.Collections.Generic.List<System.Collections.Generic.List<long>> GetTempKeyframeTimeGroup();
    object GetKeyframe(long time);
    bool HasSameValue(IParamWithKeyframe target);
    void SetValue(object val);
    void Freeze(long time);
}

/// <summary>
/// Parameter carries elapsed seconds and progress side by side, and each implementation picks what
/// it uses. KenBurnsAnimation reads both, while MoveAnimation reads only the seconds.
/// </summary>
public interface IPresetAnimation {
    Matrix44 transform(IPresetAnimation.Parameter param, PresetAnimationConfiguration config);

    public struct Parameter {
        public float sec;
        public float progress;
    }
}

public interface IReferenceCount {
    void addReference(int i);
    void addReference();
    void releaseReference();
}

/// <summary>
/// The raw IDirect3DSurface9 pointer can only be obtained from an unsafe context.
/// D3D9_GetSurfaceIntPtr returns an IntPtr that safe code can hold. Width/Height and
/// actualWidth/actualHeight are declared as separate properties.
/// </summary>
public interface IRenderTarget {
    unsafe global::IDirect3DSurface9* D3D9_GetSurface();
    System.IntPtr D3D9_GetSurfaceIntPtr();
    SystemMemorySurface GetResultSysSurface(SystemMemorySurface cached_surface, ColorFmt format);
    int Width { get; }
    int Height { get; }
    int actualWidth { get; }
    int actualHeight { get; }
}

public interface ITransition {
    void apply(CycleTarget target, CycleTarget input, ITransition.Parameter param);

    /// <summary>
    /// Flag values are distinct powers of two, so several fit in Parameter.flags at once. For
    /// example, PreviewMode | LinearTextureFiltering is 6, and a test looks like (flags &amp;
    /// (int)Flag.PreviewMode) != 0.
    /// </summary>
    public enum Flag {
        AutoTransitionLowerPriority = 1,
        PreviewMode = 2,
        LinearTextureFiltering = 4,
    }

    public struct Parameter {
        public float progress;
        public float progressGradient;
        public Matrix44 transform;
        public int flags;
    }
}

public interface IVertexShader {
    unsafe global::IDirect3DVertexShader9* D3D9_GetVertexShader();
}

public interface I_HasSpriteSeqCom : I_ParticleCommand {
    string Name { get; }
}

public interface I_ParticleCommand {
    void Proc(C_Particle tgt_, DrawSchedule schedule_);
}

/// <summary>
/// Linear is 0, so a keyframe whose interpolation type was never set interpolates linearly.
/// </summary>
public enum InterpolationTypes {
    Linear = 0,
    EaseInW = 1,
    EaseInS = 2,
    EaseOutW = 3,
    EaseOutS = 4,
    EaseInEaseOutW = 5,
    EaseInEaseOutS = 6,
}

public enum KenBurnsInterpolation {
    Linear = 0,
    FastSlow = 1,
    SlowFast = 2,
    EaseOut = 3,
    EaseIn = 4,
}

public enum KeyframeRoleID {
    None = 0,
    GroupStart = 1,
}

public enum PlayState {
    STOP = 0,
    PLAY_FORWARD = 1,
    PAUSE = 2,
}

public enum PrimType {
    LINELIST = 0,
    LINESTRIP = 1,
    POINTLIST = 2,
    TRIANGLEFAN = 3,
    TRIANGLELIST = 4,
    TRIANGLESTRIP = 5,
}

public enum QTFILEOUT_DEVICETYPE {
    noSelect = 0,
    nonDevice = 1,
    mobile3G = 2,
    iPod = 3,
    AppleTV = 4,
    iPhone = 5,
    mpeg4 = 6,
    psp = 7,
    ps3 = 8,
    picture = 9,
    others = 10,
}

public enum QTFILEOUT_FORMAT {
    noSelect = 0,
    mov = 1,
    dv = 2,
    m3gp = 3,
    m3g2 = 4,
    m4v = 5,
    mp4 = 6,
    flc = 7,
    pct = 8,
    avi = 9,
}

public enum QTFILEOUT_PRESETTYPE {
    noSelect = 0,
    HighQuality = 1,
    Standard = 2,
    Compact = 3,
}

/// <summary>
/// COUNT equals the number of formats before it (4), so it can size arrays or bound loops over
/// them. It is not a format itself.
/// </summary>
public enum QT_AUDIO_FORMAT {
    STEREO_128 = 0,
    STEREO_96 = 1,
    STEREO_80 = 2,
    STEREO_64 = 3,
    COUNT = 4,
}

public enum ResourceState {
    None = 0,
    Creating = 1,
    Created = 2,
}

public enum SeekMode {
    FLUSH = 0,
    NOT_FLUSH_PREFETCH = 1,
}

public enum StrokeBlinkShakeMode {
    None = 0,
    Linear = 1,
    LinearHighSpeed = 2,
    LinearEach = 3,
    LinearHighSpeedEach = 4,
}

public enum StrokeColorShakeMode {
    None = 0,
    LinearSpectrum = 1,
    LinearHighSpeedSpectrum = 2,
    RandomRGB = 3,
    LinearSpectrumEach = 4,
    LinearHighSpeedSpectrumEach = 5,
    RandomRGBEach = 6,
}

public enum StrokeMotionShakeMode {
    None = 0,
    Wriggle = 1,
    Elastic = 2,
    HeartBeat = 3,
    ElasticEach = 4,
    HeartBeatEach = 5,
}

public enum StrokeMovementShakeMode {
    None = 0,
    Quake = 1,
    SlideRtoL = 2,
    SlideLtoR = 3,
    SlideBtoT = 4,
    SlideTtoB = 5,
}

public enum StrokeStyleMode {
    Normal = 0,
    TwoStrokes = 1,
    ThreeStrokes1stBackIsMono = 2,
    ThreeStrokes2ndBackIsMono = 3,
}

public enum TemplateViewModeList {
    Default = 0,
    FlipHorizontal = 1,
    FlipVertical = 2,
}

/// <summary>
/// Extends Surface with access to the native Direct3D 9 texture. Callers need an unsafe context to
/// use the returned pointer.
/// </summary>
public abstract class Texture : Surface {
    public abstract unsafe global::IDirect3DTexture9* D3D9_GetTexture();
}

public enum TextureFiltering {
    Point = 0,
    Linear = 1,
}

public enum TimeRemapState {
    NoTimeRemap = 0,
    TimeRemap = 1,
    TimeRemapWithProxy = 2,
}

public enum VideoStreamType {
    Unchecked = 0,
    None = 1,
    H264 = 2,
    MPEG2V = 3,
    MPEG4V = 4,
    Other = 5,
}

/// <summary>
/// COUNT equals the number of formats before it (8) and is not a format itself.
/// </summary>
public enum WM_AUDIO_FORMAT {
    STEREO_32 = 0,
    STEREO_48 = 1,
    STEREO_64 = 2,
    STEREO_96 = 3,
    STEREO_128 = 4,
    STEREO_160 = 5,
    STEREO_192 = 6,
    STEREO_256 = 7,
    COUNT = 8,
}
}
