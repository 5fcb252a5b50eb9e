/*
 * Declares the contracts the consent wizard works against: a three-value mode, an asynchronous
 * provider of consent data operations, and a provider of localized ObjectName texts. Among the
 * pages, SubmitConsent is awaited when the summary is accepted, and RejectConsent when a mandatory
 * section or the summary is rejected. MandatoryPage builds its button label from the Agree and
 * OutOf texts.
 */
using CyveZo.Fuse3.Shared.Common;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Consent
{
    public enum ConsentMode { Consent, Loading, Faulted };

    /// <summary>
    /// Every operation returns a Task so that pages can await it. MandatoryPage hands
    /// RejectConsent's task back as its own Reject result. SummaryPage awaits SubmitConsent before
    /// advancing, so the page moves on only after that task completes.
    /// </summary>
    public interface IConsentDataProvider
    {
        Task DownloadConsent();
        Task SubmitConsent();
        Task RejectConsent();
        /// <summary>
        /// The desired on or off value is passed in rather than toggled.
        /// </summary>
        Task ChangeConsentOptionalSection(bool targetVal);
        Task RenewConsent();
        Task WithdrawConsent();
        Task CloseConsent();
        /// <summary>
        /// This is the only operation that produces a value. Its arguments go in email, first name,
        /// last name order, the same three fields SummaryPage.CanAccept checks.
        /// </summary>
        Task<bool> UpdatePatientDetails(string email, string firstname, string lastname);
    }

    /// <summary>
    /// Each member supplies an ObjectName whose StringValue is the display text. Because
    /// MandatoryPage's format string puts no spaces around OutOf, that text must carry its own
    /// spacing.
    /// </summary>
    public interface IConsentLocalizationProvider
    {
        XPlatform.Common.ObjectName SubTitle { get; }
        XPlatform.Common.ObjectName RequiedConsentTitle { get; }
        XPlatform.Common.ObjectName StartConsent { get; }
        XPlatform.Common.ObjectName Previous { get; }
        XPlatform.Common.ObjectName ExpiredConsentTitle { get; }
        XPlatform.Common.ObjectName RejectedConsentTitle { get; }
        XPlatform.Common.ObjectName WithdrawnConsentTitle { get; }
        XPlatform.Common.ObjectName RenewedConsentTitle { get; }
        XPlatform.Common.ObjectName PrintConsent { get; }
        XPlatform.Common.ObjectName Agree { get; }
        XPlatform.Common.ObjectName Continue { get; }
        XPlatform.Common.ObjectName RejectAndSave { get; }
        XPlatform.Common.ObjectName RejectOptionalSection { get; }
        XPlatform.Common.ObjectName PatientConsentedToTerms { get; }
        XPlatform.Common.ObjectName PatientConsentExpired { get; }
        XPlatform.Common.ObjectName ConsentWithdrawn { get; }
        XPlatform.Common.ObjectName NewVersionAvailable { get; }
        XPlatform.Common.ObjectName Withdraw { get; }
        XPlatform.Common.ObjectName Renew { get; }
        XPlatform.Common.ObjectName EmailError { get; }
        XPlatform.Common.ObjectName PatientEmail { get; }
        XPlatform.Common.ObjectName UserConsentSummary { get; }
        XPlatform.Common.ObjectName PrintAndSign { get; }
        XPlatform.Common.ObjectName OutOf { get; }
        XPlatform.Common.ObjectName Update { get; }
        XPlatform.Common.ObjectName PatientConsentedToAnalytical { get; }
        XPlatform.Common.ObjectName StopTracking { get; }
        XPlatform.Common.ObjectName ReadAndContinue { get; }
        XPlatform.Common.ObjectName FirstNameError { get; }
        XPlatform.Common.ObjectName LastNameError { get; }
        XPlatform.Common.ObjectName PatientFirstName { get; }
        XPlatform.Common.ObjectName PatientLastName { get; }
        XPlatform.Common.ObjectName BelowSummary { get; }
        XPlatform.Common.ObjectName HasConsentedTo { get; }
        XPlatform.Common.ObjectName PediatricAcknowledgmentMessage { get; }
        XPlatform.Common.ObjectName PatientRejectedAnalytics { get; }
        XPlatform.Common.ObjectName StartTracking { get; }
        XPlatform.Common.ObjectName Close { get; }
        XPlatform.Common.ObjectName ConsentDownloadErrorMsg { get; }
        XPlatform.Common.ObjectName TryAgain { get; }
        XPlatform.Common.ObjectName Cancel { get; }
        XPlatform.Common.ObjectName WaitingMessage { get; }
    }
}
