namespace A
{
	public interface WII
	{
		long I();

		void Z();

		void I(int value);

		void I(byte[] data);

		void I(byte[] buffer, int offset, int count);
	}
}
