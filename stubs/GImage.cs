// Replacement for WUL.Ctrls.GImage, a picture control of an outside control library that cannot
// be had. It is a PictureBox with the members the framework calls: ImageLocation (inherited, loads
// the picture from a file or URL), SkinName, and SafeBeginInvoke.
using System;
using System.Windows.Forms;

namespace WUL.Ctrls
{
    public class GImage : PictureBox
    {
        /// <summary>
        /// Name of the skin picture shown instead of ImageLocation; empty shows ImageLocation.
        /// </summary>
        public string SkinName { get; set; }

        /// <summary>
        /// Runs method on the control's thread without throwing: posted when the handle exists,
        /// run at once when it does not, and dropped when the control is disposed.
        /// </summary>
        public IAsyncResult SafeBeginInvoke(Delegate method)
        {
            if (IsDisposed || Disposing)
            {
                return null;
            }
            if (IsHandleCreated)
            {
                return BeginInvoke(method);
            }
            method.DynamicInvoke();
            return null;
        }
    }
}
