/*
 * Code-behind for a Blazor component that shows the session's current patient in the top
 * navigation and passes navigation requests on. OnInitialized reads the patient once from the
 * session service, the image helper and placeholder class are derived from its picture bytes, and
 * NavigateTo hands the path to the injected handler.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Fitting.MainNavigation
{
    public partial class TopNavigation
    {
        /// <summary>
        /// May be null, so every reader here uses null-conditional access.
        /// </summary>
        private IPatient _Patient;

        [Inject]
        public IPatientSessionService PatientSessionService { get; set; }
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }
        [Inject]
        public INavigationHandler NavigationHandler { get; set; }
        [Parameter]
        public bool IsBusy { get; set; }
        [Parameter]
        public bool DevicesConnected { get; set; }
        /// <summary>
        /// A null class leaves the placeholder visible when there is no picture, and "d-none" hides
        /// it when one exists.
        /// </summary>
        private string PatientImagePlaceholderCSSClass => this._Patient?.Picture == null
                                                              ? null
                                                              : "d-none";

        private string GetPatientImage()
        {
            // Stays empty when the picture is missing, empty or fails to encode.
            string img = string.Empty;

            if (this._Patient?.Picture != null && this._Patient.Picture.Length > 0)
            {
                try
                {
                    // For example, bytes {1, 2, 3} give "data:image/png;base64,AQID".
                    img = "data:image/png;base64," + Convert.ToBase64String(this._Patient.Picture);
                }
                catch { }
            }

            return img;
        }

        private void NavigateTo(string path)
        {
            this.NavigationHandler.NavigateTo(path);
        }

        /// <summary>
        /// Runs before the first render, so the patient is loaded before the markup first reads it.
        /// </summary>
        protected override void OnInitialized()
        {
            this._Patient = this.PatientSessionService.GetCurrentPatient();
        }
    }
}
