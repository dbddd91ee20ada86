/*
 * Internal sealed class whose DeleteInAppeal takes an int id; its body holds no statements.
 */
namespace IPO_SO_Persistent
{
	using EdDelo;

	sealed class InternalCleaner
	{


		public void DeleteInAppeal(int id)
		{
		}
	}
}
