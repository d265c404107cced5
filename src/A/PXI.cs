/*
 * Interface whose single method returns an array of QPI.
 */
namespace A
{
	public interface PXI
	{
		QPI[] DL();
	}
}
