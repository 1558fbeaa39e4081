/*
 * Holds Ken Burns settings, which default to no zoom centred on the screen, and a move speed, and
 * maps preset codes to animation factories through a static table that is built once.
 */
using System;
using System.Collections.Generic;

namespace melvimex {
/// <summary>
/// プリセットアニメーションの設定 (座標は画面を 0..1 とした値、中心は 0.5)
/// </summary>
public class PresetAnimationConfiguration {
    public KenBurnsInterpolation kenBurnsInterpolation;
    public float kenBurnsScaleStart = 1f;
    public float kenBurnsScaleEnd = 1f;
    public float kenBurnsCenterStartX = 0.5f;
    public float kenBurnsCenterStartY = 0.5f;
    public float kenBurnsCenterEndX = 0.5f;
    public float kenBurnsCenterEndY = 0.5f;
    /// <summary>移動アニメーションの 1 秒あたりの移動量</summary>
    public double moveSpeed;

    // 移動アニメーションは元の位置 (移動量 0) から、コードの向き (y は下向き) へ進む
    private static readonly Dictionary<string, Func<IPresetAnimation>> loaders =
        new Dictionary<string, Func<IPresetAnimation>> {
            { PresetAnimationCodes.KenBurns, new KenBurnsAnimationLoader().GetLoader() },
            { PresetAnimationCodes.MoveLeft, new MoveAnimationLoader(0f, 0f, -1f, 0f).GetLoader() },
            { PresetAnimationCodes.MoveRight, new MoveAnimationLoader(0f, 0f, 1f, 0f).GetLoader() },
            { PresetAnimationCodes.MoveTop, new MoveAnimationLoader(0f, 0f, 0f, -1f).GetLoader() },
            { PresetAnimationCodes.MoveBottom, new MoveAnimationLoader(0f, 0f, 0f, 1f).GetLoader() },
        };

    /// <summary>コード (PresetAnimationCodes) のアニメーションを返す。知らないコードなら null</summary>
    public static IPresetAnimation getAnimation(string code) {
        Func<IPresetAnimation> load;
        // A null code throws ArgumentNullException from TryGetValue; each call runs the loader
        // again, so whether instances are shared is up to the loader.
        return loaders.TryGetValue(code, out load) ? load() : null;
    }
}
}
