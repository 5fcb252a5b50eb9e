/*
 * A dictionary of Feature objects keyed by ID that links each feature to a frame work controller
 * and to the session's feature managers. Setting FrameWorkController or calling UpdateProgramIndex
 * rebinds: every PropertyChanged handler is removed, then features that have a RatatoskID get the
 * current ProgramIndex and controller, and every feature is subscribed again. Any property change
 * on a feature then runs the feature manager whose RatatoskId matches. That manager gets a lookup
 * delegate so it can read other features in this set by ID. Copy and CopyValues take values from
 * another set only for IDs already present here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;


using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Represents a set of feature object in the feature tree
    /// </summary>
	public class Features : Dictionary<String,Feature>, IDisposable
    {      
        #region Private members
        private IFrameWorkController _FrameWorkController;      
        #endregion

        #region Public members
        public IFrameWorkController FrameWorkController
        {
            get 
            {
                return _FrameWorkController;
            }
            set
            {
                // Handlers are removed before the controller is replaced so each feature is never
                // subscribed twice; assigning null unbinds everything, because SetEventBinding
                // returns early without a controller.
                ClearEventBinding();
                _FrameWorkController = value;
                SetEventBinding();
            }
        }

        /// <summary>
        /// Assigning this alone does not reach the features; it is copied into them only when
        /// SetEventBinding runs.
        /// </summary>
        public Int32 ProgramIndex { get; set; }
        #endregion

        #region Methods and Functions
        public Features()
	    {		           
	    }

        public void UpdateProgramIndex (int newProgramIndex)
        {
            // Without a controller the new index is not even stored, e.g. UpdateProgramIndex(2)
            // leaves ProgramIndex unchanged.
            if (this.FrameWorkController == null)
            {
                return;
            }

            this.ProgramIndex = newProgramIndex;
            // Rebinding is what pushes the new index into each feature that has a RatatoskID.
            ClearEventBinding();
            SetEventBinding();
        }
        
        /// <summary>
        /// Copy the value of the features
        /// Used during the compare feature
        /// </summary>
        /// <param name="features">The features to copy the values from</param>
        public void CopyValues(Features features)
        {
            CopyValues(features, false);
        }

        /// <summary>
        /// Return a copy of feature
        /// </summary>
        public Features Clone()
        {
           
            var cloned=new Features();
            // An empty source yields an empty set with ProgramIndex 0 and no controller, because
            // both are copied only inside this branch.
            if(this.Count>0)
            {
                Feature clonedFeature;
                foreach(var property in this.Values)
                {
                    clonedFeature = (Feature)property.Clone();
                    cloned.Add(clonedFeature.ID, clonedFeature);
                }
                cloned.ProgramIndex = this.ProgramIndex;
                // Assigned after all clones are added so that the setter binds every cloned
                // feature.
                cloned.FrameWorkController = this.FrameWorkController;
            }
            return cloned;
        }

        /// <summary>
        /// Copy the values of the up-to-date features into the current one.
        /// </summary>
        /// <param name="features">The up-to-date features to copy the values from</param>
        public void Copy(Features features)
        {
            foreach (Feature feature in features.Values)
            {
                // IDs that exist only in the source are skipped; nothing is added to this set.
                if (base.ContainsKey(feature.ID))
                {
                    try
                    {
                        // A failure on one feature is reported and the loop moves on to the next
                        // ID.
                        this[feature.ID].Value = features[feature.ID].Value;
                        this[feature.ID].Enabled = features[feature.ID].Enabled;
                        this[feature.ID].UIEnabled = features[feature.ID].UIEnabled;
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                }
            }
        }
        
        internal void CopyValues(Features features, bool isForcedUpdate)
        {
            foreach (Feature feature in features.Values)
            {
                if (base.ContainsKey(feature.ID))
                {
                    try
                    {
                        // The flag is raised only while Value is assigned, and the finally block
                        // lowers it again even if the assignment throws.
                        this[feature.ID].IsForcedUpdate = isForcedUpdate;
                        this[feature.ID].Value = features[feature.ID].Value;
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                    finally
                    {
                        this[feature.ID].IsForcedUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Process FeatureManager of each feature.
        /// </summary>
        public void ProcessFeatureManagers()
        {
            foreach (Feature feature in this.Values)
            {
                // Runs each feature's manager once, whether or not any value has changed.
                this.ProcessFeatureManager(feature);
            }
        }

        /// <summary>
        /// Set event binding after setting the frame work controler and program index.
        /// </summary>
        /// <remarks>
        /// We need registor value changing event of each feature after setting all relevant 
        /// parameters.
        /// </remarks>
        private void SetEventBinding()
        {
            if (this._FrameWorkController == null)
            {
                return;
            }

            foreach (Feature feature in this.Values)
            {
                // Features without a RatatoskID keep their own index and controller but are still
                // subscribed below.
                if (!string.IsNullOrEmpty(feature.RatatoskID))
                {
                    feature.ProgramIndex = ProgramIndex;
                    if (feature.FeatureType == FeatureTypes.EnvCluster)
                    {
                        // EnvCluster features have their controller cleared even when this set has
                        // one.
                        feature.FrameWorkController = null;
                    }
                    else
                    {
                        feature.FrameWorkController = _FrameWorkController;
                    }
                }
                feature.PropertyChanged += OnFeaturePropertyChanged;
            }
        }

        private void ClearEventBinding()
        {
            foreach (Feature feature in this.Values)
            {               
                feature.PropertyChanged -= OnFeaturePropertyChanged;  
            }
        }

        /// <summary>
        /// Passed to feature managers as a lookup; unknown IDs give null.
        /// </summary>
        private Feature OnFeatureRequest(String id)
        {
            if (base.ContainsKey(id))
            {
                return base[id];
            }
            else
            {
                return null;
            }
        }

        private void ProcessFeatureManager(Feature feature)
        {
            if (feature == null)
            {
                return;
            }

            // The first manager with a matching RatatoskId is used; a feature with no match is
            // left untouched.
            IFeatureManager manager = Session.Instance.FeatureManagers.FirstOrDefault(f => f.RatatoskId == feature.RatatoskID);
            if (manager == null)
            {
                return;
            }

            // The property name is always "Value", whichever property raised the change.
            manager.Process(feature, "Value", new OnFeatureRequestDelegate(OnFeatureRequest), Session.Instance);            
        }

        private void OnProgramIndexChanged()
        {
            foreach (Feature feature in this.Values)
            {
                feature.ProgramIndex = this.ProgramIndex;
            }
        }

        private void OnFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {          
            // A sender that is not a Feature becomes null, which ProcessFeatureManager ignores.
            Feature feature = sender as Feature;           
            ProcessFeatureManager(feature);
        }  
        #endregion  
    
        #region IDisposable Members

        public void Dispose()
        {
            // Handlers are removed before the features are disposed, so disposal cannot start
            // manager processing through this set.
            this.ClearEventBinding();
            foreach (Feature feature in this.Values)
            {
                feature.Dispose();
            }
            this._FrameWorkController = null;
            this.Clear();
        }
        #endregion
    }   
}
