/*
 * GPU vendor list, with EnumMember so each value passes data-contract serialization.
 */
using System.Runtime.Serialization;
namespace Obrotro.Dmc.Vda.Command
{
	[DataContract]
	public enum GpuMake
	{
		[EnumMember]
		Nvidia,
		[EnumMember]
		Intel,
		[EnumMember]
		Amd,
		[EnumMember]
		Others
	}
}
