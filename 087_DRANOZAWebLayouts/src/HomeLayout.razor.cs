/*
 * Wraps pages in the root layout, renders the main navigation above the page body, and shares one
 * HomeContext with every descendant through a cascading value. On initialization it gives the
 * context its LoadPatient delegate and subscribes to the session service's ready event and the
 * context's busy event. The matching unsubscriptions are in Dispose. Patient and session data flow
 * from the patient session service into the context. PatientDataChanged then tells subscribers the
 * data moved, and a re-render pushes patient, busy and connection values into MainNav as
 * parameters.
 */
namespace DRANOZA.Web.Layouts
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using DRANOZA.Patients.Interfaces;
    using DRANOZA.Web.Layouts.Models;
    using DRANOZA.Web.Localization.Resources;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;

    [Layout(typeof(RootLayout))]
    public class HomeLayout : LayoutComponentBase, IDisposable
    {
        private HomeContext _Context = new HomeContext();

        private bool _IsBusy;

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }

        [Inject]
        public IPatientSessionService PatientSessionService { get; set; }

        protected override void OnInitialized()
        {
            // Descendants reach this method only through the cascaded context; the setter is
            // internal, so code outside this assembly cannot replace it.
            _Context.LoadPatient = this.LoadPatient;

            this.PatientSessionService.SessionReady += this.OnSessionReady;

            _Context.BusyChanged += this.OnBusyChanged;
        }

        protected override Task OnInitializedAsync()
        {
            return this.SetupPatientInfo();
        }

        private async Task LoadPatient()
        {
            // The busy flag is set and rendered before the load is awaited, so MainNav receives
            // IsBusy true and disables its links while the patient loads.
            _IsBusy = true;

            await this.InvokeAsync(this.StateHasChanged);

            _Context.Patient = await this.PatientSessionService.LoadPatient();

            // The session is not reloaded here, so the flag only reports whether a session was
            // already held in the context.
            _Context.NotifyPatientDataChanged(_Context.Session != null);

            _IsBusy = false;

            await this.InvokeAsync(this.StateHasChanged);
        }

        private async Task SetupPatientInfo()
        {
            IPatient currentPatient = this.PatientSessionService.GetCurrentPatient();

            // Nothing is set up when the service has no current patient; the context then keeps
            // its defaults until LoadPatient or the session-ready event fills it.
            if (currentPatient != null)
            {
                _Context.Patient = currentPatient;

                _Context.Session = await this.PatientSessionService.LoadPatientSession();

                // IsConnected is true when at least one session entry has IsSideConnected; an
                // empty session gives false.
                _Context.IsConnected = _Context.Session.ToList().Any(s => s.IsSideConnected);

                _Context.NotifyPatientDataChanged(this.PatientSessionService.IsSessionReady);
            }
        }

        public void Dispose()
        {
            _Context.BusyChanged -= this.OnBusyChanged;
            this.PatientSessionService.SessionReady -= this.OnSessionReady;
        }

        /// <summary>
        /// Raised through HomeContext.NotifyBusyChanged, so any descendant holding the context can
        /// switch the navigation's busy state.
        /// </summary>
        private void OnBusyChanged(bool isBusy)
        {
            _IsBusy = isBusy;

            this.StateHasChanged();
        }

        /// <summary>
        /// Runs when the service reports the session ready; it reloads the session, recomputes
        /// IsConnected and always notifies with true.
        /// </summary>
        private async void OnSessionReady()
        {
            _Context.Session = await this.PatientSessionService.LoadPatientSession();

            _Context.IsConnected = _Context.Session.ToList().Any(s => s.IsSideConnected);

            _Context.NotifyPatientDataChanged(true);

            this.StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<HomeContext>>(0);
            builder.AddComponentParameter(1, nameof(CascadingValue<HomeContext>.Value), _Context);
            // With IsFixed true, descendants do not re-render when the cascaded value changes.
            // This holds because _Context is never replaced, and changes reach them through its
            // events instead.
            builder.AddComponentParameter(2, nameof(CascadingValue<HomeContext>.IsFixed), true);
            builder.AddComponentParameter(3, nameof(CascadingValue<HomeContext>.ChildContent), (RenderFragment)this.BuildContent);
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex h-100 flex-column");

            builder.OpenComponent<MainNav>(2);
            builder.AddComponentParameter(3, nameof(MainNav.Patient), _Context.Patient);
            builder.AddComponentParameter(4, nameof(MainNav.IsBusy), _IsBusy);
            builder.AddComponentParameter(5, nameof(MainNav.DevicesConnected), _Context.IsConnected);
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex flex-fill min-h-0");
            builder.AddContent(8, this.Body);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
