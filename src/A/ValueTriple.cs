/*
 * Holds three mutable long values; Third keeps only the low 32 bits of what is assigned.
 */
namespace A;

public class ValueTriple
{
	private long second;

	private long first;

	private long third;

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

	public long Third
	{
		get
		{
			return third;
		}
		set
		{
			// The mask clears the upper 32 bits, so 0x100000005 is stored as 5 and -1 as
			// 4294967295; Third is never negative.
			third = value & 0xFFFFFFFFu;
		}
	}
}
