/*
 * Declares Versand as a Daten subclass with only an empty constructor.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WelviTix.Daten
{
	public class Versand : Daten
	{
		public Versand()
		{
		}
	}
}
