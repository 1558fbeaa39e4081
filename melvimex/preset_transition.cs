/*
 * Draws a transition's input picture over its target in one quad pass with alpha blending, through
 * the shared DefaultTransition.draw. The default transition fades the input in by progress, and
 * the move transition slides it in from one screen away along a direction, applied after any
 * transform given in the parameters.
 */
using System.Collections.Generic;
using melvimex;

/// <summary>
/// 既定のトランジション: input を progress の不透明度で target に重ねる
/// </summary>
internal sealed class DefaultTransition : ITransition {
    private readonly PixelShader fadeShader = new PixelShader("ps.1.1\ntex t0\nmul r0, t0, c0\n");

    public void apply(CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        // The constant (1, 1, 1, progress) leaves colour alone and scales alpha, so progress 0.25
        // draws the input at a quarter opacity over the target.
        draw(target, input, param, param.transform, fadeShader,
             new List<Vector4> { new Vector4(1f, 1f, 1f, param.progress) });
    }

    /// <summary>input の絵を world で変換して target に重ねて描く</summary>
    internal static void draw(CycleTarget target, CycleTarget input, ITransition.Parameter param,
                              Matrix44 world, PixelShaderBase shader, List<Vector4> constants) {
        TargetTexture src = input.GetTargetTexture();
        // A quad the size of the input is built on every call and disposed once drawn.
        using (Vertex vertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, src.Width, src.Height)) {
            DrawArg arg = new DrawArg();
            arg.RenderingTarget = target.GetTargetTexture();
            arg.notClearRenderTarget = true;
            arg.Texture0 = src;
            arg.Vertex = vertex;
            arg.LocalWorldMatrix = world;
            arg.TextureFilter = (param.flags & (int) ITransition.Flag.LinearTextureFiltering) != 0
                                    ? TextureFiltering.Linear
                                    : TextureFiltering.Point;
            arg.destColorOp = DrawArg.DestColorOp.Alpha;
            arg.PixelShader = shader;
            arg.PixelShaderConstant = constants;
            Drawing.Draw(arg);
        }
    }
}

/// <summary>
/// 移動トランジション: input を角度 direction (ラジアン、y は下向き) の向きへ動かして入れる。
/// progress 0 で画面 1 つ分手前、1 で元の位置 (座標は画面を 0..1 とした値)
/// </summary>
internal sealed class MoveTransition : ITransition {
    private readonly float direction;

    internal MoveTransition(float direction) {
        this.direction = direction;
    }

    public void apply(CycleTarget target, CycleTarget input, ITransition.Parameter param) {
        float rest = 1f - param.progress;
        Matrix44 move = new Matrix44();
        // Example: direction 0 and progress 0.25 give rest 0.75 and offset (-0.75, 0), which is
        // three quarters of a screen to the left; the offset reaches 0 at progress 1. The Vector2
        // can be disposed at once because SetTransform2D copies its floats into the matrix.
        using (Vector2 offset = new Vector2(-rest * (float) System.Math.Cos(direction), -rest * (float) System.Math.Sin(direction))) {
            move.SetTransform2D(null, null, 0f, offset);
        }
        // With a transform present, the move is applied after it, because operator * applies its
        // left matrix first.
        DefaultTransition.draw(target, input, param, param.transform == null ? move : param.transform * move, null, null);
    }
}
