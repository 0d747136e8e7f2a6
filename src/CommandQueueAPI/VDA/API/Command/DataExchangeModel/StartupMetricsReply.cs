using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// StartupMetrics holds the information needed to represent one startup metric
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class StartupMetrics
    {
        /// <summary>
        /// Gets or sets (MetricName) Represents the name of the metric.
        /// </summary>
        [DataMember]
        public string MetricName { get; set; }

        /// <summary>
        /// Gets or sets (Duration) Represents the duration of the metric in milliseconds.
        /// </summary>
        [DataMember]
        public int Duration { get; set; }
    }

    /// <summary>
    /// StartupMetricsReply holds the Startup metrics for a GetStartupMetrics operation
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class StartupMetricsReply
    {
        /// <summary>
        /// Gets or sets (ClientDataState) Represents the client data state.
        /// </summary>
        [DataMember]
        public StartupMetricsState ClientDataState { get; set; }

        /// <summary>
        /// Gets or sets (ServerDataState) Represents the server data state.
        /// </summary>
        [DataMember]
        public StartupMetricsState ServerDataState { get; set; }

        /// <summary>
        /// Gets or sets (ServerStartupMetrics) Represents the server startup metrics collection.
        /// </summary>
        [DataMember]
        public System.Collections.ObjectModel.Collection<StartupMetrics> ServerStartupMetrics { get; set; }

        /// <summary>
        /// Gets or sets (ClientStartupMetrics) Represents the client startup metrics collection.
        /// </summary>
        [DataMember]
        public System.Collections.ObjectModel.Collection<StartupMetrics> ClientStartupMetrics { get; set; }

        /// <summary>
        /// Gets or sets (IsReconnected) Represents whether the session is reconnected.
        /// </summary>
        [DataMember]
        public bool IsReconnected { get; set; }
    }

}
