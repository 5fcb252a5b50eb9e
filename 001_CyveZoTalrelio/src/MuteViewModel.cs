/*
 * Mirrors the mute state of one ear's active product into IsSelected for a menu item bound to
 * Command. The constructor subscribes to the session's ProductActivated event. When the activated
 * side, read from the sender's string form, includes this item's side, the item drops and re-adds
 * its handler on that side's active product. From then on a "Mute" change on the product is copied
 * into IsSelected, which raises PropertyChanged for bindings. An item created with the default
 * NO_EARS side never attaches to a product, so its IsSelected changes only through its public
 * setter.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Talrelio
{
    public class MuteViewModel : INotifyPropertyChanged
    {
        private readonly ISession _Session;
        private readonly EarSide _Side;
        private ObjectName _Name;
        private bool _IsSelected;
        private ICommand _Command;


        /// <summary>
        /// No null checks here: the session is dereferenced immediately for the subscription, so a
        /// null session throws NullReferenceException in the constructor.
        /// </summary>
        public MuteViewModel(ObjectName name, ICommand command, ISession session, EarSide side = EarSide.NO_EARS)
        {
            _Name = name;
            _Command = command;
            _Session = session;
            _Side = side;
            _Session.ProductActivated += Session_ProductActivated;
        }

        public ObjectName Name
        {
            get
            {
                return _Name;
            }
            private set
            {
                _Name = value;
                OnPropertyChanged(_NameEventArgs);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _IsSelected = value;
                OnPropertyChanged(_IsSelectedEventArgs);
            }
        }

        public ICommand Command
        {
            get
            {
                return _Command;
            }
            private set
            {
                _Command = value;
                OnPropertyChanged(_CommandEventArgs);
            }
        }

        private void Session_ProductActivated(object sender, EventArgs e)
        {
            // The side is recovered by parsing sender.ToString() as an EarSide name, e.g. a sender
            // whose string is "LEFT_EAR" yields EarSide.LEFT_EAR; a string that does not parse
            // leaves the event ignored.
            EarSide ear = EarSide.NO_EARS;
            if (Enum.TryParse(sender.ToString(), out ear))
            {
                // Each branch needs both this item's own side and ContainsSide reporting that the
                // activated value includes it; an item whose side is neither LEFT_EAR nor
                // RIGHT_EAR takes neither branch.
                if (_Side == EarSide.RIGHT_EAR && ear.ContainsSide(EarSide.RIGHT_EAR))
                {
                    // Removing before adding keeps a repeated activation of the same product from
                    // attaching a second handler; removing a handler that is not attached does
                    // nothing, and C# matches the new delegate to the earlier one by target and
                    // method.
                    RemoveActiveProductProperyChanged();
                    AddActiveProductListeners();
                }
                else if (_Side == EarSide.LEFT_EAR && ear.ContainsSide(EarSide.LEFT_EAR))
                {
                    RemoveActiveProductProperyChanged();
                    AddActiveProductListeners();
                }
            }
        }

        private void AddActiveProductListeners()
        {
            if (_Side != EarSide.NO_EARS && _Side != EarSide.NO_EARS)
            {
                // The product is looked up fresh from the session on each call, so the handler
                // goes to whichever product is active for this side at that moment; a product that
                // is not a DirtyFlagImpl makes the cast throw InvalidCastException.
                CyveZo.Fuse.Domain.ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
                if (activeProduct != null)
                {
                    ((DirtyFlagImpl)activeProduct).PropertyChanged += new PropertyChangedEventHandler(ActiveProduct_PropertyChanged);
                }
            }
        }

        private void RemoveActiveProductProperyChanged()
        {
            if (_Side != EarSide.NO_EARS && _Side != EarSide.NO_EARS)
            {
                CyveZo.Fuse.Domain.ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
                if (activeProduct != null)
                {
                    ((DirtyFlagImpl)activeProduct).PropertyChanged -= new PropertyChangedEventHandler(ActiveProduct_PropertyChanged);
                }
            }
        }

        private void ActiveProduct_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other product properties are ignored; the value is read again from the session's
            // current active product rather than from the sender.
            if (e.PropertyName == "Mute")
            {
                if (_Side != EarSide.NO_EARS && _Side != EarSide.NO_EARS)
                {
                    CyveZo.Fuse.Domain.ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
                    if (activeProduct != null)
                    {
                        IsSelected = activeProduct.Mute;
                    }
                }
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _NameEventArgs = new PropertyChangedEventArgs("Name");
        private static readonly PropertyChangedEventArgs _IsSelectedEventArgs = new PropertyChangedEventArgs("IsSelected");
        private static readonly PropertyChangedEventArgs _CommandEventArgs = new PropertyChangedEventArgs("Command");

        #endregion

    }
}
