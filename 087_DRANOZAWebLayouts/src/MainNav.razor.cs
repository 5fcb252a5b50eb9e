/*
 * Renders the top navigation bar: brand marks, a patient chip with picture or placeholder icon and
 * a name tooltip, and five localized links. The active link is the one whose path equals
 * _CurrentPath. That path starts at "/home" and is replaced on each LocationChanged event. The
 * updates link carries an indicator fed by the update service, which is watched only when a
 * HomeContext is cascaded in. Every link is disabled while IsBusy is true, and the updates link
 * also while devices are connected.
 */
namespace DRANOZA.Web.Layouts
{
    using System;
    using System.Collections.Generic;
    using DRANOZA.Patients.Interfaces;
    using DRANOZA.Updates.Services.Interfaces;
    using DRANOZA.Web.Automation;
    using DRANOZA.Web.CommonComponents;
    using DRANOZA.Web.Layouts.Models;
    using DRANOZA.Web.Localization.Resources;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.Extensions.Localization;

    public class MainNav : BaseWebComponent, IDisposable
    {
        /// <summary>
        /// Compared by exact string equality with each link's path, so a deeper path or one with a
        /// query string marks no link active.
        /// </summary>
        private string _CurrentPath = string.Empty;

        /// <summary>
        /// Mirrors whether the update service's count is above zero; it feeds the updates link's
        /// indicator.
        /// </summary>
        private bool _WebUpdatesAvailable;

        [CascadingParameter]
        public HomeContext Context { get; set; }

        [Parameter]
        public List<Action> NavigationActions { get; set; } = new List<Action>();

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; }

        [Inject]
        public IUpdateServices UpdateServices { get; set; }

        [Parameter]
        public IPatient Patient { get; set; }

        [Parameter]
        public bool DevicesConnected { get; set; }

        [Parameter]
        public bool IsBusy { get; set; }

        /// <summary>
        /// Hides the placeholder icon when a picture exists; otherwise default adds nothing to the
        /// class string. It dereferences Patient, so it is read only inside the branch where
        /// Patient is non-null.
        /// </summary>
        private string PatientImagePlaceholderCSSClass => this.Patient.Picture != null ? "d-none" : default;
        
        protected override void OnInitialized()
        {
            // The update subscription and initial count are taken only when a HomeContext is
            // cascaded; without one the indicator stays false.
            if (this.Context != null)
            {
                this.UpdateServices.WebUpdatesAvailable += this.OnWebUpdateAvailable;
                // Seeds the flag from the current count, because the event only reports later
                // changes.
                _WebUpdatesAvailable = this.UpdateServices.WebUpdatesCount > 0;
            }

            // Starts at "/home" without reading the current URL, so until the first navigation the
            // home link is shown as active.
            _CurrentPath = "/home";
            this.NavigationManager.LocationChanged += this.OnLocationChanged;
        }

        private string GetPatientImage()
        {
            string pictureUrl = string.Empty;
            // A null or empty picture leaves the src as an empty string.
            if (this.Patient?.Picture != null && this.Patient.Picture.Length > 0)
            {
                try
                {
                    // The bytes are embedded as a PNG data URL, so no separate image request is
                    // made.
                    pictureUrl = "data:image/png;base64," + Convert.ToBase64String(this.Patient.Picture);
                }
                catch { }
            }

            return pictureUrl;

        }

        private void OnWebUpdateAvailable(int count)
        {
            _WebUpdatesAvailable = count > 0;

            // InvokeAsync runs the render on the component's dispatcher, so the update service may
            // raise the event from any thread.
            this.InvokeAsync(this.StateHasChanged);
        }

        private void OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            // Base-relative paths have no leading slash, so one is added to match the "/home"
            // style paths compared in AddNavigationLink.
            _CurrentPath = "/" + this.NavigationManager.ToBaseRelativePath(e.Location);
            this.StateHasChanged();
        }

        public void Dispose()
        {
            this.NavigationManager.LocationChanged -= this.OnLocationChanged;
            this.UpdateServices.WebUpdatesAvailable -= this.OnWebUpdateAvailable;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Navigation>(0);
            // The caller's CssClass is appended to the fixed navigation classes, and extra
            // attributes are passed through unchanged.
            builder.AddComponentParameter(1, "class", "primary caret py-0 " + this.CssClass);
            builder.AddMultipleAttributes(2, this.Attributes);
            builder.AddComponentParameter(3, "LeftSide", (RenderFragment)this.BuildLeftSide);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)this.BuildNavigationLinks);
            builder.CloseComponent();
        }

        private void BuildLeftSide(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-row gap-3 overflow-hidden");
            builder.AddMarkupContent(2, "<div class=\"brand-icon align-self-center p-1\"></div>\n<div class=\"brand-logo align-self-center p-1\"></div>");

            if (this.Patient != null)
            {
                // The same id is set on the chip and passed to the Tooltip's For parameter, which
                // ties the tooltip to the chip.
                string patientElementId = A.Id(Element.Container, "patient");
                // A null first or last name concatenates as empty; the displayed name is trimmed,
                // but the tooltip title keeps the untrimmed string.
                string patientName = this.Patient.FirstName + " " + this.Patient.LastName;

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "id", patientElementId);
                builder.AddAttribute(5, "class", "d-flex flex-row align-items-center bg-900 gap-1 py-2 ps-1 pe-3 rounded-3 overflow-hidden");

                builder.OpenElement(6, "img");
                builder.AddAttribute(7, "src", this.GetPatientImage());
                // The image is hidden only when Picture is null; the placeholder div below is
                // shown in exactly that case.
                builder.AddAttribute(8, "hidden", this.Patient.Picture == null);
                builder.AddAttribute(9, "class", "h-100 rounded-circle");
                builder.CloseElement();

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "bg-white me-2 p-1 rounded rounded-circle " + this.PatientImagePlaceholderCSSClass);
                builder.AddMarkupContent(12, "<i class=\"d-block fs-4 gn-user-outline-icon\"></i>");
                builder.CloseElement();

                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "patient-name text-truncate");
                builder.AddContent(15, patientName.Trim());
                builder.CloseElement();

                builder.CloseElement();

                // The span truncates long names, so the tooltip shows the full name.
                builder.OpenComponent<Tooltip>(16);
                builder.AddComponentParameter(17, "For", patientElementId);
                builder.AddComponentParameter(18, "Title", patientName);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private void BuildNavigationLinks(RenderTreeBuilder builder)
        {
            // Labels come from localization keys, and the region numbers 0 to 4 keep each link's
            // fixed sequence numbers apart.
            this.AddNavigationLink(builder, 0, "11187", "/home", "gn-home-outline-icon", "session", this.IsBusy);
            this.AddNavigationLink(builder, 1, "11209", "/catalog", "gn-book-open-outline-icon", "catalog", this.IsBusy);
            this.AddNavigationLink(builder, 2, "11174", "/resources", "gn-folder-open-outline-icon", "resources", this.IsBusy);
            // The updates link is the only one passed an indicator value and the only one also
            // disabled while devices are connected.
            this.AddNavigationLink(builder, 3, "6733", "/updates", "gn-arrow-path-outline-icon", "update", this.DevicesConnected || this.IsBusy, _WebUpdatesAvailable);
            this.AddNavigationLink(builder, 4, "3381", "/preferences", "gn-cog-6-tooth-outline-icon", "preferences", this.IsBusy);
        }

        /// <summary>
        /// Builds one NavigationLink. When showIndicator is null, the ShowIndicator parameter is
        /// left out and NavigationLink keeps its own value.
        /// </summary>
        private void AddNavigationLink(RenderTreeBuilder builder, int region, string labelKey, string path, string iconName, string automationName, bool disabled, bool? showIndicator = null)
        {
            // Each link gets its own region so the fixed sequence numbers 0 to 9 can be reused per
            // call.
            builder.OpenRegion(region);
            builder.OpenComponent<NavigationLink>(0);
            builder.AddComponentParameter(1, "Label", this.Lang[labelKey].Value);
            builder.AddComponentParameter(2, "class", "px-4 px-lg-1 px-xl-2 py-2");
            builder.AddComponentParameter(3, "Path", path);
            builder.AddComponentParameter(4, "IconName", iconName);
            builder.AddComponentParameter(5, "Id", A.Id(Element.Link, automationName));
            if (showIndicator.HasValue)
            {
                builder.AddComponentParameter(6, "ShowIndicator", showIndicator);
            }

            builder.AddComponentParameter(7, "Disabled", disabled);
            // For example, after navigating to "/catalog" only the catalog link gets IsActive
            // true.
            builder.AddComponentParameter(8, "IsActive", _CurrentPath == path);
            // Pages that run under another link's path (discovery, firmware update) turn it off.
            builder.AddComponentParameter(9, "PathSyncEnabled", this.Context?.NavigationItemPathSyncEnabled != false);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
