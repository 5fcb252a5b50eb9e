/*
 * Base view model for one feature: it holds an ear side, a label, tips and visibility, and
 * supplies change notification and disposal hooks that derived view models override.
 */
using System;
using System.ComponentModel;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.TextBasedWizard.ViewModels
{
    public class AbsractFeatureViewModel : INotifyPropertyChanged, IDisposable
    {
        public EarSide Side                 { get; set; }
        public virtual ObjectName Label     { get; set; }
        public virtual ObjectName Tips      { get; set; }
        
        /// <summary>
        /// Unless overridden, every feature counts as valid.
        /// </summary>
        public virtual bool IsValid()       { return true; }
        public virtual bool IsVisible       { get; set; }
        
        public event PropertyChangedEventHandler? PropertyChanged;
         /// <summary>
         /// None of the auto-properties here call this, so changing them raises no event until
         /// someone invokes it with the property's name.
         /// </summary>
         protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// It is empty so that derived classes can release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
