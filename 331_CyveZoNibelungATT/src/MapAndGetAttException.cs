/*
 * Factory signature that builds an error exception from an opcode, an attribute handle and a
 * connection handle.
 */
using CyveZo.Nibelung.ATT.Exceptions.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.ATT
{
    public delegate AttErrorResponseException MapAndGetAttException(RequestCommandOpcode attOpcode,
        AttributeHandle attributeHandle, ConnectionHandle connectionHandle);
}
