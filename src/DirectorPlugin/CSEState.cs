/*
 * Three-level check result: passed, warning or error.
 */
namespace Obrotro.Dmc.Vda.Command
{
	public enum CSEState
	{
		Passed,
		Warning,
		Error
	}
}
