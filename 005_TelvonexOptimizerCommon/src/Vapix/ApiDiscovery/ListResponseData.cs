using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.ApiDiscovery
{
    /// <summary>
    /// Response data from getApiList
    /// </summary>
    [Localizable(false)]
    [DataContract]
    internal class ListResponseData
    {
        /// <summary>
        /// Response data from getApiList
        /// </summary>
        /// <param name="apiList"></param>
        [JsonConstructor]
        public ListResponseData(List<ApiDescription> apiList)
        {
            ApiList = apiList;
        }

        /// <summary>
        /// List of existing APIs on the device
        /// </summary>
        [DataMember(Name = "apiList")]
        public List<ApiDescription> ApiList { get; }
    }
}
