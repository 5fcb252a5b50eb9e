/*
 * Names the kind of update; GetDisplayName turns Web into "WebUpdate" and Market into
 * "MarketUpdate".
 */
using System.ComponentModel.DataAnnotations;

namespace DRANOZA.DevOps.Common.API.Constants
{
    public enum UpdateType
    {

        [Display(Name = "Unknown")]
        Unknown = 0,

        [Display(Name = "WebUpdate")]
        Web,

        [Display(Name = "MarketUpdate")]
        Market,
    }
}
