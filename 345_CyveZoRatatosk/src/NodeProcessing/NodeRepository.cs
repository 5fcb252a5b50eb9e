/*
 * Keeps every known FittingNetworkNode keyed by its BLE device id and finds the stored node that
 * an advertisement belongs to. A node can be matched directly by the current BLE device id, or
 * through identity data: IRK blob, then HDI device id, then serial number. When both kinds of
 * match find different nodes, the identity-matched node is moved under the current key and
 * replaces the other one. New nodes are only accepted once they have a unique identifier.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Helpers;
using CyveZo.XPlatform.Logging;

using System;
using System.Collections.Concurrent;
using System.Linq;

namespace CyveZo.Ratatosk.NodeProcessing
{
    internal sealed class NodeRepository
    {
        #region Instance Fields
        private readonly ILogger _logger;
        /// <summary>
        /// Key is the node's Identifier, which NodeUpdater sets to the advertising BLE device's
        /// DeviceId.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, FittingNetworkNode> _nodes = new ConcurrentDictionary<Guid, FittingNetworkNode>();
        #endregion Instance Fields

        #region Constructors
        public NodeRepository(ILogger logger)
        {
            _logger = logger ?? new NullLogger();
        }
        #endregion

        #region Instance Methods
        /// <summary>
        /// Tries to get a <see cref="FittingNetworkNode"/> matching the specified <see cref="AdvertisementNode"/> by the way of DeviceIdentifier or SerialNumber.
        /// </summary>
        /// <param name="node">The node to match.</param>
        /// <returns>A node that was identified to match the specific node or <see langword="null"/> if no matching node could be found.</returns>
        public FittingNetworkNode TryGet(AdvertisementNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (node.BleDevice == null)
            {
                throw new ArgumentException($"{nameof(AdvertisementNode)} must have a {nameof(node.BleDevice)}", nameof(node));
            }


            // The direct key lookup is done separately from the identity chain, so a device whose
            // BLE id changed can still be reconciled below.
            FittingNetworkNode matchedOnIdentifier = MatchByDeviceIdentifier(node);
            // The ?? chain gives the order of precedence: the first non-null match wins, so an IRK
            // match hides any HDI or serial match.
            FittingNetworkNode storedInRepository = MatchByIrk(node)
                                                ?? MatchByHdiDeviceId(node)
                                                ?? MatchBySerialNumber(node);

            if (storedInRepository == null && matchedOnIdentifier == null)
            {
                _logger.Trace($"Node {node.BleDevice.DeviceId} not found in Repository");
                return null;
            }

            // Example: the stored node is keyed A and matched by IRK, the current advertisement
            // comes from device id B, and a different node already sits at B. Key A is removed,
            // the stored node's Identifier becomes B, and key B is overwritten with the stored
            // node. The node previously at B is no longer in the repository.
            if (storedInRepository != null && matchedOnIdentifier != null && storedInRepository.Identifier != matchedOnIdentifier.Identifier)
            {
                _logger.Info($"Found two nodes for {node.BleDevice.DeviceId} - replacing {matchedOnIdentifier}:{matchedOnIdentifier.Identifier} with {storedInRepository}:{storedInRepository.Identifier}");

                // Remove the old
                _ = _nodes.TryRemove(storedInRepository.Identifier, out var k);

                storedInRepository.Identifier = matchedOnIdentifier.Identifier;

                //Add the new
                _ = _nodes.AddOrUpdate(matchedOnIdentifier.Identifier, storedInRepository, (_, __) => storedInRepository);

                return storedInRepository;
            }

            // Reached when only one lookup found a node, or both found nodes with the same
            // Identifier; in that case the node stored under the current device id is preferred.
            return matchedOnIdentifier ?? storedInRepository;
        }

        public bool AddNode(FittingNetworkNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The node is refused, and false returned, if it has no unique identifier. A false
            // result also comes from TryAdd when the key already exists; in that case the existing
            // node stays.
            if (!node.NodeHasUniqueIdentifier())
            {
                _logger.Error($"Trying to add Node without unique identifier to Repository. Ignoring! Node: {node.Identifier}");
                return false;
            }

            _logger.Trace("Adding Node " + node.GetIdentifier() + " to Repository");

            return _nodes.TryAdd(node.Identifier, node);
        }

        private FittingNetworkNode MatchByDeviceIdentifier(AdvertisementNode node)
        {
            // On a miss, matched is left at its default of null, which the method returns.
            if (_nodes.TryGetValue(node.BleDevice.DeviceId, out var matched))
            {
                _logger.Trace($"Node {matched.GetIdentifier()} matched on DeviceIdentifier ({node.BleDevice.DeviceId})");
            }

            return matched;
        }

        private FittingNetworkNode MatchByIrk(AdvertisementNode node)
        {
            if (node.DeviceIdentity == null)
            {
                return null;
            }

            // This is a linear scan over a snapshot of the values. A node without a DeviceIdentity
            // never matches. Blobs are compared byte by byte, not by reference.
            var matched = _nodes.Values
                               .FirstOrDefault(n => 
                               {
                                   return n.DeviceIdentity != null 
                                     && n.DeviceIdentity.BleDeviceIdentityBlob.SequenceEqual(node.DeviceIdentity.BleDeviceIdentityBlob);
                               });

            if (matched != null)
            {
                _logger.Trace("Node " + matched.GetIdentifier() + " matched on IRK");
            }

            return matched;
        }

        private FittingNetworkNode MatchByHdiDeviceId(AdvertisementNode node)
        {
            if (node.DeviceId == null)
            {
                return null;
            }

            // The DeviceId byte arrays are compared by content; nodes with a null DeviceId are
            // skipped.
            var matched = _nodes.Values
                .FirstOrDefault(n => n.DeviceId != null && n.DeviceId.SequenceEqual(node.DeviceId));

            if (matched != null)
            {
                _logger.Trace("Node " + matched.GetIdentifier() + " matched on HDI DeviceId (" + matched.DeviceId?.ToHexString() + ")");
            }

            return matched;
        }

        private FittingNetworkNode MatchBySerialNumber(AdvertisementNode node)
        {
            if (!HasValidSerialNumber(node.SerialNumber))
            {
                return null;
            }

            // Only reached with a valid serial number, so blank or all-zero values never match
            // stored nodes that share them.
            var matched = _nodes.Values
                                .FirstOrDefault(n => n.SerialNumber == node.SerialNumber);

            if (matched != null)
            {
                _logger.Trace("Node " + matched.GetIdentifier() + " matched on Serial Number (" + matched.SerialNumber + ")");
            }

            return matched;
        }

        private static bool HasValidSerialNumber(string serialNumber)
        {
            // A serial number is valid only if it is non-empty and has at least one non-'0'
            // character. For example, "0000" is rejected and "0012" is accepted; null gives false
            // because null == false is false.
            return serialNumber?.IsNullOrEmpty() == false && serialNumber.Any(c => c != '0');
        }
        #endregion Instance Methods
    }
}
