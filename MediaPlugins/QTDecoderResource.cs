/*
 * A PluginResource that holds nothing; its Dispose runs an empty dtor and then calls
 * GC.SuppressFinalize so the runtime skips finalizing this instance.
 */
using System;
using melvimex;

namespace MediaPlugins
{
    public sealed class QTDecoderResource : PluginResource
    {
        public QTDecoderResource()
            : base()
        { }

        private void dtor()
        {
        }

        protected void Dispose(bool disposing)
        {
            if(disposing)
            {
                dtor();
            }
            else
            {
                dtor();
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
