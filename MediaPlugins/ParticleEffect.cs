/*
 * Declares a sealed, partial particle effect element tagged with the Effect category and priority
 * 90.0.
 */
using melvimex;

namespace MediaPlugins {
    /// <summary>
    /// 粒子エフェクト
    /// </summary>
    [EffectElementCategory(EffectElementCategoryKey.Effect)]
    [EffectElementPriority(90.0)]
    public sealed partial class ParticleEffect : ParticleEffectElement {

        /// <summary>
        /// Held per instance, not shared between effects.
        /// </summary>
        private ParticleEffectElementResource resource;
    }
}
