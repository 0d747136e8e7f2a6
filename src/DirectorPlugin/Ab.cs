using System.Runtime.Serialization;
namespace Obrotro.Dmc.Vda.Command
{
	[DataContract]
	public enum GpuMake
	{
		[DataMember]
		Nvidia,
		[DataMember]
		Intel,
		[DataMember]
		Amd,
		[DataMember]
		Others
	}
}
