/*
 * Outcome of obtaining profile data: exception, available or incompatible version.
 */
namespace Obrotro.Dmc.Vda.Command
{
		public enum ProfileDataState
		{
			Exception,
			Available,
			VersionIncompatible
		}
}
