/*
 * Backs one curve collection shown as a grid, with an optional second grid of offsets. Both grids
 * are row lists built by CurveHelper.PopulateList. The copy command puts the text form of one grid
 * on the clipboard, and holding Shift selects the offsets grid instead of the main one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;

using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Curves;

using TargetAndResponseViewer.Support;

namespace TargetAndResponseViewer.ViewModels;

public class CurveCollectionItemViewModel : BaseViewModel
{
    #region private fields

    private object _GridData;

    private string _Header;

    /// <summary>
    /// Left null when no offsets are passed or the offsets collection is empty.
    /// </summary>
    private object _OffsetsGridData;
    #endregion

    #region properties

    public object GridData
    {
        get { return _GridData; }
        set { SetProperty(ref _GridData, value); }
    }

    public string Header
    {
        get { return _Header; }
        set { SetProperty(ref _Header, value); }
    }

    public object OffsetsGridData
    {
        get { return _OffsetsGridData; }
        set { SetProperty(ref _OffsetsGridData, value); }
    }
    /// <summary>
    /// Recomputed from _GridData on every read rather than stored.
    /// </summary>
    public bool IsCollectionEmpty => CheckCollectionEmpty();

    public ICommand CopyToClipboardCommand { get; private set; }

    #endregion

    public CurveCollectionItemViewModel(string header, CurveCollection curves, CurveCollection offsets = null)
    {
        Header = header;
        GridData = CurveHelper.PopulateList(curves);
        if (offsets!=null && offsets.Count > 0)
        {
            OffsetsGridData = CurveHelper.PopulateList(offsets);
        }
        CopyToClipboardCommand = new DelegateCommand(ExecuteCopyToClipboardCommand, CanExecuteCopyToClipboardCommand);

    }

    /// <summary>
    /// A GridData that is not an IList, including null, reports false (not empty). Only a real list
    /// with Count 0 reports true.
    /// </summary>
    public bool CheckCollectionEmpty()
    {
        bool isEmpty = false;
        if (_GridData is IList list2)
        {
            isEmpty = list2.Count == 0;
        }
        return isEmpty;
    }
    #region methods

    private void ExecuteCopyToClipboardCommand()
    {
        string textToClipboard = string.Empty;
        
        // Shift is read at the moment the command runs. With Shift held and no offsets grid, the
        // cast yields null, GetCurvesInformation returns "", and the clipboard receives empty
        // text.
        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
        {
            textToClipboard = CurveViewModel.GetCurvesInformation(this.OffsetsGridData as IList<CurveViewModel>);
        }
        else
        {
            textToClipboard = CurveViewModel.GetCurvesInformation(this.GridData as IList<CurveViewModel>);
        }
        Clipboard.SetText(textToClipboard);
    }

    /// <summary>
    /// Enablement depends only on the main grid, whichever grid the Shift key will pick.
    /// </summary>
    private bool CanExecuteCopyToClipboardCommand()
    {
        return this.GridData != null;
    }
    #endregion
}
