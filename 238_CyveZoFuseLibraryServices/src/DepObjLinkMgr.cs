/*
 * Keeps pairs of WPF dependency objects of the same runtime type in step. It either copies a
 * dependency property value from whichever side changed to its partner, or raises
 * LinkedObjectChanged when one side fires a chosen event. The link calls attach one shared handler
 * to both objects and record a Relation, and RemoveLink and RemoveAllLinks detach those handlers
 * before dropping the record. Value changes flow through OnValueChanged into EnforceRelationship,
 * and event firings flow through the OnEventChanged overloads into RaiseEventChanged. The
 * InEnforce and InEvent flags are shared instance state that stop a partner's echo from
 * re-entering those two methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace CyveZo.Fuse.Library.Services
{
    public class DepObjLinkMgr
    {
        public delegate void LinkedObjectChangedEventHandler(object sender, LinkedObjectChangedArgs e);

        /// <summary>
        /// Raised once for each recorded relation that holds the firing object, property relations
        /// included, because RaiseEventChanged does not filter by kind.
        /// </summary>
        public event LinkedObjectChangedEventHandler LinkedObjectChanged;

        /// <summary>
        /// One recorded link: a property link has Prop set and Event null, and an event link has
        /// Event set and Prop null.
        /// </summary>
        private class Relation
        {
            public DependencyObject Obj1
            {
                get;
                set;
            }

            public DependencyObject Obj2
            {
                get;
                set;
            }

            public DependencyProperty Prop
            {
                get;
                set;
            }

            /// <summary>
            /// The event an event link was made by; null for a property link.
            /// </summary>
            public EventDescriptor Event
            {
                get;
                set;
            }

            /// <summary>
            /// Compares only the two objects, by reference and in order, so (A,B) does not equal
            /// (B,A). Prop and Event are ignored, so a probe holding just the pair finds a stored
            /// relation of either kind.
            /// </summary>
            public override bool Equals(object obj)
            {
                Relation other = obj as Relation;
                return other != null && ReferenceEquals(Obj1, other.Obj1) && ReferenceEquals(Obj2, other.Obj2);
            }

            public override int GetHashCode()
            {
                // XOR gives the same hash for both orders, and equal relations hold identical
                // objects, so it stays consistent with Equals.
                return (Obj1 == null ? 0 : Obj1.GetHashCode()) ^ (Obj2 == null ? 0 : Obj2.GetHashCode());
            }
        }

        /// <summary>
        /// Holds at most one relation per unordered pair, because both link methods check
        /// InCollection before AddToCollection.
        /// </summary>
        private Collection<Relation> relationships;

        /// <summary>
        /// True while EnforceRelationship writes to a partner, so the partner's own value-changed
        /// callback returns at once instead of copying the value back.
        /// </summary>
        private bool InEnforce;
        /// <summary>
        /// True for the whole of RaiseEventChanged, so an event raised during dispatch by a
        /// subscriber or a partner is not dispatched again.
        /// </summary>
        private bool InEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        public DepObjLinkMgr()
        {
            relationships = new Collection<Relation>();
        }

        /// <summary>
        /// Links two dependency objects based on a given dependency property.
        /// If the value of one changes, so too does the other.
        /// </summary>
        /// <param name="obj1">First object to link to.</param>
        /// <param name="obj2">Second object to link to.</param>
        /// <param name="prop">The property to filter off.</param>
        /// <returns>False if the objects could not be linked.</returns>
        public bool LinkByProperty(DependencyObject obj1, DependencyObject obj2, DependencyProperty prop)
        {
            // Runtime types must match exactly, so a subclass and its base are refused.
            if (obj1.GetType() != obj2.GetType())
                return false;

            // An already linked pair, in either order and of either kind, returns true without
            // adding anything, so a second property can't be linked between the same two objects.
            if (InCollection(obj1, obj2))
                return true;

            // Looked up on obj1's type, which equals obj2's type after the check above; a null
            // descriptor leaves the pair unlinked.
            DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(prop, obj1.GetType());

            if (dpd == null)
                return false;

            // Both objects share the one callback, and the sender tells EnforceRelationship which
            // side changed.
            dpd.AddValueChanged(obj1, OnValueChanged);
            dpd.AddValueChanged(obj2, OnValueChanged);
            AddToCollection(obj1, obj2, prop, null);

            return true;
        }

        /// <summary>
        /// Links two instances of a control together by a given event.
        /// If one control raises the event, the other control will also raise that event.
        /// </summary>
        /// <param name="obj1">First control to link to.</param>
        /// <param name="obj2">Second control to link to.</param>
        /// <param name="EventName">The name of the event to filter off.</param>
        /// <returns>False if the objects could not be linked.</returns>
        public bool LinkControls(DependencyObject obj1, DependencyObject obj2, string EventName)
        {
            // A null property marks the relation as an event link, which DetachHandlers and
            // EnforceRelationship rely on.
            return LinkByEvent(obj1, obj2, null, EventName);
        }

        /// <summary>
        /// Removes any previously made links between two dependency objects.
        /// </summary>
        /// <param name="obj1">First object to deteach.</param>
        /// <param name="obj2">Second object to deteach.</param>
        public void RemoveLink(DependencyObject obj1, DependencyObject obj2)
        {
            Relation rel1 = new Relation();
            rel1.Obj1 = obj1;
            rel1.Obj2 = obj2;

            if (relationships.Contains(rel1))
            {
                // IndexOf returns the stored relation, not the probe, and only the stored one
                // carries the Prop or Event that DetachHandlers needs.
                DetachHandlers(relationships[relationships.IndexOf(rel1)]);
                relationships.Remove(rel1);
            }


            // Checked again with the arguments swapped, since the link may have been made in the
            // other order.
            Relation rel2 = new Relation();
            rel2.Obj1 = obj2;
            rel2.Obj2 = obj1;

            if (relationships.Contains(rel2))
            {
                DetachHandlers(relationships[relationships.IndexOf(rel2)]);
                relationships.Remove(rel2);
            }
        }

        public void RemoveAllLinks()
        {
            // Handlers attached for each relation are detached before the list is emptied.
            foreach (Relation rel in relationships)
                DetachHandlers(rel);
            relationships.Clear();
            relationships = new Collection<Relation>();
        }

        private void DetachHandlers(Relation rel)
        {
            if (rel.Prop != null)
            {
                // Rebuilt from the same property and type used when linking, so it removes the
                // callbacks that were added through it.
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(rel.Prop, rel.Obj1.GetType());
                if (dpd != null)
                {
                    dpd.RemoveValueChanged(rel.Obj1, OnValueChanged);
                    dpd.RemoveValueChanged(rel.Obj2, OnValueChanged);
                }
                return;
            }

            if (rel.Event == null)
                return;

            // A freshly made delegate removes the attached one, because delegates with the same
            // target and method compare equal. A null result means nothing was attached either.
            Delegate handler = CreateEventHandler(rel.Event.EventType);
            if (handler != null)
            {
                rel.Event.RemoveEventHandler(rel.Obj1, handler);
                rel.Event.RemoveEventHandler(rel.Obj2, handler);
            }
        }

        /// <summary>
        /// Only these five delegate types get a handler; any other type gives null.
        /// </summary>
        private Delegate CreateEventHandler(Type eventType)
        {
            // The delegate type chosen here picks the matching OnEventChanged overload, and every
            // overload leads to RaiseEventChanged.
            if (eventType == typeof(SelectionChangedEventHandler))
                return new SelectionChangedEventHandler(OnEventChanged);
            if (eventType == typeof(RoutedEventHandler))
                return new RoutedEventHandler(OnEventChanged);
            if (eventType == typeof(TextChangedEventHandler))
                return new TextChangedEventHandler(OnEventChanged);
            if (eventType == typeof(EventHandler<DataTransferEventArgs>))
                return new EventHandler<DataTransferEventArgs>(OnEventChanged);
            if (eventType == typeof(DependencyPropertyChangedEventHandler))
                return new DependencyPropertyChangedEventHandler(OnEventChanged);
            return null;
        }

        private bool LinkByEvent(DependencyObject obj1, DependencyObject obj2, DependencyProperty prop, string EventName)
        {
            if (obj1.GetType() != obj2.GetType())
                return false;

            if (InCollection(obj1, obj2))
                return true;

            // Events are read from obj1 and matched on DisplayName with exact, case-sensitive
            // comparison; the first match wins.
            EventDescriptorCollection events = TypeDescriptor.GetEvents(obj1);
            EventDescriptor EventDescript = null;

            foreach (EventDescriptor eventDesc in events)
            {
                if (eventDesc.DisplayName == EventName)
                {
                    EventDescript = eventDesc;
                    break;
                }
            }

            if (EventDescript == null)
                return false;


            // For a delegate type CreateEventHandler does not know, no handler is attached, yet
            // the pair is still recorded and true returned.
            Delegate handler = CreateEventHandler(EventDescript.EventType);
            if (handler != null)
            {
                // The same delegate instance goes on both objects.
                EventDescript.AddEventHandler(obj1, handler);
                EventDescript.AddEventHandler(obj2, handler);
            }
            AddToCollection(obj1, obj2, prop, EventDescript);

            return true;
        }

        private void OnValueChanged(object sender, EventArgs args)
        {
            // Only the sender is used from here on; the args are dropped.
            EnforceRelationship(sender, args);
        }

        /// <summary>
        /// Each overload ignores its args and forwards only the sender.
        /// </summary>
        private void OnEventChanged(object sender, SelectionChangedEventArgs args)
        {
            RaiseEventChanged(sender);
        }

        private void OnEventChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            RaiseEventChanged(sender);
        }

        private void OnEventChanged(object sender, RoutedEventArgs args)
        {
            RaiseEventChanged(sender);
        }

        private void OnEventChanged(object sender, TextChangedEventArgs args)
        {
            RaiseEventChanged(sender);
        }

        private void OnEventChanged(object sender, DataTransferEventArgs args)
        {
            RaiseEventChanged(sender);
        }

        private void AddToCollection(DependencyObject obj1, DependencyObject obj2, DependencyProperty prop, EventDescriptor evt)
        {
            Relation rel = new Relation();
            rel.Obj1 = obj1;
            rel.Obj2 = obj2;
            rel.Prop = prop;
            rel.Event = evt;

            relationships.Add(rel);
        }

        private bool InCollection(DependencyObject obj1, DependencyObject obj2)
        {
            foreach (Relation rel in relationships)
            {
                // Matches the pair in either order, unlike Relation.Equals.
                if (((rel.Obj1 == obj1) && (rel.Obj2 == obj2))
                    || ((rel.Obj1 == obj2) && (rel.Obj2 == obj1)))
                    return true;
            }

            return false;
        }

        private void EnforceRelationship(object sender, object args)
        {
            // Re-entry comes from the SetValue below: writing the partner fires its value-changed
            // callback, which lands back here and is ignored. So a change travels one hop only:
            // with links A–B and B–C, a change on A updates B but not C.
            if (InEnforce)
                return;

            DependencyObject obj = (DependencyObject)sender;

            foreach (Relation rel in relationships)
            {
                // Event relations have a null Prop and are skipped. Example: A and B are linked by
                // Width and A is set to 120. B.SetValue(Width, 120) runs, B's callback returns
                // early on InEnforce, and A stays at 120.
                if (rel.Prop != null && ((rel.Obj1 == obj) || (rel.Obj2 == obj)))
                {
                    if (rel.Obj1 == obj)
                    {
                        InEnforce = true;
                        // The sender is Obj1, so Obj1's current value is copied onto Obj2; the
                        // else branch copies the other way.
                        rel.Obj2.SetValue(rel.Prop, rel.Obj1.GetValue(rel.Prop));
                        InEnforce = false;
                    }
                    else
                    {
                        InEnforce = true;
                        rel.Obj1.SetValue(rel.Prop, rel.Obj2.GetValue(rel.Prop));
                        InEnforce = false;
                    }
                }
            }
        }

        private void RaiseEventChanged(object sender)
        {
            if (InEvent)
                return;

            // Set before the loop, so a subscriber that makes the partner fire the same event does
            // not start another round; the partner's firing goes unreported.
            InEvent = true;

            foreach (Relation rel in relationships)
            {
                if (rel.Obj1 == sender)
                {
                    // changedObject is always the sender and affectedObject is its partner in this
                    // relation.
                    LinkedObjectChangedArgs args = new LinkedObjectChangedArgs();
                    args.changedObject = rel.Obj1;
                    args.affectedObject = rel.Obj2;
                    if(LinkedObjectChanged != null)
                        LinkedObjectChanged(this, args);
                }
                else if (rel.Obj2 == sender)
                {
                    LinkedObjectChangedArgs args = new LinkedObjectChangedArgs();
                    args.changedObject = rel.Obj2;
                    args.affectedObject = rel.Obj1;
                    if(LinkedObjectChanged != null)
                        LinkedObjectChanged(this, args);
                }
            }

            InEvent = false;
        }
    }

    /// <summary>
    /// Created without a RoutedEvent; it only carries the two objects in public fields for
    /// LinkedObjectChanged.
    /// </summary>
    public class LinkedObjectChangedArgs : RoutedEventArgs
    {
        public DependencyObject changedObject;
        public DependencyObject affectedObject;
    }
}
