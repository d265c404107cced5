/*
 * Interface with three methods: a getter returning a short, a consumer of a byte slice given by
 * offset and count, and a producer of a byte array.
 */
namespace A
{
	public interface ONI
	{
		short I();

		void I(byte[] buffer, int offset, int count);

		byte[] Z();
	}
}
