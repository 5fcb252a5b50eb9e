/*
 * Enumerates the stages a web update can be in, from searching through installing.
 */
namespace DRANOZA.Fitting.LaunchPad.Models;

public enum WebUpdateState
{
    Searching,

    NotConnected,

    NoUpdates,

    Obsolete,

    ReadyToDownload,

    Downloading,

    ReadyToInstall,

    Unzipping,

    Installing
}
