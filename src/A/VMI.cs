/*
 * Interface with a single parameterless method that returns an int.
 */
namespace A
{
	public interface VMI
	{
		int I();
	}
}
