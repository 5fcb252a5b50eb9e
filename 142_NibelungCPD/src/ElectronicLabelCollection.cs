using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nibelung.CPD
{
    /// <summary>
    /// Collection the first three Electronic labels ("Model", "Fcc", "Ic"). 
    /// </summary>
    /// <remarks>
    /// This collection MIGHT contain more information read from the device, but the know three that we are interessted in have their own public properties. 
    /// To read the entire contents you may use the interface IEnumerable<string>
    /// </remarks>
    public class ElectronicLabelCollection : IElectronicLabelCollection
    {
        private readonly List<string> _labels;

        public string Model
        {
            // Entries are positional: 0 is model, 1 is FCC ID, 2 is IC; a missing position returns
            // null.
            get { return GetElectronicLabelField(0); }
        }

        public string Fcc
        {
            get { return GetElectronicLabelField(1); }
        }

        public string Ic
        {
            get { return GetElectronicLabelField(2); }
        }

        public UInt16 EccFormatVersion { get; }

        public ElectronicLabelCollection(IEnumerable<string> labels, UInt16 eccFormatVersion)
        {
            if (labels == null) throw new ArgumentNullException("labels");
            // Copied so that later changes to the caller's sequence do not change the labels.
            _labels = labels.ToList();
            EccFormatVersion = eccFormatVersion;
        }

        public int Count
        {
            get { return _labels.Count; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _labels.GetEnumerator();
        }

        public IEnumerator<string> GetEnumerator()
        {
            return _labels.GetEnumerator();
        }

        private string GetElectronicLabelField(int index)
        {
            if (_labels.Count <= index) return null;
            return _labels[index];
        }
    }
}
