using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// RAConnectionStringReply will capture the result of a GetRAConnectionString operation. 
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class GetRAConnectionStringReply
    {
        /// <summary>
        /// get the response of the operation
        /// </summary>
        [DataMember]
        public string RAConnectionString { get; set; }
    }

}
