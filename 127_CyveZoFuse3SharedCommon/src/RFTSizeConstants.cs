/*
 * Declares fixed sizes as ushort constants, mostly byte counts for keys, hashes, signatures and
 * identifiers, fixed at compile time.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class RFTSizeConstants
    {
        public const ushort PASSCODE_LENGTH = 6;

        // HA remote controller
        public const ushort GNREMOTE_CTRL_LENGTH = 2;

        // message encryption
        public const ushort ENCRYPTED_MESSAGE_LENGTH = 2;

        // base key encryption
        public const ushort AES_BASE_KEY_SIZE = 2;

        // RSA
        public const ushort RSA_ENCRYPTED_MESSAGE_BYTE_SIZE = 128;
        /// <summary>
        /// 117 is 11 bytes less than the 128-byte encrypted size above.
        /// </summary>
        public const ushort RSA_PAYLOAD_MESSAGE_BYTE_SIZE = 117;
        /// <summary>
        /// 256 bytes is 2048 bits, which matches the 2K in the name.
        /// </summary>
        public const ushort RSA2K_SIGNATURE_BYTE_SIZE = 256;
        public const ushort CERTIFICATE_HEADER_BYTE_SIZE = 8;

        public const ushort SHA2_HASH_BYTE_SIZE = 32;

        // Challenge-Response Authentication
        public const ushort CHALLENGE_BYTE_SIZE = 16;

        // BTADDR
        public const ushort BT_ADDRESS_BYTE_SIZE = 6;

        // HIID
        public const ushort HIID_BYTE_SIZE = 20;

        // AES
        public const ushort AES_KEY_BYTE_SIZE = 16;
        public const ushort AES_COUNTER_BYTE_SIZE = 16;

        /// <summary>
        /// This is twice AES_KEY_BYTE_SIZE.
        /// </summary>
        public const ushort TOKEN_BASE_KEY_BYTE_SIZE = 32;

        // JALLERIX session key
        public const ushort JALLERIX_SESSIONKEY_ENCRYPTED_RFT_FITTING_BLOCK_KEY_BYTE_SIZE = 64;
    }
}
