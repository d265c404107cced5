/*
 * Abstract base that stores an AMI options object and satisfies PJI by forwarding each explicit
 * PJI member. The members go either to Options or to one of the abstract open, wrap and complete
 * methods that subclasses supply.
 */
namespace A
{
	public abstract class StreamHandlerBase : PJI
	{
		/// <summary>
		/// Set once by the constructor and returned both by Options and by PJI.I.
		/// </summary>
		private AMI options;
		public abstract global::System.IO.Stream OpenSource();
		public abstract global::System.IO.Stream OpenTarget();
		public abstract global::System.IO.Stream WrapSource(global::System.IO.Stream stream);
		public abstract global::System.IO.Stream WrapTarget(global::System.IO.Stream stream);
		public abstract void Complete();
		public StreamHandlerBase(AMI options)
		{
			this.options = options;
		}
		AMI PJI.I()
		{
			return this.Options;
		}
		global::System.IO.Stream PJI.Z()
		{
			return this.OpenSource();
		}
		global::System.IO.Stream PJI.DL()
		{
			return this.OpenTarget();
		}
		global::System.IO.Stream PJI.LL(global::System.IO.Stream stream)
		{
			return this.WrapSource(stream);
		}
		global::System.IO.Stream PJI.WL(global::System.IO.Stream stream)
		{
			return this.WrapTarget(stream);
		}
		void PJI.QL()
		{
			this.Complete();
		}
		public AMI Options
		{
			get
			{
				return this.options;
			}
		}
	}
}
