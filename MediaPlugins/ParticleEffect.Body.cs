/*
 * Sets up the particle effect's identity, copying, drawing and shared resource. The constructor
 * fills Info. deepCopy builds a fresh instance that shares the plugin resource but owns copied
 * parameters and particles. OnDraw first copies the input to the output and then renders the
 * particles over it through procAndRender.
 */
using melvimex;

namespace MediaPlugins {
    public sealed partial class ParticleEffect {
        public ParticleEffect() {
            Info.Name         = MessageTable.get("textParticleEffectTitle");
            Info.Auth         = "DravoNia inc.";
            Info.DetailInfo   = "Particle Effect Plugin";
            Info.CharCode     = "DravoNia.Particle";
            Info.MajorVersion = 1;
            Info.MinorVersion = 0;
            Info.BuildVersion = 0;
            Info.GroupName    = MessageTable.get("textMenuEffect");
        }

        /// <summary>
        /// Builds a new instance instead of cloning, so the constructor sets the Info values again.
        /// The resource object is shared by reference, while each particle is recreated from X, Y
        /// and Radius so the copy does not share particle objects with the original.
        /// </summary>
        public sealed override object deepCopy() {
            ParticleEffect result = new ParticleEffect();
            result.SetPluginResource(resource);
            result.ParamList = paramDeepCopy();
            foreach (C_Particle p in Particles) {
                result.Particles.Add(new C_Particle(p.X, p.Y, p.Radius));
            }
            return result;
        }

        /// <summary>入力を描き、その上に粒子を白く描く</summary>
        public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info) {
            DrawArg drawArg = new DrawArg();
            drawArg.Vertex          = rectVertex;
            drawArg.RenderingTarget = output;
            drawArg.Texture0        = input;
            Drawing.Draw(drawArg);

            // Runs after the input draw, so the particles land on top of the input in output.
            procAndRender(null, output, info, DrawArg.DestColorOp.Alpha);
            return true;
        }

        public sealed override PluginResource CreatePluginResource() {
            ParticleEffectElementResource result = new ParticleEffectElementResource();
            createParticleEffectPluginResource(result);
            return result;
        }

        public sealed override void SetPluginResource(PluginResource res) {
            // The cast throws InvalidCastException for any other resource type; the field is set
            // before the base call.
            resource = (ParticleEffectElementResource)res;
            base.SetPluginResource(res);
        }
    }
}
