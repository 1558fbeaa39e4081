/*
 * Abstract source that combines a list of input sources, with adding, removing and listing inputs
 * left to subclasses. It adds a helper that fits a preview size inside limits and a check for
 * full-resolution preview.
 */
using System;
using System.Runtime.InteropServices;

namespace melvimex {
	public abstract class MixElement : SourceElement {
		public abstract void AddInput(SourceElement input);
		public abstract void RemoveInput(Int32 index);
		public abstract void RemoveInput(SourceElement input);
		public abstract void RemoveAllInput();
		public abstract Int32 GetInputCount();
		public abstract SourceElement GetInput(Int32 index);

		/// <summary>
		/// Fits srcw x srch inside limitw x limith, keeping the aspect ratio with truncating
		/// integer math. It fits the longer side first, then the other side if the result is still
		/// too big, and finally clamps to the limits. For example, 1000x900 in 640x360 becomes
		/// 640x576 after the first pass and 400x360 after the second.
		/// </summary>
		private static void AdjustPreviewSize(Int32 limitw, Int32 limith, Int32 srcw, Int32 srch, out Int32 dstw, out Int32 dsth)
        {
            dstw = srcw;
            dsth = srch;
            if (srcw < srch)
            { // 縦長画像
                if (srch > limith)
                {
                    dsth = limith;
                    dstw = limith * srcw / srch;
                }
            }
            else
            { // 横長画像
                if (srcw > limitw)
                {
                    dstw = limitw;
                    dsth = limitw * srch / srcw;
                }
            }
            if (dstw > limitw || dsth > limith)
            {
                if (srcw < srch)
                { // 縦長画像
                    if (srcw > limitw)
                    {
                        dstw = limitw;
                        dsth = limitw * srch / srcw;
                    }
                }
                else
                { // 横長画像
                    if (srch > limith)
                    {
                        dsth = limith;
                        dstw = limith * srcw / srch;
                    }
                }
            }
            if (dstw > limitw || dsth > limith)
            {
                dstw = limitw;
                dsth = limith;
            }
		}
		/// <summary>
		/// True only when both preview dimensions exactly equal Width and Height.
		/// </summary>
		virtual public bool isFullResolutionPreview
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return (this.previewWidth == this.Width && this.previewHeight == this.Height); }
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			if (disposing) {
				try { } finally { base.Dispose(true); }
			} else {
				try { } finally { base.Dispose(false); }
			}
		}
	}
}
