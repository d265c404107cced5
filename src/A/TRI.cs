namespace A
{
    /// <summary>
    /// Progress of a named copy: bytes processed so far and the total (0 when unknown).
    /// </summary>
    public class TRI : global::System.EventArgs
    {
        private string name;
        private long processed;
        private long target;
        private bool continueRunning = true;

        public TRI(string name, long processed, long target)
        {
            this.name = name;
            this.processed = processed;
            this.target = target;
        }

        /// <summary>
        /// Whether the copy goes on after this report.
        /// </summary>
        public bool I()
        {
            return this.continueRunning;
        }
    }
}
