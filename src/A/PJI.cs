/*
 * Interface with one AMI getter, two parameterless Stream getters, two Stream-to-Stream methods
 * and one void call.
 */
using System.IO;
using Newtonsoft.Json.Linq;

namespace A
{
	public interface PJI
	{
		AMI I();

		Stream Z();

		Stream DL();

		Stream LL(Stream stream);

		Stream WL(Stream stream);

		void QL();
	}
}
