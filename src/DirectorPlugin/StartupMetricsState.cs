/*
 * Startup metrics outcome: exception, available or incompatible version.
 */
using System;
namespace Obrotro.Dmc.Vda.Command
{
	public enum StartupMetricsState
	{
		Exception,
		Available,
		VersionIncompatible
	}
}
