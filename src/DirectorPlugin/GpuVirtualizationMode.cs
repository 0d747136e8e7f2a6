/*
 * Serializable GPU virtualization modes, ranging from none through pass-through to several vGpu
 * variants.
 */
using System.Runtime.Serialization;
namespace Obrotro.Dmc.Vda.Command
{
	[DataContract]
	public enum GpuVirtualizationMode
	{
		[EnumMember]
		None,
		[EnumMember]
		PassThrough,
		[EnumMember]
		vGpu,
		[EnumMember]
		HostvGpu,
		[EnumMember]
		HostvSga
	}
}
