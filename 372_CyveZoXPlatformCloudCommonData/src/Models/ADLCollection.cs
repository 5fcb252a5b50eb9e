/*
 * Wraps a list of ADLDataModel; the list stays null until assigned.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class ADLCollection
    {
        public List<ADLDataModel> ADLs { get; set; }
    }
}
