/*
 * A QPI that is already finished when it is built. The flag passed in goes to EL and, unless a
 * target is supplied, also becomes the value GL returns. Each time a handler is raised or GL is
 * called, UL runs if SW() returns 0.
 */
using A;
using System;

namespace A
{
    public class OXI : TPI, QPI
    {
        private object target;

        public OXI(bool isError, object progressObject)
        {
            this.target = isError;
            EL(isError);
            q = progressObject;
        }

        public OXI(bool isError, object target, object progressObject)
        {
            this.target = target;
            EL(isError);
            q = progressObject;
        }

        public OXI(bool isError, string message, NPI handler, object progressObject)
        {
            this.target = isError;
            EL(isError);
            q = progressObject;
            // Combine keeps any handler already attached to ae.
            ae = (NPI)Delegate.Combine(ae, handler);
        }

        public OXI(bool isError, AsyncCallback cb, object progressObject)
        {
            this.target = isError;
            EL(isError);
            q = progressObject;
            am = cb;
        }

        protected override void ZL(EventArgs e)
        {
            base.ZL(e);
            RoundFinish();
        }

        protected override void DL(NPI e)
        {
            base.DL(e);
            RoundFinish();
        }

        void RoundFinish()
        {
            if (SW() == 0)
            {
                UL();
            }
        }

        public override object GL()
        {
            RoundFinish();
            return target;
        }
    }
}
