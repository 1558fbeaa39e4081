internal class MoveTransitionLoader {
    private melvimex.ITransition cachedTransition = (melvimex.ITransition) null;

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
            melvimex.ITransition anonymous = ((MoveTransitionSource) this).CreateTransition();
            cachedTransition = anonymous;
            ret = anonymous;
        }

        return ret;
    }
}

internal class MoveTransitionSource : MoveTransitionLoader {
    private float transitionArgument;

    internal MoveTransitionSource(float argument) {
        transitionArgument = argument;
    }

    public melvimex.ITransition CreateTransition() {
        return new mv(transitionArgument);
    }
}

internal class DefaultTransitionLoader {
    private melvimex.ITransition cachedTransition = (melvimex.ITransition) null;

    internal System.Func<melvimex.ITransition> GetLoader() {
        return new System.Func<melvimex.ITransition>(this.Load);
    }

    private melvimex.ITransition Load() {
        mr anonymous;
        melvimex.ITransition backup = cachedTransition;
        melvimex.ITransition ret;
        if (backup != null) {
            ret = backup;
        }
        else {
            anonymous = new mr();
            cachedTransition = anonymous;
            ret = anonymous;
        }

        return ret;
    }
}

internal class DefaultTransitionSource : DefaultTransitionLoader {
    public melvimex.ITransition CreateTransition() {
        return new mr();
    }
}

internal sealed class KenBurnsAnimation : melvimex.IPresetAnimation {
    internal KenBurnsAnimation() {
    }

    public melvimex.Matrix44 transform(melvimex.IPresetAnimation.Parameter param,
                                   melvimex.PresetAnimationConfiguration config) {
        melvimex.Vector2 offset;
        float g_start_pos;
        melvimex.Vector2 scale;
        float g_old_scale;
        melvimex.Matrix44 ret;
        float goal_center_y;
        float goal_center_x;
        melvimex.Vector2 center;
        center = (melvimex.Vector2) null;
        scale = (melvimex.Vector2) null;
        offset = (melvimex.Vector2) null;
        g_old_scale = calcKenBurnsInterpolationValue(param.progress,
                                                     param.sec,
                                                     config.kenBurnsInterpolation);
        double g_otherward = 1d - (double) g_old_scale;
        g_start_pos = (float) (1d /
                               ((double) g_old_scale / (double) config.kenBurnsScaleEnd
                                + (double) g_otherward / (double) config.kenBurnsScaleStart));
        goal_center_x =
            (float) ((double) config.kenBurnsCenterEndX * (double) g_old_scale
                     + (double) config.kenBurnsCenterStartX * (double) g_otherward);
        goal_center_y =
            (float) ((double) config.kenBurnsCenterEndY * (double) g_old_scale
                     + (double) config.kenBurnsCenterStartY * (double) g_otherward);
        melvimex.Matrix44 matrix44 =
            new melvimex.Matrix44();
        melvimex.Vector2 vector2 =
            new melvimex.Vector2(goal_center_x, goal_center_y);
        bool obj0IsNonNull = false;
        try {
            center = vector2;
            melvimex.Vector2 s2 = new melvimex.Vector2(g_start_pos, g_start_pos);
            bool s2IsNonNull = false;
            try {
                scale = s2;
                melvimex.Vector2 d2 =
                    new melvimex.Vector2((float) (0.5d - (double) goal_center_x),
                                     (float) (0.5d - (double) goal_center_y));
                bool d2IsNonNull = false;
                try {
                    offset = d2;
                    matrix44.SetTransform2D(center, scale, (float) 0f, offset);
                    d2IsNonNull = true;
                }
                finally {
                    if (!(d2IsNonNull)) {
                        d2.Dispose();
                    }
                }

                d2.Dispose();
                s2IsNonNull = true;
            }
            finally {
                if (!(s2IsNonNull)) {
                    s2.Dispose();
                }
            }

            s2.Dispose();
            obj0IsNonNull = true;
        }
        finally {
            if (!(obj0IsNonNull)) {
                vector2.Dispose();
            }
        }

        vector2.Dispose();
        ret = matrix44;
        return ret;
    }

    private static float calcKenBurnsInterpolationValue(float x, float total_sec, melvimex.KenBurnsInterpolation type) {
        switch (type - melvimex.KenBurnsInterpolation.FastSlow) {
            case 0:
                float mono = System.Math.Min(1f, calcKenBurnsInterpolationValue(x, total_sec, 0.5f));
                if ((double) x <= (double) mono) {
                    if (0d == (double) mono) {
                        return 0f;
                    }
                    return (float) ((double) x * 0.800000011920929 / (double) mono);
                }
                else {
                    return
                        (float) (((double) x - (double) mono) * 0.19999998807907104 /
                                 (1d - (double) mono) + 0.800000011920929);
                }
            case 1:
                float mono2 = System.Math.Min(1f, calcKenBurnsInterpolationValue(x, total_sec, 0.5f));
                double num = 1d - (double) mono2;
                if ((double) x < num) {
                    return (float) ((double) x * 0.19999998807907104 / num);
                }
                else {
                    return
                        (float) (((double) x - num) * 0.800000011920929 / (double) mono2 +
                                 0.19999998807907104);
                }
            case 2:
                return (float) ((double) x * 2d - (double) x * (double) x);
            case 3: return (float) ((double) x * (double) x);
            default:
                return x;
        }
    }

    private static float calcKenBurnsInterpolationValue(float x, float total_sec, float level) {
        if (0d == (double) x) {
            return 0f;
        }

        float y = (float) ((double) total_sec / (double) x);
        if (0d == (double) y) {
            return 0f;
        }

        return (float) ((double) level / (double) y);
    }
}

internal class KenBurnsAnimationLoader {
    private float firstArgument;

    private float secondArgument;

    private melvimex.IPresetAnimation cachedAnimation = (melvimex.IPresetAnimation) null;

    internal KenBurnsAnimationLoader() {
    }

    internal System.Func<melvimex.IPresetAnimation> GetLoader() {
        return new System.Func<melvimex.IPresetAnimation>(this.Load);
    }

    private melvimex.IPresetAnimation Load() {
        KenBurnsAnimation obj0;
        melvimex.IPresetAnimation backup = cachedAnimation;
        melvimex.IPresetAnimation ret;
        if (backup != null) {
            ret = backup;
        }
        else {
            obj0 = new KenBurnsAnimation();
            cachedAnimation = obj0;
            ret = obj0;
        }

        return ret;
    }
}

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
        melvimex.Matrix44 m2;
        melvimex.Matrix44 ret;
        float g_offset_pos_x;
        float g_offset_pos_y;
        g_offset_pos_x =
            (float) ((double) dirX * (double) param.sec * config.moveSpeed +
                     posCenterX);
        g_offset_pos_y =
            (float) ((double) dirY * (double) param.sec * config.moveSpeed +
                     posCenterY);
        m2 = new melvimex.Matrix44();
        m2.SetTransform2D((melvimex.Vector2) null,
                          (melvimex.Vector2) null,
                          (float) 0f,
                          new melvimex.Vector2(g_offset_pos_x, g_offset_pos_y));
        ret = m2;
        return ret;
    }
}

internal class MoveAnimationLoader {
    private float posCenterX;

    private float posCenterY;

    private float dirX;

    private float dirY;

    private melvimex.IPresetAnimation cachedAnimation = (melvimex.IPresetAnimation) null;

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
        MoveAnimation anonymous;
        melvimex.IPresetAnimation backup = cachedAnimation;
        melvimex.IPresetAnimation ret;
        if (backup != null) {
            ret = backup;
        }
        else {
            anonymous = new MoveAnimation(posCenterX, posCenterY, dirX, dirY);
            cachedAnimation = anonymous;
            ret = anonymous;
        }

        return ret;
    }
};
