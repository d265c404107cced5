namespace A
{
	public interface QXI
	{
		string I(string value);

		string Z(string value);
	}
}
