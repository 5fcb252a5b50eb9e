/*
 * Shows one row per available ear-to-ear feature from the ear-to-ear handler, with an on or off
 * value. The table is built in the constructor. It is built again when InitializeAsync runs or an
 * EarToEarChangedEvent arrives, in both cases only if ear-to-ear is available. A build happens
 * only when both left and right active products exist, and it clears the old rows first. Dispose
 * removes the change-event subscription that the constructor makes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class EarToEarViewModel : TableSectionViewModel
{
    /// <summary>
    /// String-service IDs for the row values.
    /// </summary>
    public const string ON = "5302";
    public const string OFF = "5952";
    public const string NAText = "2881";

    private readonly IEventAggregator _EventAggregator;
    private IFittingAPIEarToEarHandler _FittingAPIEarToEarHandler;
    private IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

    public EarToEarViewModel(IStringServiceManager stringService,
                             ICyveZoDialogService cyvezoDialogService,
                             SummaryReportType sectionReportType,
                             EarSide earSide,
                             IFittingAPIEarToEarHandler fittingAPIEarToEarHandler,
                             IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                             IEventAggregator eventAggregator) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        _FittingAPIEarToEarHandler = fittingAPIEarToEarHandler;
        _SessionPropertiesHandler = sessionPropertiesHandler;
        _EventAggregator = eventAggregator;
        // Built before subscribing, so a first table exists even if no change event is ever
        // published.
        BuildE2ETable();
        SubscribeToEvents();
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        //Added the extra check so the side bar E2E check shows only when we have bilaterial devices
        if (_SessionPropertiesHandler?.IsEarToEarAvailable == true)
        {
            await GenerateTableRows();
        }
    }

    private void SubscribeToEvents()
    {
        if (_EventAggregator != null)
        {
            _EventAggregator.GetEvent<EarToEarChangedEvent>().Subscribe(OnEarToEarChanged);
        }
    }

    /// <summary>
    /// Runs as an event handler; GenerateTableRows completes synchronously, so the rows are rebuilt
    /// before the await returns.
    /// </summary>
    private async void OnEarToEarChanged(EventArgs args)
    {
        if (_SessionPropertiesHandler?.IsEarToEarAvailable == true)
        {
            await GenerateTableRows();
        }
    }

    private void UnsubscribeFromEvents()
    {
        if (_EventAggregator != null)
        {
            // Unsubscribes with the same method delegate used in SubscribeToEvents.
            _EventAggregator.GetEvent<EarToEarChangedEvent>().Unsubscribe(OnEarToEarChanged);
        }
    }

    protected override Task GenerateTableRows()
    {
        // Builds the table synchronously and returns an already completed task.
        BuildE2ETable();
        return Task.CompletedTask;
    }

    private void BuildE2ETable()
    {
        // When either ear has no active product, the existing rows are left as they are and not
        // cleared.
        if (_SessionPropertiesHandler?.LeftActiveProduct != null && _SessionPropertiesHandler?.RightActiveProduct != null)
        {
            //Clear all the rows to refresh with latest feature values
            TableViewModel.TableRows.Clear();
            List<E2EUIFeatureStatus> features = _FittingAPIEarToEarHandler.GetE2EUIFeatures();
            if (features != null)
            {
                foreach (var feature in features)
                {
                    // Null or unavailable features produce no row at all.
                    if (feature != null && feature.IsFeatureAvailable)
                    {
                        TableRowViewModel initialRow = new TableRowViewModel()
                        {
                            RowHeader = feature.DisplayName,
                            Values = new List<object>()
                        };

                        // Enabled features show the ON string.
                        if (feature.IsFeatureEnabled)
                        {
                            initialRow.Values.Add(GetString(ON));
                        }
                        else if (!feature.IsFeatureAvailable)
                        {
                            initialRow.Values.Add(GetString(NAText));
                        }
                        else
                        {
                            initialRow.Values.Add(GetString(OFF));
                        }
                        TableViewModel.TableRows.Add(initialRow);
                    }
                }
            }
        }

    }

    public override void Dispose()
    {
        // Unsubscribed before base disposal so a change event cannot trigger a rebuild afterwards.
        UnsubscribeFromEvents();
        base.Dispose();
    }
}
