/*
 * Keeps an observable list of section items along with a spacing and a chain style, and re-applies
 * the current style whenever the list, the spacing or the style changes. Sections added through
 * AddSection or InsertSection get a PropertyChanged handler, so a "Weight" change on any of them
 * also re-applies the style; the removal paths detach that handler. Under every style except
 * Manual, re-applying clears each section's MaterialColumn and MaterialColumns, while Manual
 * leaves them as they are. Disposing detaches all handlers and empties the list once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CyveZo.Fuse3.Material;
public class SectionedLayout: MaterialBindableBaseViewModel, ISectionedLayout, IDisposable
{
    /// <summary>
    /// Set by Dispose(bool) so that a second Dispose call skips the cleanup.
    /// </summary>
    private bool _IsDisposed;
    /// <summary>
    /// Items added to this collection directly skip both the Weight subscription and the style
    /// re-application.
    /// </summary>
    public ObservableCollection<SectionItem> Sections { get; private set; }
    public int Spacing { get; private set; }
    public SectionsChainStyle SectionsChainStyle { get; private set; }
    /// <summary>
    /// Changing this template does not call UpdateSections.
    /// </summary>
    private MaterialGridItemsPanelTemplates _MaterialGridItemsPanelTemplate;
    public MaterialGridItemsPanelTemplates MaterialGridItemsPanelTemplate
    {
        get
        {
            return _MaterialGridItemsPanelTemplate;
        }
        set
        {
            this.SetProperty(ref _MaterialGridItemsPanelTemplate, value);
        }
    }
    private bool _IsBreakPointBasedOnParent;
    public bool IsBreakPointBasedOnParent
    {
        get
        {
            return _IsBreakPointBasedOnParent;
        }
        set
        {
            this.SetProperty(ref _IsBreakPointBasedOnParent, value);
        }
    }

    public SectionedLayout()
    {
        Sections = new ObservableCollection<SectionItem>();
        // With Manual as the default, sections keep their column values until another style is
        // chosen.
        SectionsChainStyle = SectionsChainStyle.Manual;
    }

    private void SectionItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a "Weight" change re-applies the style, and null event args are ignored.
        if (e?.PropertyName =="Weight")
            UpdateSections();
    }

    private void UpdateSections()
    {
        // A style value that matches none of these cases changes nothing.
        switch (SectionsChainStyle)
        {
            case SectionsChainStyle.Spread:
                UpdateSectionsOnSpread();
                break;
            case SectionsChainStyle.SpreadInside:
                UpdateSectionsOnSpreadInside();
                break;
            case SectionsChainStyle.Weighted:
                UpdateSectionsOnWeight();
                break;
            case SectionsChainStyle.Packed:
                UpdateSectionsOnPacked();
                break;
            case SectionsChainStyle.Manual:
                UpdateSectionsOnManual();
                break;
        }
    }

    private void UpdateSectionsOnSpread()
    {
        foreach (var section in Sections)
        {
            // The null! only silences the nullable warning, so null is actually assigned at
            // runtime.
            section.MaterialColumn = null!;
            section.MaterialColumns = null!;
        }
    }
    private void UpdateSectionsOnSpreadInside()
    {
        foreach (var section in Sections)
        {
            section.MaterialColumn = null!;
            section.MaterialColumns = null!;
        }
    }
    private void UpdateSectionsOnWeight()
    {
        foreach (var section in Sections)
        {
            section.MaterialColumn = null!;
            section.MaterialColumns = null!;
        }
    }
    private void UpdateSectionsOnPacked()
    {
        foreach (var section in Sections)
        {
            section.MaterialColumn = null!;
            section.MaterialColumns = null!;
        }
    }
    private void UpdateSectionsOnManual()
    {
        // Manual leaves every section untouched.
        foreach (var section in Sections)
        {
        }
    }

    public void AddSection(SectionItem section)
    {
        if (section is not null)
        {
            // Adding the same instance twice subscribes it twice and stores it twice.
            section.PropertyChanged += SectionItem_PropertyChanged;

            Sections.Add(section);
            UpdateSections();
        }
    }
    public void InsertSection(int index, SectionItem section)
    {
        // The index must already exist, so an empty list or an index equal to Count is ignored;
        // with 3 sections, only indexes 0 to 2 are accepted.
        if (section is not null && Sections.Count > 0 && index >= 0 && index < Sections.Count)
        {
            section.PropertyChanged += SectionItem_PropertyChanged;

            Sections.Insert(index, section);
            UpdateSections();
        }
    }
    public void RemoveSection(SectionItem section)
    {
        if (section is not null)
        {
            section.PropertyChanged -= SectionItem_PropertyChanged;

            // If the section is not in the list, Remove does nothing, but the style is still
            // re-applied.
            Sections.Remove(section);
            UpdateSections();
        }
    }
    public void RemoveAtSection(int index)
    {
        if (index >= 0 && index < Sections.Count)
        {
            // The handler is detached before RemoveAt, while the index still points at the section
            // being removed.
            Sections[index].PropertyChanged -= SectionItem_PropertyChanged;

            Sections.RemoveAt(index);
            UpdateSections();
        }
    }
    public void ClearSections()
    {
        // Handlers are detached before Clear, and the style is not re-applied afterwards.
        for (int i = 0; i < Sections.Count; i++)
        {
            Sections[i].PropertyChanged -= SectionItem_PropertyChanged;
        }

        Sections.Clear();
    }
    public void SetSpacing(int spacing)
    {
        // Compared before the assignment, so setting 8 when Spacing is already 8 does not re-apply
        // the style.
        bool hasChanged = Spacing != spacing;

        Spacing = spacing;

        if (hasChanged)
            UpdateSections();
    }
    public void SetSectionChainStyle(SectionsChainStyle sectionChainStyle)
    {
        // Re-applies only on a real change, which also means a newly chosen style is applied right
        // away.
        bool hasChanged = SectionsChainStyle != sectionChainStyle;

        SectionsChainStyle = sectionChainStyle;

        if (hasChanged)
            UpdateSections();
    }

    protected virtual void Dispose(bool isDisposing)
    {
        if (!_IsDisposed)
        {
            // When isDisposing is false, only the flag is set and no sections are touched.
            if (isDisposing)
            {
                ClearSections();
            }

            _IsDisposed = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool isDisposing)' method
        Dispose(isDisposing: true);
        GC.SuppressFinalize(this);
    }
}
