/*
 * Wizard step that checks the dome type chosen for each in-situ-enabled side and reports the
 * outcome through the task state. The constructor takes the right and left dome-type objects,
 * clears their selections, and subscribes to their change notifications. After that, any change to
 * a dome's Value reruns Run. Run sets the state to NotStarted while a side with choices still has
 * no selection, to Success when every selected dome is recommended, and to Warning otherwise, then
 * raises the completed event. Dispose removes the subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.InSitu
{
    public sealed class PhysicalPropertiesTask : PreparationWizardTask
    {
        /// <summary>
        /// String-service IDs for the task name, the description and the error text used when
        /// neither side has dome types.
        /// </summary>
        private static class LocalStringIDs
        {
            public const string Name = "3052";
            public const string Description = "5750";
            public const string DomeTypeRequired = "5786";
        }

        /// <summary>
        /// Only change notifications for this property trigger a rerun; changes to other dome
        /// properties are ignored.
        /// </summary>
        private const string _ValueProperty = "Value";
        private IStringServiceManager _StringService;

        /// <summary>
        /// These event args are created once and reused by every setter's notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs _RightDomeArgs = new PropertyChangedEventArgs("RightDome");
        private static readonly PropertyChangedEventArgs _LeftDomeArgs = new PropertyChangedEventArgs("LeftDome");
        private static readonly PropertyChangedEventArgs _ResultArgs = new PropertyChangedEventArgs("Result");

        private InSituDomeTypes _RightDome = null;
        public InSituDomeTypes RightDome
        {
            get
            {
                return _RightDome;
            }
            private set
            {
                _RightDome = value;
                NotifyChange(_RightDomeArgs);
            }
        }

        private InSituDomeTypes _LeftDome = null;
        public InSituDomeTypes LeftDome
        {
            get
            {
                return _LeftDome;
            }
            private set
            {
                _LeftDome = value;
                NotifyChange(_LeftDomeArgs);
            }
        }

        private bool _Result = false;
        public bool Result
        {
            get
            {
                return _Result;
            }
            private set
            {
                _Result = value;
                NotifyChange(_ResultArgs);
            }
        }

        public PhysicalPropertiesTask(IActiveProduct rightProduct, IActiveProduct leftProduct, IStringServiceManager stringService)
        {
            if (rightProduct != null && rightProduct.ProductStore.InSituEnabled)
            {
                RightDome = rightProduct.InSituDomeTypes;
                // The selection is cleared before the handler is attached below, so this reset
                // does not trigger Run and the user has to choose again.
                if (RightDome != null)
                    RightDome.Value = null;
            }

            if (leftProduct != null && leftProduct.ProductStore.InSituEnabled)
            {
                LeftDome = leftProduct.InSituDomeTypes;
                if (LeftDome != null)
                    LeftDome.Value = null;
            }

            _StringService = stringService;
            if (_StringService == null) throw new ArgumentNullException("A string service is required");

            // A side stays null when its product is null, is not in-situ enabled, or has no dome
            // types, and at least one side must remain.
            if (RightDome == null && LeftDome == null) throw new ArgumentNullException(_StringService.GetString(LocalStringIDs.DomeTypeRequired).ToString());

            ID = PreparationWizardIDs.PhysicalPropertyTask;
            Name = _StringService.GetString(LocalStringIDs.Name);
            Description = _StringService.GetString(LocalStringIDs.Description);
            
            // The handlers are attached only after setup, so from here on each selection change
            // re-evaluates the task.
            if (RightDome != null)
                RightDome.PropertyChanged += OnDomePropertyChanged;
            if (LeftDome != null)
                LeftDome.PropertyChanged += OnDomePropertyChanged;
        }

        public override void Run()
        {
            State = TaskStates.Running;
            bool missing = false;
            bool recommended = true;
            // A side counts as missing only if it offers choices but has none selected; a side
            // with an empty Values list never blocks completion.
            if (RightDome != null && RightDome.Values.Any() && RightDome.Value == null)
            {
                missing = true;
            }
            if (LeftDome != null && LeftDome.Values.Any() && LeftDome.Value == null)
            {
                missing = true;
            }
            // A side with no selection leaves recommended unchanged, so if neither side has a
            // selection the result is Success.
            if (!missing)
            {
                if (RightDome != null && RightDome.Value != null)
                {
                    recommended &= RightDome.Value.IsRecommended;
                }
                if (LeftDome != null && LeftDome.Value != null)
                {
                    recommended &= LeftDome.Value.IsRecommended;
                }

            }
            // Example: right has a recommended dome and left a non-recommended one, giving
            // Warning; if left is unselected but has choices, the result is NotStarted.
            if (missing)
                State = TaskStates.NotStarted;
            else if (recommended)
                State = TaskStates.Success;
            else
                State = TaskStates.Warning;
            // The completed event is raised on every run, including each rerun caused by a
            // selection change.
            RaiseCompletedEvent(null);
        }

        /// <summary>
        /// Unhooking from the dome objects stops later dome changes from calling Run on this
        /// disposed task.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (RightDome != null)
                RightDome.PropertyChanged -= OnDomePropertyChanged;
            if (LeftDome != null)
                LeftDome.PropertyChanged -= OnDomePropertyChanged;
        }

        /// <summary>
        /// Selecting a dome reruns Run at once, so the state follows the user's choice.
        /// </summary>
        private void OnDomePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == _ValueProperty)
                Run();
        }
    }
}
