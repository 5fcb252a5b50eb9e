using Prism.Services.Dialogs;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.ViewModels;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CyveZo.Fuse2.Summary.Interfaces;

/// <summary>
/// Service that builds, lays out, prints and exports the summary reports.
/// </summary>
public interface ISummaryReportService
{
    /// <summary>
    /// Gets or sets whether to allow reordering sections in the combined report.
    /// A toolbar button exists in the summary module to toggle this property value.
    /// </summary>
    bool CanReorderSections { get; set; }

    /// <summary>
    /// These three properties describe the report currently being worked on, separately from the
    /// values passed into GenerateReport.
    /// </summary>
    SummaryReportType SummaryReportType { get; set; }
    SummaryReportSubType ReportSubType { get; set; }
    ReportGenerationType ReportGenerationType { get; set; }

    /// <summary>
    /// Populates report sections
    /// </summary>
    void Initialize();

    /// <summary>
    /// Asynchronous form of Initialize.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Populates the combined report sections and initializes the print settings.
    /// </summary>
    /// <returns>True if initialized correctly, false otherwise.</returns>
    bool InitializeCombinedReport();

    /// <summary>
    /// Populates the combined report sections and initializes the print settings.
    /// </summary>
    /// <param name="sectionName">The section name, used to refresh only the specified section.</param>
    /// <returns>True if initialized correctly, false otherwise.</returns>
    bool InitializeCombinedReport(string sectionName);

    /// <summary>
    /// Populates a collection with report sections.
    /// </summary>
    Task InitializeReportSectionsAsync(ObservableCollection<ReportSectionViewModel> collection);

    /// <summary>
    /// Gets the report section.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    /// <returns>The List of ReportSectionViewModel.</returns>
    List<ReportSectionViewModel> GetReportSection(string sectionName);

    /// <summary>
    /// Checks if the given section can be reordered.
    /// </summary>
    /// <param name="sectionName">The section name to check</param>
    /// <returns>True If the section can be reordered, otherwise False.</returns>
    bool CanReorderSection(string sectionName);

    /// <summary>
    /// Adds the sections to the report.
    /// </summary>
    /// <param name="sectionType">Type of the section.</param>
    /// <param name="newSections">The new sections to be added.</param>
    void AddLayoutSections(SectionType sectionType, IList<ReportSectionViewModel> newSections);

    /// <summary>
    /// Restores the default sections. This operation also updates the associated print settings.
    /// </summary>
    void RestoreDefaultSection(string sectionName = null);

    /// <summary>
    /// Determines whether the layout of the specific section is the same as the default layout for the same report.
    /// </summary>
    /// <param name="sectionName">The section name.</param>
    /// <remarks>We need keeping separate booking of the layout related changes from the print settings related changes. So we could know when printsettings was changing.</remarks>
    /// <returns>True if it's the same as default layout, otherwise false.</returns>
    bool IsLayoutSameAsDefault(string sectionName);

    /// <summary>
    /// Determines whether the print settings for a specific report has been changed since it was initialized or restored.
    /// </summary>
    /// <returns>True if the print settings have been changed, false otherwise.</returns>
    bool IsPrintSettingsChanged();

    /// <summary>
    /// Gets the panel holding date, time, page number, and patient name info for each page.
    /// </summary>
    /// <param name="size">The size.</param>
    /// <returns>The stackpanel.</returns>
    StackPanel GetDateTimePanel(System.Windows.Size size);

    /// <summary>
    /// Tells whether the given report sub-type has any data to show.
    /// </summary>
    Task<bool> HasReportData(SummaryReportSubType reportSubType);

    /// <summary>
    /// Gets the print settings for the specific report.
    /// </summary>
    /// <param name="isDefault">default settings if true.</param>
    /// <returns>The print settings for the provided report info.</returns>
    ReportPrintSettings GetPrintSettings(bool isDefault = false);

    /// <summary>
    /// Sets the print settings for the specific report.
    /// </summary>
    /// <param name="settings">The settings.</param>
    void SetPrintSettings(ReportPrintSettings settings);

    /// <summary>
    /// Restores the print settings for the specific report.
    /// </summary>
    void RestorePrintSettings();

    /// <summary>
    /// Generates the report based on siteReportConfig.
    /// </summary>
    /// <param name="reportSubType">The report sub-type.</param>
    /// <param name="reportGenerationType">The cache document type.</param>
    /// <param name="noFontChange">If true, controls defined for CR-17 will not be changed.</param>
    /// <returns>The report data.</returns>
    Task<string> GenerateReport(SummaryReportSubType reportSubType = SummaryReportSubType.Clinician, ReportGenerationType reportGenerationType = ReportGenerationType.Downloading, bool noFontChange = false);

    /// <summary>
    /// Generates the report.
    /// </summary>
    /// <param name="reportSubType">Type of the report.</param>
    /// <param name="reportGenerationType">Type of the cache document.</param>
    /// <param name="dialogParameters">The dialog parameters.</param>
    /// <returns>
    /// The Report data.
    /// </returns>
    Task<FixedDocument> GenerateReportToXps(
        SummaryReportSubType reportSubType,
        ReportGenerationType reportGenerationType,
        IDialogParameters dialogParameters,
        string windowName = null);
}
