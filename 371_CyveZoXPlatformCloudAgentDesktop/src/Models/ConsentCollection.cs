/*
 * Holds a list of consent models as one object, so they can be passed as a unit.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudAgentDesktop.Models
{
    public class ConsentCollection
    {
        public List<ConsentModel> Consents { get; set; }
    }

}
