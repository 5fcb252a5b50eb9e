/*
 * Reassembles fragments into a buffer whose size is fixed up front. Each fragment is appended in
 * order and its length recorded, so LongestFragment can report the largest one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.L2CAP
{
	internal class FragmentedData
	{
        private int _index;
        private readonly List<int> _fragmentSizes;

        public byte[] Buffer { get; }

		/// <summary>
		/// Enumerable.Max throws on an empty list, so this needs at least one AddData call first.
		/// </summary>
		public int LongestFragment => _fragmentSizes.Max ();

		public FragmentedData (int totalLength)
        {
            _fragmentSizes = new List<int> ();
            Buffer = new byte[totalLength];
        }

        public bool AddData (byte[] data)
		{
            // Checked before anything is recorded, so a rejected fragment leaves the buffer and
            // the sizes unchanged.
            if (_index + data.Length > Buffer.Length) {
                throw new InvalidOperationException($"Adding more data than expected. Buffer left: {Buffer.Length - _index}, Data size: {data.Length}");
            }

		    _fragmentSizes.Add (data.Length);
			Array.Copy (data, 0, Buffer, _index, data.Length);
			_index += data.Length;
		    // True once the buffer is exactly full. For example, a total length of 10 fed 6 and
		    // then 4 bytes returns false, then true.
		    return _index >= Buffer.Length;
		}

		[ExcludeFromCodeCoverage]
		public override string ToString ()
		{
			return $"Data received: {_index}, Expected length: {Buffer.Length}";
		}
	}
}
