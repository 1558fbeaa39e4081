/// <summary>
/// Creates preset move and Ken Burns animations, plus move and default transitions, and hands them
/// out through lazily caching loaders. Each loader's GetLoader returns a Func bound to that loader
/// instance. Every call of the Func runs Load, which builds the object on first use and returns the
/// same cached instance afterwards. KenBurnsAnimation turns eased progress into a scale and a
/// center blended between start and end values from PresetAnimationConfiguration. MoveAnimation
/// slides by direction times elapsed seconds times the configured speed. Both build their matrix
/// through Matrix44.SetTransform2D.
/// </summary>
internal class MoveTransitionLoader {
    /// <summary>
    /// Stays null until the first Load, then holds the instance that every later Load returns.
    /// </summary>
    private melvimex.ITransition cachedTransition = null;

    internal System.Func<melvimex.ITransition> GetLoader() {
        return new System.Func<melvimex.ITransition>(this.Load);
    }

    private melvimex.ITransition Load() {
        melvimex.ITransition ret;
        melvimex.ITransition backup = cachedTransition;
        if (backup != null) {
            ret = backup;
        }
        else {
            // Load casts itself to MoveTransitionSource to reach CreateTransition. It therefore
            // only succeeds on a MoveTransitionSource instance; on a plain MoveTransitionLoader
            // the cast throws InvalidCastException.
            melvimex.ITransition transition = ((MoveTransitionSource) this).CreateTransition();
            cachedTransition = transition;
            ret = transition;
        }

        return ret;
    }
}

internal class MoveTransitionSource : MoveTransitionLoader {
    /// <summary>
    /// Set once in the constructor and handed to every MoveTransition built from this source.
    /// </summary>
    private float direction;

    internal MoveTransitionSource(float direction) {
        this.direction = direction;
    }

    /// <summary>
    /// Builds a new MoveTransition on every call; only Load keeps one in the cache.
    /// </summary>
    public melvimex.ITransition CreateTransition() {
        return new MoveTransition(direction);
    }
}

internal class DefaultTransitionLoader {
    private melvimex.ITransition cachedTransition = null;

    internal System.Func<melvimex.ITransition> GetLoader() {
        return new System.Func<melvimex.ITransition>(this.Load);
    }

    private melvimex.ITransition Load() {
        DefaultTransition transition;
        melvimex.ITransition backup = cachedTransition;
        melvimex.ITransition ret;
        if (backup != null) {
            ret = backup;
        }
        else {
            // Builds DefaultTransition directly instead of going through
            // DefaultTransitionSource.CreateTransition. Load therefore works on a plain
            // DefaultTransitionLoader too.
            transition = new DefaultTransition();
            cachedTransition = transition;
            ret = transition;
        }

        return ret;
    }
}

internal class DefaultTransitionSource : DefaultTransitionLoader {
    public melvimex.ITransition CreateTransition() {
        return new DefaultTransition();
    }
}

internal sealed class KenBurnsAnimation : melvimex.IPresetAnimation {
    internal KenBurnsAnimation() {
    }

    public melvimex.Matrix44 transform(melvimex.IPresetAnimation.Parameter param,
                                   melvimex.PresetAnimationConfiguration config) {
        float g_scale;
        float g_ratio;
        float center_y;
        float center_x;
        // g_ratio is the eased progress and g_rest its complement. Together they weight the start
        // and end settings below, so with linear easing, progress 0 gives pure start values and
        // progress 1 pure end values.
        g_ratio = calcKenBurnsInterpolationValue(param.progress,
                                                 param.sec,
                                                 config.kenBurnsInterpolation);
        double g_rest = 1d - g_ratio;
        // Scale is blended harmonically: the reciprocals are mixed linearly, not the scales
        // themselves. With start 1, end 2 and g_ratio 0.5 this gives 1 / (0.25 + 0.5) ≈ 1.33
        // rather than 1.5.
        g_scale = (float) (1d /
                           ((double) g_ratio / config.kenBurnsScaleEnd
                            + g_rest / config.kenBurnsScaleStart));
        // The center moves linearly. For example, start 0.2, end 0.6 and g_ratio 0.5 give 0.4.
        center_x =
            (float) ((double) config.kenBurnsCenterEndX * g_ratio
                     + config.kenBurnsCenterStartX * g_rest);
        center_y =
            (float) ((double) config.kenBurnsCenterEndY * g_ratio
                     + config.kenBurnsCenterStartY * g_rest);
        melvimex.Matrix44 matrix44 =
            new melvimex.Matrix44();
        melvimex.Vector2 center =
            new melvimex.Vector2(center_x, center_y);
        // Each Vector2 is disposed exactly once. If a later step throws, its finally block
        // disposes it; otherwise the Dispose call right after that block does. The done flags tell
        // the two paths apart.
        bool centerDone = false;
        try {
            melvimex.Vector2 scale = new melvimex.Vector2(g_scale, g_scale);
            bool scaleDone = false;
            try {
                // The offset shifts the interpolated center onto (0.5, 0.5). For example, center_x
                // 0.4 gives an offset of 0.1.
                melvimex.Vector2 offset =
                    new melvimex.Vector2((float) (0.5d - center_x),
                                     (float) (0.5d - center_y));
                bool offsetDone = false;
                try {
                    matrix44.SetTransform2D(center, scale, 0f, offset);
                    offsetDone = true;
                }
                finally {
                    if (!(offsetDone)) {
                        offset.Dispose();
                    }
                }

                offset.Dispose();
                scaleDone = true;
            }
            finally {
                if (!(scaleDone)) {
                    scale.Dispose();
                }
            }

            scale.Dispose();
            centerDone = true;
        }
        finally {
            if (!(centerDone)) {
                center.Dispose();
            }
        }

        center.Dispose();
        return matrix44;
    }

    /// <summary>
    /// Maps linear progress x onto an eased curve. FastSlow and SlowFast use sec to find what share
    /// of the progress half a second covers, so their shape depends on the animation's length.
    /// </summary>
    private static float calcKenBurnsInterpolationValue(float x, float sec, melvimex.KenBurnsInterpolation type) {
        switch (type) {
            case melvimex.KenBurnsInterpolation.FastSlow:
                // fast_span is the share of the animation that its first 0.5 seconds cover. It is
                // capped at 1 for animations shorter than half a second.
                float fast_span = System.Math.Min(1f, calcKenBurnsInterpolationValue(x, sec, 0.5f));
                if (x <= fast_span) {
                    if (0d == fast_span) {
                        return 0f;
                    }
                    // Roughly 80% of the motion happens within fast_span. With fast_span 0.125, x
                    // 0.0625 gives 0.4, and progress past fast_span maps onto the last 20%.
                    return (float) (x * 0.800000011920929 / fast_span);
                }
                else {
                    return
                        (float) (((double) x - fast_span) * 0.19999998807907104 /
                                 (1d - fast_span) + 0.800000011920929);
                }
            case melvimex.KenBurnsInterpolation.SlowFast:
                // Mirror of FastSlow: the final 0.5 seconds (fast_span2 of the progress) cover
                // roughly 80% of the motion, and everything before them roughly 20%. With
                // fast_span2 0.125, x 0.5 gives 0.5 × 0.2 / 0.875 ≈ 0.114.
                float fast_span2 = System.Math.Min(1f, calcKenBurnsInterpolationValue(x, sec, 0.5f));
                double slow_span = 1d - fast_span2;
                if (x < slow_span) {
                    return (float) (x * 0.19999998807907104 / slow_span);
                }
                else {
                    return
                        (float) ((x - slow_span) * 0.800000011920929 / fast_span2 +
                                 0.19999998807907104);
                }
            case melvimex.KenBurnsInterpolation.EaseOut:
                // Quadratic ease-out and ease-in both map 0 to 0 and 1 to 1. At x 0.5 they give
                // 0.75 and 0.25 respectively.
                return (float) (x * 2d - (double) x * x);
            case melvimex.KenBurnsInterpolation.EaseIn: return (float) ((double) x * x);
            // Linear, and any value without a case, returns x unchanged.
            default:
                return x;
        }
    }

    /// <summary>
    /// Returns the fraction of the whole animation that level seconds take up, estimating the total
    /// length as sec / x. With sec 2 and x 0.5 the total is 4 seconds, so level 0.5 gives 0.125. An
    /// x of 0, or a sec of 0, returns 0.
    /// </summary>
    private static float calcKenBurnsInterpolationValue(float x, float sec, float level) {
        if (0d == x) {
            return 0f;
        }

        float total_sec = (float) ((double) sec / x);
        if (0d == total_sec) {
            return 0f;
        }

        return (float) ((double) level / total_sec);
    }
}

/// <summary>
/// KenBurnsAnimation has no fields, so one cached instance serves every caller. All variation comes
/// from the config passed to transform.
/// </summary>
internal class KenBurnsAnimationLoader {
    private float firstArgument;

    private float secondArgument;

    private melvimex.IPresetAnimation cachedAnimation = null;

    internal KenBurnsAnimationLoader() {
    }

    internal System.Func<melvimex.IPresetAnimation> GetLoader() {
        return new System.Func<melvimex.IPresetAnimation>(this.Load);
    }

    private melvimex.IPresetAnimation Load() {
        KenBurnsAnimation animation;
        melvimex.IPresetAnimation backup = cachedAnimation;
        melvimex.IPresetAnimation ret;
        if (backup != null) {
            ret = backup;
        }
        else {
            animation = new KenBurnsAnimation();
            cachedAnimation = animation;
            ret = animation;
        }

        return ret;
    }
}

/// <summary>
/// The start position and direction are fixed at construction, while the speed arrives on each call
/// through config.
/// </summary>
internal sealed class MoveAnimation : melvimex.IPresetAnimation {
    private readonly float posCenterX;

    private readonly float posCenterY;

    private readonly float dirX;

    private readonly float dirY;

    internal MoveAnimation(float centerX, float centerY, float directionX, float directionY) {
        posCenterX = centerX;
        posCenterY = centerY;
        dirX = directionX;
        dirY = directionY;
    }

    public melvimex.Matrix44 transform(melvimex.IPresetAnimation.Parameter param,
                                   melvimex.PresetAnimationConfiguration config) {
        melvimex.Matrix44 matrix;
        float g_offset_pos_x;
        float g_offset_pos_y;
        // Position grows with elapsed seconds, not with progress. For example, dirX 1, moveSpeed
        // 0.1, sec 2 and posCenterX 0.5 give 0.7.
        g_offset_pos_x =
            (float) ((double) dirX * param.sec * config.moveSpeed +
                     posCenterX);
        g_offset_pos_y =
            (float) ((double) dirY * param.sec * config.moveSpeed +
                     posCenterY);
        matrix = new melvimex.Matrix44();
        using (melvimex.Vector2 offset = new melvimex.Vector2(g_offset_pos_x, g_offset_pos_y)) {
            // Passes null where KenBurnsAnimation passes its center and scale, so only the offset
            // is supplied.
            matrix.SetTransform2D(null,
                                  null,
                                  0f,
                                  offset);
        }
        return matrix;
    }
}

/// <summary>
/// Keeps its own copy of the four values and builds the MoveAnimation from them on the first Load.
/// </summary>
internal class MoveAnimationLoader {
    private float posCenterX;

    private float posCenterY;

    private float dirX;

    private float dirY;

    private melvimex.IPresetAnimation cachedAnimation = null;

    internal MoveAnimationLoader(float centerX, float centerY, float directionX, float directionY) {
        posCenterX = centerX;
        posCenterY = centerY;
        dirX = directionX;
        dirY = directionY;
    }

    internal System.Func<melvimex.IPresetAnimation> GetLoader() {
        return new System.Func<melvimex.IPresetAnimation>(this.Load);
    }

    private melvimex.IPresetAnimation Load() {
        MoveAnimation animation;
        melvimex.IPresetAnimation backup = cachedAnimation;
        melvimex.IPresetAnimation ret;
        if (backup != null) {
            ret = backup;
        }
        else {
            animation = new MoveAnimation(posCenterX, posCenterY, dirX, dirY);
            cachedAnimation = animation;
            ret = animation;
        }

        return ret;
    }
}
