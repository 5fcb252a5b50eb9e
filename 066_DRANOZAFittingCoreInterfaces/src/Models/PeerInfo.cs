/*
 * Pairs a peer's string Id with an IsGenerated flag.
 */
namespace DRANOZA.Fitting.Core.Interfaces.Models;

public record PeerInfo(string Id, bool IsGenerated);
