/*
 * Turns manual-mode commands from the view into one-step moves along the parent's frequency and
 * decibel option lists, or a mark of the current point. One command object serves all five
 * actions, its parameter choosing which; whether each action is enabled comes from the parent's
 * bound flags. Enabled state is re-queried at construction, whenever the parent reports a
 * CrossPoint change, and after each handled command. The constructor subscribes to the parent's
 * PropertyChanged and Dispose removes that handler.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using CyveZo.Fuse2.InSitu.Models;

namespace CyveZo.Fuse2.InSitu.ViewModels;

public class ManualModeViewModel : IDisposable
{
    private readonly InSituSideViewModel _Parent;

    public ICommand ManualModeCommand { get; private set; }

    public ManualModeViewModel(InSituSideViewModel parent)
    {
        _Parent = parent;

        // The parent's event holds a reference to this object until Dispose detaches it.
        _Parent.PropertyChanged += OnParentPropertyChanged;

        // ICommand.Execute returns void, so the async lambda runs without being awaited: Execute
        // returns while MoveUp or MoveDown may still be awaiting SetDecibels.
        ManualModeCommand = new DelegateCommand<ManualModeCommands?>(async p => await OnManualMode(p), CanExecuteManualMode);
        UpdateManualModeCommand();
    }

    private void UpdateManualModeCommand()
    {
        (ManualModeCommand as DelegateCommandBase)?.RaiseCanExecuteChanged();
    }

    private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only CrossPoint changes trigger a re-query; other parent property changes leave the
        // enabled states as they are.
        if (e.PropertyName == nameof(_Parent.CrossPoint))
        {
            UpdateManualModeCommand();
        }
    }

    private async Task OnManualMode(ManualModeCommands? arg)
    {
        if (_Parent is not null && arg.HasValue)
        {
            switch (arg)
            {
                case ManualModeCommands.MoveLeft:
                    MoveLeft();
                    break;
                case ManualModeCommands.MoveRight:
                    MoveRight();
                    break;
                case ManualModeCommands.MoveUp:
                    await MoveUp();
                    break;
                case ManualModeCommands.MoveDown:
                    await MoveDown();
                    break;
                case ManualModeCommands.MarkPoint:
                    MarkPoint();
                    break;
            }
            // A move may have reached an end of its list, so enabled states are refreshed after
            // every handled command.
            UpdateManualModeCommand();
        }
    }

    /// <summary>
    /// MoveUp is checked against IsDecibelAtFloor and MoveDown against IsDecibelAtCeiling, matching
    /// MoveUp stepping to an earlier list entry. A null or unlisted argument yields false.
    /// </summary>
    private bool CanExecuteManualMode(ManualModeCommands? arg)
    {
        var result = false;
        if (_Parent is not null && arg.HasValue)
        {
            switch (arg)
            {
                case ManualModeCommands.MoveLeft:
                    result = !_Parent.IsFrequencyAtMin;
                    break;
                case ManualModeCommands.MoveRight:
                    result = !_Parent.IsFrequencyAtMax;
                    break;
                case ManualModeCommands.MoveUp:
                    result = !_Parent.IsDecibelAtFloor;
                    break;
                case ManualModeCommands.MoveDown:
                    result = !_Parent.IsDecibelAtCeiling;
                    break;
                case ManualModeCommands.MarkPoint:
                    result = true;
                    break;
            }
        }
        return result;
    }

    private void MoveLeft()
    {
        // If the current frequency is absent, IndexOf gives -1, so MoveLeft tries -2 and does
        // nothing, while MoveRight steps to index 0.
        var currentIndex = (int)_Parent.FrequencyOptions.IndexOf(_Parent.Frequency);
        var nextIndex = currentIndex - 1;
        if (nextIndex >= 0)
        {
            _Parent.Frequency = _Parent.FrequencyOptions[nextIndex];
        }
    }

    private void MoveRight()
    {
        var currentIndex = (int)_Parent.FrequencyOptions.IndexOf(_Parent.Frequency);
        var nextIndex = currentIndex + 1;
        if (nextIndex < _Parent.FrequencyOptions.Count)
        {
            _Parent.Frequency = _Parent.FrequencyOptions[nextIndex];
        }
    }

    private async Task MoveUp()
    {
        // Up means the previous entry in DecibelOptions; the level goes through SetDecibels as its
        // short value rather than by assigning a property.
        var currentIndex = (int)_Parent.DecibelOptions.IndexOf(_Parent.Decibels);
        var nextIndex = currentIndex - 1;
        if (nextIndex >= 0)
        {
            await _Parent.SetDecibels((short)_Parent.DecibelOptions[nextIndex]);
        }
    }

    private async Task MoveDown()
    {
        var currentIndex = (int)_Parent.DecibelOptions.IndexOf(_Parent.Decibels);
        var nextIndex = currentIndex + 1;
        if (nextIndex < _Parent.DecibelOptions.Count)
        {
            await _Parent.SetDecibels((short)_Parent.DecibelOptions[nextIndex]);
        }
    }

    private void MarkPoint()
    {
        // Always enabled; the work is done by the parent.
        _Parent.MarkPoint();
    }

    public void Dispose()
    {
        _Parent.PropertyChanged -= OnParentPropertyChanged;
    }
}
