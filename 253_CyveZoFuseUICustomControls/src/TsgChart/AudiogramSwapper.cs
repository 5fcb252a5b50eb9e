/*
 * Base class for objects that show or hide a chart's TSG display for each ear, based on a session.
 * The constructor stores the session and builds one RecursiveSessionValidator per ear.
 * IsCurrentProgramTsg combines that ear's validator with the session's active product to decide
 * whether the ear qualifies. The ...IfTsg helpers apply a visibility or background change only
 * when it does. Subclasses implement ShowTsg and HideTsg, which can use these helpers, and
 * SetTsgVisibility calls them for both ears. Dispose disposes the validators and drops the
 * session.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart
{
    public abstract class AudiogramSwapper : IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds one validator per ear, keyed by EarSide; it is filled in the constructor and read
        /// by IsCurrentProgramTsg.
        /// </summary>
        private readonly Dictionary<EarSide, RecursiveSessionValidator> _Validators = new Dictionary<EarSide, RecursiveSessionValidator>();
        private ISession _Session;

        #endregion

        #region "Constructor / Destructor"

        protected AudiogramSwapper(ISession session)
        {
            // A null session is rejected before anything is stored, because the validators below
            // are built from it.
            if (session == null)
            {
                throw new Exception("Constructor arguments to AudiogramSwapper cannot be null.");
            }

            _Session = session;

            // This runs after _Session is assigned because each validator is constructed with the
            // session; the right ear is registered first, then the left.
            InitializeValidator(EarSide.RIGHT_EAR);
            InitializeValidator(EarSide.LEFT_EAR);
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Calls the abstract ShowTsg or HideTsg for the left ear, then the right. IsShowingTsg is
        /// only updated after both calls return, so an exception from either leaves the flag at its
        /// previous value.
        /// </summary>
        public void SetTsgVisibility(bool isTsgVisible)
        {
            if (isTsgVisible)
            {
                ShowTsg(EarSide.LEFT_EAR);
                ShowTsg(EarSide.RIGHT_EAR);
            }
            else
            {
                HideTsg(EarSide.LEFT_EAR);
                HideTsg(EarSide.RIGHT_EAR);
            }
            IsShowingTsg = isTsgVisible;
        }

        public bool IsShowingTsg { get; protected set; }

        #endregion

        #region "Abstract / Virutal Methods"

        public abstract void ShowTsg(EarSide ear);
        public abstract void HideTsg(EarSide ear);
        protected abstract void Initialize();

        #endregion

        #region "Protected Methods"

        /// <summary>
        /// Throws when no validator is stored for the ear. The conditions short-circuit in order,
        /// so the session's active product is only fetched when the validator reports it valid. For
        /// example, a product with HasTsg true but a null CurrentProgram still yields false.
        /// </summary>
        protected bool IsCurrentProgramTsg(EarSide ear)
        {
            if (!IsValidatorValidForEar(ear))
            {
                throw new InvalidOperationException("Cannot evaluate product for TSG with validator in bad state.");
            }

            return (_Validators[ear].IsActiveProductValid() && _Session.GetActiveProduct(ear).HasTsg && _Session.GetActiveProduct(ear).CurrentProgram != null);
        }


        /// <summary>
        /// Applies the visibility only when IsCurrentProgramTsg is true; otherwise the element
        /// keeps its current state. Because IsCurrentProgramTsg can throw, this method can too.
        /// </summary>
        protected void SetVisibilityIfTsg(Dictionary<EarSide, UIElement> elements, EarSide ear, Visibility visibility)
        {
            if (IsCurrentProgramTsg(ear))
            {
                SetVisibility(elements, ear, visibility);
            }
        }

        /// <summary>
        /// A null dictionary or a missing ear key is a silent no-op, as is a null element in the
        /// overload below.
        /// </summary>
        protected static void SetVisibility(Dictionary<EarSide, UIElement> elements, EarSide ear, Visibility visibility)
        {
            if (elements != null && elements.ContainsKey(ear))
            {
                SetVisibility(elements[ear], visibility);
            }
        }

        protected static void SetVisibility(UIElement element, Visibility visibility)
        {
            if (element != null)
            {
                element.Visibility = visibility;
            }
        }

        protected void SetVisibilityIfTsg(Dictionary<EarSide, Panel> panels, EarSide ear, Visibility visibility)
        {
            if (IsCurrentProgramTsg(ear))
            {
                SetVisibility(panels, ear, visibility);
            }
        }

        protected static void SetVisibility(Dictionary<EarSide, Panel> panels, EarSide ear, Visibility visibility)
        {
            if (panels != null && panels.ContainsKey(ear))
            {
                SetVisibility(panels[ear], visibility);
            }
        }

        protected static void SetVisibility(Panel panel, Visibility visibility)
        {
            if (panel != null)
            {
                panel.Visibility = visibility;
            }
        }

        /// <summary>
        /// Uses the same gate as SetVisibilityIfTsg but sets Background. There are separate Panel
        /// and Control overloads because both WPF types declare their own Background property.
        /// </summary>
        protected void SetBackgroundIfTsg(Dictionary<EarSide, Panel> panels, EarSide ear, Brush brush)
        {
            if (IsCurrentProgramTsg(ear))
            {
                SetBackground(panels, ear, brush);
            }
        }

        protected static void SetBackground(Dictionary<EarSide, Panel> panels, EarSide ear, Brush brush)
        {
            if (panels != null && panels.ContainsKey(ear))
            {
                SetBackground(panels[ear], brush);
            }
        }

        protected static void SetBackground(Panel panel, Brush brush)
        {
            if (panel != null)
            {
                panel.Background = brush;
            }
        }

        protected void SetBackgroundIfTsg(Dictionary<EarSide, Control> controls, EarSide ear, Brush brush)
        {
            if (IsCurrentProgramTsg(ear))
            {
                SetBackground(controls, ear, brush);
            }
        }

        protected static void SetBackground(Dictionary<EarSide, Control> controls, EarSide ear, Brush brush)
        {
            if (controls != null && controls.ContainsKey(ear))
            {
                SetBackground(controls[ear], brush);
            }
        }

        protected static void SetBackground(Control control, Brush brush)
        {
            if (control != null)
            {
                control.Background = brush;
            }
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Returns false when the dictionary is null, lacks the key, or stores null for it.
        /// </summary>
        private bool IsValidatorValidForEar(EarSide ear)
        {
            return (_Validators != null && _Validators.ContainsKey(ear) && _Validators[ear] != null);
        }

        /// <summary>
        /// Rejects any EarSide other than left or right before creating a validator from the
        /// current session.
        /// </summary>
        private void InitializeValidator(EarSide ear)
        {
            if (ear != EarSide.RIGHT_EAR && ear != EarSide.LEFT_EAR)
            {
                throw new ArgumentException("Ear side must always be left or right.");
            }

            if (_Validators == null)
            {
                throw new InvalidOperationException("Cannot initialize with null validator.");
            }

            _Validators[ear] = new RecursiveSessionValidator(_Session, ear);
        }

        #endregion

        #region "IDisposable"

        private bool _IsDisposed;

        /// <summary>
        /// Runs ReleaseManagedResources once; later calls do nothing because of _IsDisposed.
        /// </summary>
        public void Dispose()
        {
            if (!_IsDisposed)
            {
                ReleaseManagedResources();
                _IsDisposed = true;
            }
        }

        /// <summary>
        /// Overrides should call this base version; otherwise the per-ear validators are not
        /// disposed and the session reference is kept.
        /// </summary>
        protected virtual void ReleaseManagedResources()
        {
            foreach (var validator in _Validators.Values)
            {
                validator.Dispose();
            }
            _Session = null;
        }

        #endregion
    }
}
