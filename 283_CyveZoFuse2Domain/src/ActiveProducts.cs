using Newtonsoft.Json;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.XPlatform.Json;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Domain
{
    /// <summary>
    /// Represents used products for each ear
    /// </summary>
    [Serializable]
    public class ActiveProducts
    {
        /// <summary>
        /// Gets or sets right Active Product
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeJsonConverter<IActiveProduct, ActiveProduct>))]
        public IActiveProduct RightProduct { get; set; }

        /// <summary>
        /// Gets or sets left Active Product
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeJsonConverter<IActiveProduct, ActiveProduct>))]
        public IActiveProduct LeftProduct { get; set; }
    }
}
