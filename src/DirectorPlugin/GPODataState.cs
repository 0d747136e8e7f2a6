/*
 * Outcome of fetching GPO data: exception, no records, present or incompatible version.
 */
using System;
namespace Obrotro.Dmc.Vda.Command
{
	public enum GPODataState
	{
		Exception,
		NoRecords,
		Present,
		VersionIncompatible
	}
}
