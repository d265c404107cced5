namespace A
{
	/// <summary>
	/// Each call returns the same stream instance, so disposing it affects later calls.
	/// </summary>
	public class StreamSource : WJI
	{
		private global::System.IO.Stream stream;
		public StreamSource(global::System.IO.Stream stream)
		{
			this.stream = stream;
		}
		/// <summary>
		/// No new stream is opened here; position carries over between calls.
		/// </summary>
		public global::System.IO.Stream I()
		{
			return this.stream;
		}
	}
}
