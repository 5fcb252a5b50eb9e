/*
 * Event manager that, on construction, registers a reply parser for each of the four Jalvivik
 * opcodes. Each parser takes the reply bytes, a start index and the packet info, and returns a
 * typed response.
 */
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Ratatosk.Communication.Cpd.Response;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Manager;
using CyveZo.Nibelung.HCI.Manager.Event;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    internal class JalvivikEventManager : EventManager
    {
        public JalvivikEventManager(ICommunicationManager communicationManager, ICommandManager commandManager, IHciEventSender hciEventSender, ScanReportMerger scanReportMerger, IConnectionList connectionList)
            : base(communicationManager, commandManager, hciEventSender, scanReportMerger, connectionList)
        {
            // Replies to an opcode that is not registered here cannot be turned into a typed
            // response, so every opcode sent through JalvivikHciLayer needs its own entry.
            RegisterCustomHciCommand(JalvivikCommandOpcode.JalvivikHciEcho, EchoResponse.CreateFromData);
            // Every registration uses a static CreateFromData method; the ones in EchoResponse and
            // FittingAuthCertificateResponse reject replies too short to parse.
            RegisterCustomHciCommand(JalvivikCommandOpcode.JalvivikGetFittingAuthKeys, FittingAuthKeysResponse.CreateFromData);
            RegisterCustomHciCommand(JalvivikCommandOpcode.JalvivikGetFittingAuthCertificate, FittingAuthCertificateResponse.CreateFromData);
            RegisterCustomHciCommand(JalvivikCommandOpcode.JalvivikGetFittingAuthSessionToken, FittingAuthFromSessionTokenResponse.CreateFromData);
        }
    }
}
