/*
 * Defines two view-model contracts raising PropertyChanged: a base with identity, visibility,
 * session flags, dates, group, selection and read state, and an extension adding title, expansion
 * and statuses.
 */
using System;
using System.ComponentModel;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.Patient.Support;

namespace CyveZo.Fuse2.Patient.Models
{
    public interface IRemoteOptimizationServiceViewModel : INotifyPropertyChanged
    {
        String ID { get; }
        Boolean IsVisible { get; set; }
        bool IsClosedSession { get; }
        bool IsOpenSession { get; }

        ROSDataItemViewModel Parent { get; set; }

        DateTimeOffset ReceivedDate { get; }

        DateTimeOffset LastModifiedData { get; }

        string GroupId { get; }

        bool IsSelected { get; set; }
        bool IsUnread { get; set; }
    }

    public interface IExpanderViewOptimizationViewModel : IRemoteOptimizationServiceViewModel
    {
        ObjectName Title { get; }

        /// <summary>
        /// SelectedListBoxItemBehavior only tracks items whose CanExpand is true when they are
        /// selected.
        /// </summary>
        Boolean CanExpand { get; }
        Boolean IsExpanded { get; set; }

        string ChangedBy { get; }

        ROSStatus InitialStatus { get; }
        ROSStatus Status { get; }
    }
}
