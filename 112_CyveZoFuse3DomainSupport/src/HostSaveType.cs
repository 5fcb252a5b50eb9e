/*
 * Lists five save kinds, each pinned to an explicit value from zero to four.
 */
namespace CyveZo.Fuse3.DomainSupport;

public enum HostSaveType
{
    InOffice=0,
    RemoteFineTuning=1,
    LiveAssist=2,
    TimeModified=3,
    TimeCreated=4
}
