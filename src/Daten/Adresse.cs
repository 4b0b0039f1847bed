/*
 * Declares Adresse, a Daten subclass with no members of its own.
 */
namespace WelviTix.Daten
{
	public class Adresse : Daten
	{
		public Adresse()
		{
		}
	}
}
