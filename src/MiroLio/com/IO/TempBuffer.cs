/*
 * Declares TempBuffer, an enum whose only member is Read.
 */
namespace MiroLio.com.IO
{
	public enum TempBuffer { Read }
}
