// Stand-in for the analytics tracker (WafGATracker) that CollectExceptionTask reports to. The
// analytics service cannot be had here, so nothing is sent: Init keeps the ids and TrackEvent only
// writes the event to the trace log, which lets the task go on to mail its report.
using System.Diagnostics;

namespace Syromex.AppFramework.Services
{
    public class WafGATracker
    {
        private static WafGATracker instance;

        private readonly string trackingId;
        private readonly string clientId;

        private WafGATracker(string trackingId, string clientId)
        {
            this.trackingId = trackingId;
            this.clientId = clientId;
        }

        public static void Init(string trackingId, string clientId)
        {
            instance = new WafGATracker(trackingId, clientId);
        }

        public static WafGATracker Instance
        {
            get { return instance; }
        }

        public void TrackEvent(string category, string action, string label)
        {
            Trace.WriteLine(string.Format("WafGATracker({0}) event {1}/{2}/{3} not sent: no analytics service", trackingId, category, action, label));
        }
    }
}
