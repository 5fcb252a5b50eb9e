/*
 * Builds the stand-alone mode ids. StandAloneAutomationIds roots them with the
 * "StandAloneAutomationIds" prefix, and the Audiogram, Details, List and Profile classes each add
 * their own name as the next segment, as in
 * "StandAloneAutomationIds.DetailsAutomationIds.SaveAction". Helper methods extend a list-item
 * base id with caller parts when called, by which time the static fields are set. The Patient
 * navigation id and the Manage ids pass through the ToParams extension, whose result becomes the
 * parent id list passed on.
 */
using System.Runtime.CompilerServices;
using CyveZo.Fuse3.Automation.Extensions;
using static CyveZo.Fuse3.Automation.NavigationAutomationIds;

namespace CyveZo.Fuse3.Automation.StandAlone;

#region StandAloneAutomationIds

public static class AudiogramAutomationIds
{
    private static string ConstructAutomationId([CallerMemberName] string id = "") => StandAloneAutomationIds.ConstructAutomationId(id, nameof(AudiogramAutomationIds));

    // Primary Actions
    public static readonly string ClearAction = ConstructAutomationId();

    // Lists
    public static readonly string CurveTypeItems = ConstructAutomationId();
    /// <summary>
    /// CurveTypeItems and CurveTypeItemsAutomationIds are separate ids; only the latter is the base
    /// that GetCurveTypeItemsAutomationIds extends.
    /// </summary>
    public static readonly string CurveTypeItemsAutomationIds = ConstructAutomationId();

    public static readonly string CellItemsRight = ConstructAutomationId();
    public static readonly string CellItemsLeft = ConstructAutomationId();
    public static readonly string CellItemsAutomationIds = ConstructAutomationId();

    // Secondary Actions
    public static readonly string CopyRightAction = ConstructAutomationId();
    public static readonly string CopyLeftAction = ConstructAutomationId();
    public static readonly string MaskedAction = ConstructAutomationId();
    public static readonly string NoResponseAction = ConstructAutomationId();

    // Helpers
    public static string GetCurveTypeItemsAutomationIds(string item) => Automation.ConstructAutomationId(CurveTypeItemsAutomationIds, item);
    /// <summary>
    /// The side is passed as the suffix, so it lands after the items. Side "R" with items "a", "b"
    /// gives "StandAloneAutomationIds.AudiogramAutomationIds.CellItemsAutomationIds.a.b.R". Blank
    /// side or items are dropped, and GetCurveTypeItemsAutomationIds likewise returns the bare base
    /// for a blank item.
    /// </summary>
    public static string GetCellItemsAutomationIds(string side, params string[] items) => Automation.ConstructAutomationId(CellItemsAutomationIds, side, items);
}

public static class DetailsAutomationIds
{
    private static string ConstructAutomationId([CallerMemberName] string id = "") => StandAloneAutomationIds.ConstructAutomationId(id, nameof(DetailsAutomationIds));

    // Primary Actions
    public static readonly string ProfileAction = ConstructAutomationId();
    public static readonly string AudiogramAction = ConstructAutomationId();
    public static readonly string SessionAction = ConstructAutomationId();
    public static readonly string BackAction = ConstructAutomationId();
    public static readonly string CancelAction = ConstructAutomationId();
    public static readonly string SaveAction = ConstructAutomationId();
    /// <summary>
    /// FitAction also exists in ListAutomationIds; the two ids differ only by the class segment.
    /// </summary>
    public static readonly string FitAction = ConstructAutomationId();
}

public static class ListAutomationIds
{
    /// <summary>
    /// FitAction becomes "StandAloneAutomationIds.ListAutomationIds.FitAction".
    /// </summary>
    private static string ConstructAutomationId([CallerMemberName] string id = "") => StandAloneAutomationIds.ConstructAutomationId(id, nameof(ListAutomationIds));

    /// <summary>
    /// Reads PatientItemsAutomationIds when called, not when declared, so its position above that
    /// field does not matter. id is the suffix, so it comes after the items.
    /// </summary>
    private static string GetPatientItemsAutomationIds(string id, params string[] items) => Automation.ConstructAutomationId(PatientItemsAutomationIds, id, items);

    // Secondary Actions
    public static readonly string FitAction = ConstructAutomationId();
    public static readonly string EditAction = ConstructAutomationId();
    public static readonly string ExportAction = ConstructAutomationId();

    // Lists
    public static readonly string PatientItems = ConstructAutomationId();
    /// <summary>
    /// This is the base that GetPatientItemsAutomationIds extends; PatientItems is a separate list
    /// id.
    /// </summary>
    public static readonly string PatientItemsAutomationIds = ConstructAutomationId();

    // Primary Actions
    public static readonly string ListAction = ConstructAutomationId();
    public static readonly string ThumbnailAction = ConstructAutomationId();

    // Helpers
    public static string GetPatientItemsEditActionAutomationIds(params string[] items) => GetPatientItemsAutomationIds(nameof(EditAction), items);
    /// <summary>
    /// nameof gives the bare field name, not the field's full id. Items "a" give
    /// "StandAloneAutomationIds.ListAutomationIds.PatientItemsAutomationIds.a.FitAction".
    /// </summary>
    public static string GetPatientItemsFitActionAutomationIds(params string[] items) => GetPatientItemsAutomationIds(nameof(FitAction), items);
    public static string GetPatientItemsExportActionAutomationIds(params string[] items) => GetPatientItemsAutomationIds(nameof(ExportAction), items);
}

public static class ProfileAutomationIds
{
    private static string ConstructAutomationId([CallerMemberName] string id = "") => StandAloneAutomationIds.ConstructAutomationId(id, nameof(ProfileAutomationIds));

    // TextBox
    public static readonly string FirstNameField = ConstructAutomationId();
    public static readonly string LastNameField = ConstructAutomationId();
    public static readonly string MiddleNameField = ConstructAutomationId();

    // Lists
    public static readonly string SexItems = ConstructAutomationId();
    /// <summary>
    /// The base for GetSexItemsAutomationIds, separate from the SexItems list id.
    /// </summary>
    public static readonly string SexItemsAutomationIds = ConstructAutomationId();

    // TextBox
    public static readonly string BirthDateField = ConstructAutomationId();

    // TextBox
    public static readonly string Address1Field = ConstructAutomationId();
    public static readonly string Address2Field = ConstructAutomationId();
    public static readonly string Address3Field = ConstructAutomationId();
    public static readonly string CityField = ConstructAutomationId();
    public static readonly string StateField = ConstructAutomationId();
    public static readonly string ZipCodeField = ConstructAutomationId();
    public static readonly string HomePhoneField = ConstructAutomationId();
    public static readonly string EmailAddressField = ConstructAutomationId();

    // TextBox
    public static readonly string PatientNumberField = ConstructAutomationId();

    // Lists
    public static readonly string ExperienceLevelItems = ConstructAutomationId();
    /// <summary>
    /// The base for GetExperienceLevelItemsAutomationIds, separate from ExperienceLevelItems.
    /// </summary>
    public static readonly string ExperienceLevelItemsAutomationIds = ConstructAutomationId();

    // TextBoxes
    public static readonly string AudiologistField = ConstructAutomationId();
    public static readonly string CreationDateField = ConstructAutomationId();
    public static readonly string LastVisitDateField = ConstructAutomationId();
    public static readonly string NextVisitDateField = ConstructAutomationId();
    public static readonly string InsuranceCompanyField = ConstructAutomationId();
    public static readonly string InsuranceNumberField = ConstructAutomationId();
    public static readonly string NotesField = ConstructAutomationId();

    // Secondary Actions
    public static readonly string AdvancedAction = ConstructAutomationId();

    // Lists
    public static string GetSexItemsAutomationIds(string item) => Automation.ConstructAutomationId(SexItemsAutomationIds, item);
    /// <summary>
    /// Each appends one item to its base; a null or blank item returns the base id unchanged.
    /// </summary>
    public static string GetExperienceLevelItemsAutomationIds(string item) => Automation.ConstructAutomationId(ExperienceLevelItemsAutomationIds, item);
}

/// <summary>
/// Root of the stand-alone ids: its internal ConstructAutomationId is what the classes above and
/// the nested Patient classes call.
/// </summary>
public static class StandAloneAutomationIds
{
    /// <summary>
    /// Only Patient uses this method. It runs parentIds and the StandAloneAutomationIds type
    /// through ToParams and sends the result to NavigationAutomationIds, so this id starts with
    /// "NavigationAutomationIds" rather than "StandAloneAutomationIds".
    /// </summary>
    private static string ConstructNavigationAutomationId([CallerMemberName] string id = "", params string[] parentIds)
        => NavigationAutomationIds.ConstructAutomationId(id, parentIds.ToParams(typeof(StandAloneAutomationIds)));

    /// <summary>
    /// Puts parent ids between the prefix and the name: ("ClearAction", "AudiogramAutomationIds")
    /// gives "StandAloneAutomationIds.AudiogramAutomationIds.ClearAction".
    /// </summary>
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(StandAloneAutomationIds), id, parentIds);

    // Navigation
    public static readonly string Patient = ConstructNavigationAutomationId();

    // Primary Actions
    public static readonly string AddAction = ConstructAutomationId();
    public static readonly string ImportAction = ConstructAutomationId();
    public static readonly string Add2Action = ConstructAutomationId();

    // TextBox
    public static readonly string SearchField = ConstructAutomationId();

    // Patient
    public static class PatientAutomationIds
    {
        /// <summary>
        /// A no-argument call from a field binds to this overload, not the params one below,
        /// because C# prefers a method that applies without expanding params. So All becomes
        /// "StandAloneAutomationIds.PatientAutomationIds.All" and ToParams is not involved.
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => StandAloneAutomationIds.ConstructAutomationId(id, nameof(PatientAutomationIds));

        /// <summary>
        /// Chosen when a parent id is passed, as ManageAutomationIds does, since the one-parameter
        /// overload cannot take it. These ids therefore go through ToParams with the
        /// PatientAutomationIds type.
        /// </summary>
        internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
            => StandAloneAutomationIds.ConstructAutomationId(id, parentIds.ToParams(typeof(PatientAutomationIds)));

        // Tab Action
        public static readonly string All = ConstructAutomationId();
        public static readonly string Recent = ConstructAutomationId();
        public static readonly string Manage = ConstructAutomationId();

        // Manage
        public static class ManageAutomationIds
        {
            /// <summary>
            /// Passing "ManageAutomationIds" as a second argument selects the params overload of
            /// PatientAutomationIds.ConstructAutomationId.
            /// </summary>
            private static string ConstructAutomationId([CallerMemberName] string id = "") => PatientAutomationIds.ConstructAutomationId(id, nameof(ManageAutomationIds));

            // Primary Actions
            public static readonly string Export = ConstructAutomationId();
            public static readonly string Import = ConstructAutomationId();
        }
    }
}

#endregion StandAloneAutomationIds
