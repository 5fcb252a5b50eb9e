/*
 * Backs an expandable section that shows its own grid of rows built from a root curve collection
 * and holds a list of child item view models. It also has an optional details header and a copy
 * command for the section's grid. Dispose passes both the child items and the grid rows to
 * DisposeList before the base class disposes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;

using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Curves;

using TargetAndResponseViewer.Support;

namespace TargetAndResponseViewer.ViewModels;

public class CurveCollectionSectionViewModel : BaseViewModel
{
    #region private fields

    private object _GridData;

    private string _Header;

    private string _DetailsHeader;

    private bool _IsExpanded;

    #endregion

    #region properties

    public object GridData
    {
        get { return _GridData; }
        set { SetProperty(ref _GridData, value); }
    }
    /// <summary>
    /// Never null after construction, because the constructor always creates a collection, even an
    /// empty one.
    /// </summary>
    public ObservableCollection<CurveCollectionItemViewModel> CurveCollectionData { get; set; }

    public string Header
    {
        get { return _Header; }
        set { SetProperty(ref _Header, value); }
    }

    public string DetailsHeader
    {
        get { return _DetailsHeader; }
        set { SetProperty(ref _DetailsHeader, value); }
    }

    public bool IsExpanded
    {
        get { return _IsExpanded; }
        set { SetProperty(ref _IsExpanded, value); }
    }

    public ICommand CopyToClipboardCommand { get; private set; }

    #endregion

    public CurveCollectionSectionViewModel(string header, CurveCollection root, string detailsHeader = null, List<CurveCollectionItemViewModel> curveData = null)
    {
        Header = header;
        GridData = CurveHelper.PopulateList(root);
        DetailsHeader = detailsHeader;

        if (curveData != null)
        {
            // The passed list is copied into a new collection. Later changes to the caller's list
            // do not appear here.
            CurveCollectionData = new ObservableCollection<CurveCollectionItemViewModel>(curveData);
        }
        else
        {
            CurveCollectionData = new ObservableCollection<CurveCollectionItemViewModel>();
        }
        CopyToClipboardCommand = new DelegateCommand(ExecuteCopyToClipboardCommand, CanExecuteCopyToClipboardCommand);
    }

    public override void Dispose()
    {
        DisposeList(CurveCollectionData);
        // If GridData is not an IList, DisposeList receives null.
        DisposeList(GridData as IList);
        base.Dispose();
    }

    #region methods

    /// <summary>
    /// Unlike the item view model, there is no Shift variant; only the section grid is copied. If
    /// GridData is not an IList&lt;CurveViewModel&gt;, the text is empty.
    /// </summary>
    private void ExecuteCopyToClipboardCommand()
    {
        string textToClipboard = CurveViewModel.GetCurvesInformation(this.GridData as IList<CurveViewModel>);
        Clipboard.SetText(textToClipboard);
    }

    private bool CanExecuteCopyToClipboardCommand()
    {
        return this.GridData != null;
    }
    #endregion
}
