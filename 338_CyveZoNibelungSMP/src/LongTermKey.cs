/*
 * Holds two 16-byte keys, LTK and MacKey, whose sizes the constructor enforces, and exposes f5 as
 * their 32-byte concatenation with MacKey first.
 */
using System;
using System.Linq;

namespace CyveZo.Nibelung.SMP
{
    internal class LongTermKey
    {
        public byte[] LTK
        {
            get;
        }
        public byte[] MacKey
        {
            get;
        }
        /// <summary>
        /// Builds a new array on every read, so editing the result does not change the stored keys,
        /// which are kept by reference.
        /// </summary>
        public byte[] f5 { get { return MacKey.Concat(LTK).ToArray(); } }

        public LongTermKey(byte[] ltk, byte[] macKey)
        {
            if (ltk == null)
            {
                throw new ArgumentNullException("ltk");
            }
            if (ltk.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes. Was " + ltk.Length, "ltk");
            }
            if (macKey == null)
            {
                throw new ArgumentNullException("macKey");
            }
            if (macKey.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes. Was " + macKey.Length, "macKey");
            }
            LTK = ltk;
            MacKey = macKey;
        }
    }
}
