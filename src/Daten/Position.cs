/*
 * Declares Position, a Daten subclass with no members of its own.
 */
namespace WelviTix.Daten
{
	public class Position : Daten
	{
		public Position()
		{
		}
	}
}
