using System.Collections.Generic;

namespace OneDriveInternals
{
    /// <summary>
    /// One entry of the discovery reply's "value" list.
    /// </summary>
    public class ServiceData
    {
        public string capability { get; set; }
        public string serviceApiVersion { get; set; }
        public string serviceEndpointUri { get; set; }
        public string serviceResourceId { get; set; }
    }

    /// <summary>
    /// The discovery reply: its "value" list of services.
    /// </summary>
    public class OData
    {
        public List<ServiceData> Value { get; set; }
    }
}
