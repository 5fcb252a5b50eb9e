/*
 * Lists the stages of an update's lifecycle, each with a Display name equal to its member name;
 * None is 0 and the rest count up from 1.
 */
using System.ComponentModel.DataAnnotations;

namespace DRANOZA.DevOps.Common.API.Constants
{
    public enum UpdateEventType
    {
        [Display(Name = "None")]
        None = 0,

        [Display(Name = "DownloadBegin")]
        DownloadBegin,

        [Display(Name = "DownloadEnd")]
        DownloadEnd,

        [Display(Name = "InstallBegin")]
        InstallBegin,

        [Display(Name = "InstallEnd")]
        InstallEnd,
    }
}
