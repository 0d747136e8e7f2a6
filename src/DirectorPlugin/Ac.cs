using System.Runtime.Serialization;
namespace Obrotro.Dmc.Vda.Command
{
	[DataContract]
	public enum GpuVirtualizationMode
	{
		[DataMember]
		None,
		[DataMember]
		PassThrough,
		[DataMember]
		vGpu,
		[DataMember]
		HostvGpu,
		[DataMember]
		HostvSga
	}
}
