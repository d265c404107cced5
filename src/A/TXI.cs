namespace A
{
	public interface TXI
	{
		WXI I(string value);

		WXI I(string value, bool flag);

		WXI Z(string value);

		WXI Z(string value, bool flag);

		QXI I();

		void I(QXI value);
	}
}
