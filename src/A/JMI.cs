/*
 * Delegate taking an MMI sender and a string value and returning nothing.
 */
namespace A
{
	public delegate void JMI(MMI sender, string value);
}
