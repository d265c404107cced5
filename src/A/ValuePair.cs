/*
 * Holds two mutable long values, First and Second, with no checks on either.
 */
namespace A;

internal class ValuePair
{
	private long first;

	private long second;

	public long First
	{
		get
		{
			return first;
		}
		set
		{
			first = value;
		}
	}

	public long Second
	{
		get
		{
			return second;
		}
		set
		{
			second = value;
		}
	}
}
