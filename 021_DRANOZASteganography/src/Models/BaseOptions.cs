/*
 * Holds the hidden idebug switch, which defaults to false when omitted.
 */
using CommandLine;

namespace DRANOZA.Steganography.Models;

public class BaseOptions
{
    [Option("idebug", Default = false, Hidden = true)]
    public bool? IsDebug { get; set; } = false;
}
