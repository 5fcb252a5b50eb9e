using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.UndoRedo;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// One handle of an EVFT's classifier view: a classifier, or a group of them moved together
    /// under one name (the five-handle view's speech groups).
    /// </summary>
    public class ClassifierData : INotifyPropertyChanged, IDisposable
    {
        private readonly EVFTClassifier[] _Classifiers;

        public ClassifierData(EVFT evft, EVFTClassifier classifier)
            : this(evft, classifier.Name, new[] { classifier })
        {
        }

        public ClassifierData(EVFT evft, ObjectName name, EVFTClassifier[] classifiers)
        {
            EVFT = evft;
            Name = name;
            _Classifiers = classifiers;
            IDs = classifiers.Select(c => c.ID).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EVFT EVFT { get; private set; }
        public ObjectName Name { get; private set; }
        public List<string> IDs { get; private set; }
        public EarSide Side { get; set; }

        /// <summary>
        /// Whether setting Value records its own undo transaction; off where the caller records the
        /// change in a transaction of its own (EVFT2Page).
        /// </summary>
        public bool RecordUndoTransaction { get; set; } = true;

        public bool Enabled
        {
            get { return EVFT.Enabled; }
        }

        /// <summary>
        /// The first classifier's value; setting it sets every classifier of the handle.
        /// </summary>
        public double Value
        {
            get { return _Classifiers.Length > 0 && _Classifiers[0].Value != null ? Convert.ToDouble(_Classifiers[0].Value) : 0; }
            set
            {
                bool started = RecordUndoTransaction && !UndoRedo.HasCurrentTransaction && UndoRedo.StartTransaction("Change classifier");
                foreach (EVFTClassifier classifier in _Classifiers)
                {
                    classifier.Value = value;
                }
                UndoRedo.EndTransaction(started);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        /// <summary>
        /// Lets go of whoever still listens to the handle.
        /// </summary>
        public void Dispose()
        {
            PropertyChanged = null;
        }
    }
}
