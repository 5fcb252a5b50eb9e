/*
 * Contract for a layout holding an observable list of SectionItem objects with a chain style,
 * spacing and panel template. It extends IDisposable, so an owner is expected to call Dispose when
 * done with it.
 */
using System;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse3.Material;

public interface ISectionedLayout : IDisposable
{
    #region Properties

    /// <summary>
    /// Get-only: the list changes through its own methods or the AddSection to ClearSections calls
    /// below.
    /// </summary>
    public ObservableCollection<SectionItem> Sections { get; }

    public SectionsChainStyle SectionsChainStyle { get; }

    public int Spacing { get; }

    public MaterialGridItemsPanelTemplates MaterialGridItemsPanelTemplate { get; }

    public bool IsBreakPointBasedOnParent { get; set; }
    #endregion

    #region Methods
    public void AddSection(SectionItem section);

    public void InsertSection(int index, SectionItem section);

    public void RemoveSection(SectionItem section);

    public void RemoveAtSection(int index);

    public void ClearSections();

    public void SetSpacing(int spacing);

    public void SetSectionChainStyle(SectionsChainStyle sectionChainStyle);
    #endregion
}
