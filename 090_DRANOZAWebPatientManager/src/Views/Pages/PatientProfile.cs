/*
 * Renders the editable profile form for the patient held in the cascading PatientContext and keeps
 * every input bound to that one object. When the route supplies PatientId, the lifecycle methods
 * ask the context to load that patient, and _loadedPatientId stops the same id from being loaded
 * twice when OnParametersSetAsync follows OnInitializedAsync. BuildRenderTree draws nothing until
 * Context.ProfilePatient is non-null. After that, a left column shows the picture, an initial or a
 * plus icon, and a right column holds three cards of inputs whose ValueChanged callbacks write
 * straight back into Context.ProfilePatient. Choosing a file runs LoadSelectedImage, which stores
 * a size-bounded copy of the image in Picture, and PatientImage turns those bytes into a data URI
 * for the img element.
 */
#pragma warning disable 1591

namespace DRANOZA.Web.PatientManager.Views.Pages
{
	#line hidden
	#nullable restore
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Microsoft.AspNetCore.Components;
#nullable restore
#line 1 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using DRANOZA.Patients.Interfaces;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using DRANOZA.Patients.StandAlone;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using DRANOZA.Web.Automation;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using DRANOZA.Web.Localization.Resources;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using DRANOZA.Web.PatientManager.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using DRANOZA.Web.PatientManager.Views.Layouts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using CyveZo.XPlatform.FittingRules.Interfaces;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using Microsoft.AspNetCore.Components.Forms;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
using Microsoft.Extensions.Localization;

#line default
#line hidden
#nullable disable
	[global::Microsoft.AspNetCore.Components.RouteAttribute("/patients/profile")]
	[global::Microsoft.AspNetCore.Components.RouteAttribute("/patients/{PatientId}/profile")]
	[global::Microsoft.AspNetCore.Components.LayoutAttribute(typeof(PatientDetailsLayout))]
	public partial class PatientProfile : ComponentBase
	{
		#pragma warning disable 1998
		/// <summary>
		/// Builds the whole page on every render. The integer passed to each builder call is a
		/// fixed sequence number that Blazor's diff uses to match old and new frames, so each
		/// number must stay unique and stable within this method. Every OpenElement or
		/// OpenComponent must be balanced by its CloseElement or CloseComponent in the same branch,
		/// or the tree is malformed. Expressions such as DateTime.Now and the Lang lookups are
		/// evaluated again on every render, not once.
		/// </summary>
		protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
#nullable restore
#line 53 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
 // While OnInitializedAsync is still awaiting SetPatientId, Blazor renders once before the load
 // finishes, so this guard yields an empty page instead of dereferencing a null patient. On the
 // /patients/profile route no load is started here, so the page stays empty unless the context
 // already holds a patient. If Context itself is null, this first access throws.
 if (Context.ProfilePatient != null)
{

#line default
#line hidden
#nullable disable
			// The outer row splits the page into the picture column on the left and the scrollable
			// form column on the right.
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "d-flex flex-row flex-fill h-100 gap-3 ms-3");
			__builder.OpenElement(2, "div");
			// Left column, fixed at the w-20 width class, which centres the picture area and its
			// button vertically stacked.
			__builder.AddAttribute(3, "class", "w-20 p-5 d-flex flex-column align-items-center");
			// The file input is styled away with visible-but-hidden. The labels further down pass
			// the same arguments to A.Id for their for attribute that this input gets for its id,
			// so keep those calls in step if the arguments change.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputFile>(4);
			__builder.AddComponentParameter(5, "class", "visible-but-hidden");
			__builder.AddComponentParameter(6, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputFile, "profile-picture", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			// accept only filters what the browser's file picker offers. LoadSelectedImage checks
			// the reported content type again, because a user can still choose another file type.
			__builder.AddComponentParameter(7, "accept", "image/png, image/jpeg");
			// The callback is created against this component, so after LoadSelectedImage's task
			// completes Blazor re-renders the page and the new Picture bytes appear through
			// PatientImage.
			__builder.AddComponentParameter(8, "OnChange", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this, new global::System.Func<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs, global::System.Threading.Tasks.Task>(LoadSelectedImage))));
			__builder.CloseComponent();
#nullable restore
#line 66 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                // Two layouts follow. With a stored picture, a single clickable label wraps the
                // round image. Without one, a grey circle shows an initial or a plus icon, and a
                // separate button-styled label below it opens the picker.
                if (Context.ProfilePatient.Picture != null) 
                {

#line default
#line hidden
#nullable disable
			// The label is the visible click target for the hidden file input. Its for attribute
			// uses the same A.Id arguments as that input's id.
			__builder.OpenElement(9, "label");
			__builder.AddAttribute(10, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputFile, "profile-picture", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			// role="button" tells assistive technology that this label behaves as a button, since
			// it is styled and used as one.
			__builder.AddAttribute(11, "role", "button");
			__builder.AddAttribute(12, "class", "d-flex ratio ratio-1x1 w-75 " + ((Context.ProfilePatient.Picture == null) ? "btn btn-quaternary justify-content-center align-items-center gap-2" : string.Empty));
#nullable restore
#line 75 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                         if (Context.ProfilePatient.Picture != null)
                        {

#line default
#line hidden
#nullable disable
			// The image source is the data URI built by PatientImage from
			// Context.ProfilePatient.Picture.
			__builder.OpenElement(13, "img");
			__builder.AddAttribute(14, "src", 
#nullable restore
#line 79 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                  PatientImage()

#line default
#line hidden
#nullable disable
			);
			// h-100 and w-100 fill the square box that the ratio-1x1 class on the parent label
			// creates, and rounded-circle clips the image to a circle.
			__builder.AddAttribute(15, "class", "h-100 w-100 rounded-circle");
			__builder.CloseElement();
#nullable restore
#line 80 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                        }
                        else
                        {
                            

#line default
#line hidden
#nullable disable
			__builder.AddMarkupContent(16, "<i class=\"gn-plus-small-solid-icon\"></i>\n                        ");
			__builder.OpenElement(17, "span");
			__builder.AddAttribute(18, "class", "d-flex justify-content-center");
			__builder.AddContent(19, 
#nullable restore
#line 84 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                                  @Lang["9627"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
#nullable restore
#line 85 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                        }

#line default
#line hidden
#nullable disable
			__builder.CloseElement();
#nullable restore
#line 86 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                }
                else
                {

#line default
#line hidden
#nullable disable
			// Grey circular placeholder shown when the patient has no picture. The ratio-1x1 class
			// keeps it square before rounding, matching the picture's footprint.
			__builder.OpenElement(20, "div");
			__builder.AddAttribute(21, "class", "d-flex ratio ratio-1x1 w-75 bg-200 rounded-circle");
#nullable restore
#line 92 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                         // Both names must be non-empty before an initial is shown. This check
                         // also keeps the First() call below from running on an empty string,
                         // where Enumerable.First would throw InvalidOperationException.
                         if (!string.IsNullOrEmpty(Context.ProfilePatient.FirstName) && !string.IsNullOrEmpty(Context.ProfilePatient.LastName))
                        {

#line default
#line hidden
#nullable disable
			// Large bold text centred inside the circle.
			__builder.OpenElement(22, "span");
			__builder.AddAttribute(23, "class", "text-center align-content-center fw-bolder fs-2");
			// Only the first character of LastName is shown. For example, a LastName of "Xyz"
			// displays "X", whatever FirstName holds.
			__builder.AddContent(24, 
#nullable restore
#line 96 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                                                                Context.ProfilePatient.LastName?.First()

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
#nullable restore
#line 97 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                        }
                        else
                        {
                           

#line default
#line hidden
#nullable disable
			// When either name is missing, the circle shows the plus icon instead of an initial.
			__builder.AddMarkupContent(25, "<i class=\"gn-plus-small-solid-icon\"></i>");
#nullable restore
#line 101 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                        }

#line default
#line hidden
#nullable disable
			__builder.CloseElement();
			__builder.AddMarkupContent(26, "\n                ");
			// This label sits under the placeholder circle and is the only click target for the
			// hidden file input when there is no picture, because the circle above is a div, not a
			// label.
			__builder.OpenElement(27, "label");
			__builder.AddAttribute(28, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputFile, "profile-picture", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddAttribute(29, "role", "button");
			// The btn btn-quaternary classes give the label button styling, with the icon gap set
			// by gap-2.
			__builder.AddAttribute(30, "class", "d-flex btn btn-quaternary justify-content-center align-items-center gap-2");
			__builder.OpenElement(31, "span");
			__builder.AddAttribute(32, "class", "d-flex justify-content-center");
			// The caption comes from Lang by key. When IStringLocalizer finds no entry for a key,
			// it returns the key text itself, so a missing resource shows the raw key rather than
			// failing.
			__builder.AddContent(33, 
#nullable restore
#line 103 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                              @Lang["9627"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.CloseElement();
#nullable restore
#line 104 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                }

#line default
#line hidden
#nullable disable
			__builder.CloseElement();
			__builder.AddMarkupContent(34, "\n        ");
			// Right column. overflow-y-auto lets the three cards scroll inside the page's full
			// height while the picture column stays in place.
			__builder.OpenElement(35, "div");
			__builder.AddAttribute(36, "class", "d-flex flex-column flex-fill h-100 p-3 gap-4 overflow-y-auto");
			// First white card, holding the name, sex and birth date fields.
			__builder.OpenElement(37, "div");
			__builder.AddAttribute(38, "class", "d-flex flex-column bg-white rounded-4 gap-2 p-3");
			__builder.OpenElement(39, "span");
			__builder.AddAttribute(40, "class", "fw-bolder");
			// Card heading text, looked up in Lang like every other visible caption on this page.
			__builder.AddContent(41, 
#nullable restore
#line 110 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                              @Lang["11182"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(42, "\n                ");
			__builder.OpenElement(43, "div");
			__builder.AddAttribute(44, "class", "d-flex gap-2");
			// The literal asterisk here is paired with a localized line of text. The same asterisk
			// is appended to the first-name and last-name labels, and no other label has one.
			__builder.AddMarkupContent(45, "<span>*</span>\n                    ");
			__builder.OpenElement(46, "span");
			__builder.AddContent(47, 
#nullable restore
#line 113 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                          @Lang["11315"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(48, "\n                ");
			__builder.OpenElement(49, "div");
			__builder.AddAttribute(50, "class", "d-flex gap-4");
			__builder.OpenElement(51, "div");
			__builder.AddAttribute(52, "class", "flex-fill");
			__builder.OpenElement(53, "label");
			// AddAttribute with only a name adds a class attribute that carries no value, so the
			// label renders with an empty class.
			__builder.AddAttribute(54, "class");
			// The label's for attribute uses the same A.Id arguments as the id of the InputText
			// below it; keep both calls in step.
			__builder.AddAttribute(55, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "first-name", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(56, 
#nullable restore
#line 118 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3230"]

#line default
#line hidden
#nullable disable
			);
			// Whitespace markup followed by the asterisk span that marks this label, as explained
			// next to the legend line above.
			__builder.AddMarkupContent(57, "\n                            ");
			__builder.AddMarkupContent(58, "<span>*</span>");
			__builder.CloseElement();
			__builder.AddMarkupContent(59, "\n                        ");
			// InputText does not declare type, class, maxlength or id as its own parameters.
			// Blazor therefore collects them into its AdditionalAttributes and copies them onto
			// the rendered input. maxlength 100 is enforced by the browser while typing; this code
			// does not check length.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(60);
			__builder.AddComponentParameter(61, "type", "text");
			__builder.AddComponentParameter(62, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(63, "maxlength", "100");
			__builder.AddComponentParameter(64, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "first-name", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			// Value, ValueChanged and ValueExpression together form the two-way binding.
			// ValueExpression gives the EditContext a field identifier made of the model object
			// and the property name, and validation messages are stored and looked up under it.
			__builder.AddComponentParameter(65, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 124 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.FirstName

#line default
#line hidden
#nullable disable
			));
			// Each committed edit assigns the new string straight onto
			// Context.ProfilePatient.FirstName. The change exists only on that shared object;
			// nothing on this page saves it.
			__builder.AddComponentParameter(66, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.FirstName = __value, Context.ProfilePatient.FirstName))));
			__builder.AddComponentParameter(67, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.FirstName));
			__builder.CloseComponent();
			__builder.AddMarkupContent(68, "\n                        ");
			// Shows the messages that the enclosing EditContext holds for FirstName, styled
			// text-danger. Input components require a cascading EditContext, and this page creates
			// none itself, so an enclosing component must provide one.
			__Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile.TypeInference.CreateValidationMessage_0(__builder, 69, 70, "text-danger", 71, () => Context.ProfilePatient.FirstName);
			__builder.CloseElement();
			__builder.AddMarkupContent(72, "\n                    ");
			__builder.OpenElement(73, "div");
			__builder.AddAttribute(74, "class", "flex-fill");
			__builder.OpenElement(75, "label");
			__builder.AddAttribute(76, "class");
			__builder.AddAttribute(77, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "last-name", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(78, 
#nullable restore
#line 128 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                      @Lang["3229"]

#line default
#line hidden
#nullable disable
			);
			__builder.AddMarkupContent(79, "\n                            ");
			__builder.AddMarkupContent(80, "<span>*</span>");
			// Closes the first-name label after its asterisk span.
			__builder.CloseElement();
			__builder.AddMarkupContent(81, "\n                        ");
			// Last-name input, built like the first-name input with the same 100-character browser
			// limit.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(82);
			__builder.AddComponentParameter(83, "type", "text");
			__builder.AddComponentParameter(84, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(85, "maxlength", "100");
			__builder.AddComponentParameter(86, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "last-name", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(87, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 134 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.LastName

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.LastName. This is also the value
			// the left column reads to pick the initial, so a change here updates the circle on
			// the next render.
			__builder.AddComponentParameter(88, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.LastName = __value, Context.ProfilePatient.LastName))));
			__builder.AddComponentParameter(89, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.LastName));
			__builder.CloseComponent();
			__builder.AddMarkupContent(90, "\n                        ");
			// Validation messages for LastName.
			__Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile.TypeInference.CreateValidationMessage_1(__builder, 91, 92, "text-danger", 93, () => Context.ProfilePatient.LastName);
			__builder.CloseElement();
			__builder.AddMarkupContent(94, "\n                    ");
			__builder.OpenElement(95, "div");
			__builder.AddAttribute(96, "class", "flex-fill");
			__builder.OpenElement(97, "label");
			__builder.AddAttribute(98, "class");
			__builder.AddAttribute(99, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "middle-name", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(100, 
#nullable restore
#line 139 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3231"]

#line default
#line hidden
#nullable disable
			);
			// Unlike first and last name, the middle-name label has no asterisk appended.
			__builder.CloseElement();
			__builder.AddMarkupContent(101, "\n                        ");
			// Middle-name input with a 100-character browser limit.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(102);
			__builder.AddComponentParameter(103, "type", "text");
			__builder.AddComponentParameter(104, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(105, "maxlength", "100");
			__builder.AddComponentParameter(106, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "middle-name", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(107, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 145 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.MiddleName

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.MiddleName.
			__builder.AddComponentParameter(108, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.MiddleName = __value, Context.ProfilePatient.MiddleName))));
			__builder.AddComponentParameter(109, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.MiddleName));
			__builder.CloseComponent();
			__builder.AddMarkupContent(110, "\n                        ");
			// Validation messages for MiddleName.
			__Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile.TypeInference.CreateValidationMessage_2(__builder, 111, 112, "text-danger", 113, () => Context.ProfilePatient.MiddleName);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(114, "\n                ");
			// Second row of the first card: sex and birth date side by side.
			__builder.OpenElement(115, "div");
			__builder.AddAttribute(116, "class", "d-flex gap-4");
			__builder.OpenElement(117, "div");
			__builder.AddAttribute(118, "class", "flex-fill");
			__builder.OpenElement(119, "label");
			__builder.AddAttribute(120, "class");
			__builder.AddAttribute(121, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.Select, "sex", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(122, 
#nullable restore
#line 149 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["9295"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(123, "\n                        ");
			// InputSelect is typed to GenderEnum, so the selected option's value string is
			// converted back into an enum member before ValueChanged fires. An option value that
			// does not match a member name fails that conversion.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputSelect<global::CyveZo.XPlatform.FittingRules.Interfaces.GenderEnum>>(124);
			__builder.AddComponentParameter(125, "class", "form-select form-select-sm");
			__builder.AddComponentParameter(126, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.Select, "sex", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(127, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::CyveZo.XPlatform.FittingRules.Interfaces.GenderEnum>(
#nullable restore
#line 156 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                             Context.ProfilePatient.Gender

#line default
#line hidden
#nullable disable
			));
			// Selection changes assign straight onto Context.ProfilePatient.Gender.
			__builder.AddComponentParameter(128, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::CyveZo.XPlatform.FittingRules.Interfaces.GenderEnum>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::CyveZo.XPlatform.FittingRules.Interfaces.GenderEnum>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Gender = __value, Context.ProfilePatient.Gender))));
			__builder.AddComponentParameter(129, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<global::CyveZo.XPlatform.FittingRules.Interfaces.GenderEnum>>>(() => Context.ProfilePatient.Gender));
			// The options are supplied as a RenderFragment. That fragment writes into its own
			// builder parameter, __builder2, not into the outer builder.
			__builder.AddAttribute(130, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
				__builder2.OpenElement(131, "option");
				// The enum member is rendered as its name text, which is the form InputSelect
				// converts back on selection.
				__builder2.AddAttribute(132, "value", 
#nullable restore
#line 161 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                                GenderEnum.Male

#line default
#line hidden
#nullable disable
				);
				__builder2.AddAttribute(133, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.Option, "sex-male", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
				// Male carries a static selected attribute in the markup. The value stored in
				// Gender changes only through ValueChanged when the user picks an option.
				__builder2.AddAttribute(134, "selected");
				__builder2.AddContent(135, 
#nullable restore
#line 161 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                                                                                                         @Lang["5810"]

#line default
#line hidden
#nullable disable
				);
				__builder2.CloseElement();
				__builder2.AddMarkupContent(136, "\n                            ");
				// Female option, built like the Male option but without the selected attribute.
				__builder2.OpenElement(137, "option");
				__builder2.AddAttribute(138, "value", 
#nullable restore
#line 162 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                                  GenderEnum.Female

#line default
#line hidden
#nullable disable
				);
				__builder2.AddAttribute(139, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.Option, "sex-female", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
				// The option captions come from Lang, so they can change with the UI language
				// while the option values stay the enum names.
				__builder2.AddContent(140, 
#nullable restore
#line 162 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                                                                                                                                @Lang["5811"]

#line default
#line hidden
#nullable disable
				);
				__builder2.CloseElement();
			}
			));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(141, "\n                    ");
			__builder.OpenElement(142, "div");
			__builder.AddAttribute(143, "class", "flex-fill");
			__builder.OpenElement(144, "label");
			__builder.AddAttribute(145, "class");
			__builder.AddAttribute(146, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "date-of-birth", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(147, 
#nullable restore
#line 167 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["9296"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(148, "\n                        ");
			// The birth date is a nullable DateTime. An emptied field therefore stores null rather
			// than raising a parse error, which a non-nullable DateTime would.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputDate<global::System.Nullable<global::System.DateTime>>>(149);
			// InputDate uses this localized text as the validation message recorded when the
			// browser's value cannot be parsed into a date.
			__builder.AddComponentParameter(150, "ParsingErrorMessage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 172 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                              @Lang["11185"]

#line default
#line hidden
#nullable disable
			));
			// The lower bound is the local date 150 years back, written as yyyy-MM-dd, the form
			// HTML date inputs expect. A leap year minus 150 is never a leap year (150 leaves
			// remainder 2 when divided by 4), so AddYears moves February 29 to February 28.
			__builder.AddComponentParameter(151, "min", 
#nullable restore
#line 173 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                          DateTime.Now.AddYears(-150).ToString("yyyy-MM-dd")

#line default
#line hidden
#nullable disable
			);
			// The upper bound is today, so the picker offers no future birth dates. Both bounds
			// exist only as HTML attributes; nothing in this class checks BirthDate against them.
			__builder.AddComponentParameter(152, "max", 
#nullable restore
#line 173 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                                                              DateTime.Now.ToString("yyyy-MM-dd")

#line default
#line hidden
#nullable disable
			);
			__builder.AddComponentParameter(153, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(154, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "date-of-birth", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(155, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::System.DateTime>>(
#nullable restore
#line 178 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.BirthDate

#line default
#line hidden
#nullable disable
			));
			// Date changes assign straight onto Context.ProfilePatient.BirthDate, including null
			// when the field is cleared.
			__builder.AddComponentParameter(156, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<global::System.DateTime>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<global::System.DateTime>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.BirthDate = __value, Context.ProfilePatient.BirthDate))));
			__builder.AddComponentParameter(157, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<global::System.Nullable<global::System.DateTime>>>>(() => Context.ProfilePatient.BirthDate));
			__builder.CloseComponent();
			__builder.AddMarkupContent(158, "\n                        ");
			// Validation messages for BirthDate, which also show the parsing error text set above.
			__Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile.TypeInference.CreateValidationMessage_3(__builder, 159, 160, "text-danger", 161, () => Context.ProfilePatient.BirthDate);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(162, "\n\n            ");
			// Second white card, holding the address and contact fields.
			__builder.OpenElement(163, "div");
			__builder.AddAttribute(164, "class", "d-flex flex-column bg-white rounded-4 gap-2 p-3");
			__builder.OpenElement(165, "span");
			__builder.AddAttribute(166, "class", "fw-bolder");
			__builder.AddContent(167, 
#nullable restore
#line 183 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                              @Lang["11183"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(168, "\n                ");
			__builder.OpenElement(169, "div");
			__builder.AddAttribute(170, "class", "d-flex gap-4");
			__builder.OpenElement(171, "div");
			__builder.AddAttribute(172, "class", "flex-fill");
			__builder.OpenElement(173, "label");
			__builder.AddAttribute(174, "class");
			// The for attribute matches the id given to the Address1 input below through identical
			// A.Id arguments.
			__builder.AddAttribute(175, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "address-1", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(176, 
#nullable restore
#line 187 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3364"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(177, "\n                        ");
			// Address line inputs have a 100-character browser limit. None of the three address
			// lines gets a ValidationMessage.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(178);
			__builder.AddComponentParameter(179, "type", "text");
			__builder.AddComponentParameter(180, "maxlength", "100");
			__builder.AddComponentParameter(181, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(182, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "address-1", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(183, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 193 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.Address1

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.Address1.
			__builder.AddComponentParameter(184, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Address1 = __value, Context.ProfilePatient.Address1))));
			__builder.AddComponentParameter(185, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.Address1));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(186, "\n                    ");
			__builder.OpenElement(187, "div");
			__builder.AddAttribute(188, "class", "flex-fill");
			__builder.OpenElement(189, "label");
			__builder.AddAttribute(190, "class");
			__builder.AddAttribute(191, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "address-2", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(192, 
#nullable restore
#line 197 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3365"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(193, "\n                        ");
			// Second address line, same limit, bound to Address2.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(194);
			__builder.AddComponentParameter(195, "type", "text");
			__builder.AddComponentParameter(196, "maxlength", "100");
			__builder.AddComponentParameter(197, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(198, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "address-2", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(199, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 203 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.Address2

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.Address2.
			__builder.AddComponentParameter(200, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Address2 = __value, Context.ProfilePatient.Address2))));
			__builder.AddComponentParameter(201, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.Address2));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(202, "\n                    ");
			__builder.OpenElement(203, "div");
			__builder.AddAttribute(204, "class", "flex-fill");
			__builder.OpenElement(205, "label");
			__builder.AddAttribute(206, "class");
			__builder.AddAttribute(207, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "address-3", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(208, 
#nullable restore
#line 207 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3366"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(209, "\n                        ");
			// Third address line, same limit, bound to Address3.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(210);
			__builder.AddComponentParameter(211, "type", "text");
			__builder.AddComponentParameter(212, "maxlength", "100");
			__builder.AddComponentParameter(213, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(214, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "address-3", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(215, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 213 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.Address3

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.Address3.
			__builder.AddComponentParameter(216, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Address3 = __value, Context.ProfilePatient.Address3))));
			__builder.AddComponentParameter(217, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.Address3));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(218, "\n                ");
			// Second row of the contact card: city, state and postal code.
			__builder.OpenElement(219, "div");
			__builder.AddAttribute(220, "class", "d-flex gap-4");
			__builder.OpenElement(221, "div");
			__builder.AddAttribute(222, "class", "flex-fill");
			__builder.OpenElement(223, "label");
			__builder.AddAttribute(224, "class");
			__builder.AddAttribute(225, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "city", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(226, 
#nullable restore
#line 217 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                      @Lang["3697"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(227, "\n                        ");
			// The city input allows at most 60 characters in the browser.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(228);
			__builder.AddComponentParameter(229, "type", "text");
			__builder.AddComponentParameter(230, "maxlength", "60");
			__builder.AddComponentParameter(231, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(232, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "city", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(233, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 223 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.City

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.City.
			__builder.AddComponentParameter(234, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.City = __value, Context.ProfilePatient.City))));
			__builder.AddComponentParameter(235, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.City));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(236, "\n                    ");
			__builder.OpenElement(237, "div");
			__builder.AddAttribute(238, "class", "flex-fill");
			__builder.OpenElement(239, "label");
			__builder.AddAttribute(240, "class");
			// The element id fragment is "state" while the bound property is Province, so anything
			// that locates this field by id must use "state".
			__builder.AddAttribute(241, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "state", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(242, 
#nullable restore
#line 227 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3698"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(243, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(244);
			__builder.AddComponentParameter(245, "type", "text");
			// The Province input allows at most 30 characters in the browser.
			__builder.AddComponentParameter(246, "maxlength", "30");
			__builder.AddComponentParameter(247, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(248, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "state", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(249, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 233 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.Province

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.Province.
			__builder.AddComponentParameter(250, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Province = __value, Context.ProfilePatient.Province))));
			__builder.AddComponentParameter(251, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.Province));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(252, "\n                    ");
			__builder.OpenElement(253, "div");
			__builder.AddAttribute(254, "class", "flex-fill");
			__builder.OpenElement(255, "label");
			__builder.AddAttribute(256, "class");
			__builder.AddAttribute(257, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "postal-code", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(258, 
#nullable restore
#line 237 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3699"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(259, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(260);
			__builder.AddComponentParameter(261, "type", "text");
			// The postal code input allows at most 10 characters in the browser, the tightest
			// limit on the page.
			__builder.AddComponentParameter(262, "maxlength", "10");
			__builder.AddComponentParameter(263, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(264, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "postal-code", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(265, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 243 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.PostalCode

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.PostalCode.
			__builder.AddComponentParameter(266, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.PostalCode = __value, Context.ProfilePatient.PostalCode))));
			__builder.AddComponentParameter(267, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.PostalCode));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(268, "\n                ");
			// Third row of the contact card: phone and email.
			__builder.OpenElement(269, "div");
			__builder.AddAttribute(270, "class", "d-flex gap-4");
			__builder.OpenElement(271, "div");
			__builder.AddAttribute(272, "class", "flex-fill");
			__builder.OpenElement(273, "label");
			__builder.AddAttribute(274, "class");
			__builder.AddAttribute(275, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "phone", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(276, 
#nullable restore
#line 247 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3233"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(277, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(278);
			// type tel brings up a phone keypad on touch devices, but browsers apply no format
			// check to tel inputs. The only browser rule here is the 45-character limit.
			__builder.AddComponentParameter(279, "type", "tel");
			__builder.AddComponentParameter(280, "maxlength", "45");
			__builder.AddComponentParameter(281, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(282, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "phone", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(283, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 253 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.PhoneHome

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.PhoneHome.
			__builder.AddComponentParameter(284, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.PhoneHome = __value, Context.ProfilePatient.PhoneHome))));
			__builder.AddComponentParameter(285, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.PhoneHome));
			__builder.CloseComponent();
			__builder.AddMarkupContent(286, "\n                        ");
			// Validation messages for PhoneHome. This is the only field on the contact card,
			// besides Email, that shows them.
			__Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile.TypeInference.CreateValidationMessage_4(__builder, 287, 288, "text-danger", 289, () => Context.ProfilePatient.PhoneHome);
			__builder.CloseElement();
			__builder.AddMarkupContent(290, "\n                    ");
			__builder.OpenElement(291, "div");
			__builder.AddAttribute(292, "class", "flex-fill");
			__builder.OpenElement(293, "label");
			__builder.AddAttribute(294, "class");
			__builder.AddAttribute(295, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "email", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(296, 
#nullable restore
#line 257 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["9298"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(297, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(298);
			// type email makes the browser check address syntax during its own constraint
			// validation. Unlike the other text inputs, no maxlength is passed here.
			__builder.AddComponentParameter(299, "type", "email");
			__builder.AddComponentParameter(300, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(301, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "email", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(302, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 263 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.Email

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.Email.
			__builder.AddComponentParameter(303, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Email = __value, Context.ProfilePatient.Email))));
			__builder.AddComponentParameter(304, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.Email));
			__builder.CloseComponent();
			__builder.AddMarkupContent(305, "\n                        ");
			// Validation messages for Email.
			__Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile.TypeInference.CreateValidationMessage_5(__builder, 306, 307, "text-danger", 308, () => Context.ProfilePatient.Email);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(309, "\n\n            ");
			// Third white card, holding the record and visit fields.
			__builder.OpenElement(310, "div");
			__builder.AddAttribute(311, "class", "d-flex flex-column bg-white rounded-4 gap-2 p-3");
			__builder.OpenElement(312, "span");
			__builder.AddAttribute(313, "class", "fw-bolder");
			__builder.AddContent(314, 
#nullable restore
#line 268 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                              @Lang["11184"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(315, "\n                ");
			__builder.OpenElement(316, "div");
			__builder.AddAttribute(317, "class", "d-flex gap-4");
			__builder.OpenElement(318, "div");
			__builder.AddAttribute(319, "class", "flex-fill");
			__builder.OpenElement(320, "label");
			__builder.AddAttribute(321, "class");
			__builder.AddAttribute(322, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "patient-number", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(323, 
#nullable restore
#line 272 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["9294"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(324, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(325);
			__builder.AddComponentParameter(326, "type", "text");
			// The patient number input allows at most 20 characters in the browser.
			__builder.AddComponentParameter(327, "maxlength", "20");
			__builder.AddComponentParameter(328, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(329, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "patient-number", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(330, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 278 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.PatientNumber

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.PatientNumber.
			__builder.AddComponentParameter(331, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.PatientNumber = __value, Context.ProfilePatient.PatientNumber))));
			__builder.AddComponentParameter(332, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.PatientNumber));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(333, "\n                    ");
			__builder.OpenElement(334, "div");
			__builder.AddAttribute(335, "class", "flex-fill");
			__builder.OpenElement(336, "label");
			__builder.AddAttribute(337, "class");
			__builder.AddAttribute(338, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "audiologist", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(339, 
#nullable restore
#line 282 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3253"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(340, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(341);
			__builder.AddComponentParameter(342, "type", "text");
			// The Audiologist input allows at most 100 characters in the browser.
			__builder.AddComponentParameter(343, "maxlength", "100");
			__builder.AddComponentParameter(344, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(345, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "audiologist", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(346, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 288 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.Audiologist

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.Audiologist.
			__builder.AddComponentParameter(347, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Audiologist = __value, Context.ProfilePatient.Audiologist))));
			__builder.AddComponentParameter(348, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.Audiologist));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(349, "\n                ");
			// Row of three date fields: registration, last visit and next visit.
			__builder.OpenElement(350, "div");
			__builder.AddAttribute(351, "class", "d-flex gap-4");
			__builder.OpenElement(352, "div");
			__builder.AddAttribute(353, "class", "flex-fill");
			__builder.OpenElement(354, "label");
			__builder.AddAttribute(355, "class");
			__builder.AddAttribute(356, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "registration-date", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(357, 
#nullable restore
#line 292 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3252"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(358, "\n                        ");
			// The registration date is a non-nullable DateTime shown readonly and disabled. A
			// disabled input raises no change events, so the ValueChanged binding below never
			// fires from the UI and CreateDate is display-only here.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputDate<global::System.DateTime>>(359);
			__builder.AddComponentParameter(360, "readonly", true);
			__builder.AddComponentParameter(361, "disabled", true);
			__builder.AddComponentParameter(362, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(363, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "registration-date", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			// The CreateDate value is passed in for display.
			__builder.AddComponentParameter(364, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.DateTime>(
#nullable restore
#line 299 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                               Context.ProfilePatient.CreateDate

#line default
#line hidden
#nullable disable
			));
			// The binding back to CreateDate is present but stays inactive while the input is
			// disabled.
			__builder.AddComponentParameter(365, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.DateTime>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.DateTime>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.CreateDate = __value, Context.ProfilePatient.CreateDate))));
			__builder.AddComponentParameter(366, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<global::System.DateTime>>>(() => Context.ProfilePatient.CreateDate));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(367, "\n                    ");
			__builder.OpenElement(368, "div");
			__builder.AddAttribute(369, "class", "flex-fill");
			__builder.OpenElement(370, "label");
			__builder.AddAttribute(371, "class");
			__builder.AddAttribute(372, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "last-visit", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(373, 
#nullable restore
#line 301 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3250"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(374, "\n                        ");
			// Last visit date, also readonly and disabled, so LastVisitDate is display-only on
			// this page.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputDate<global::System.DateTime>>(375);
			__builder.AddComponentParameter(376, "readonly", true);
			__builder.AddComponentParameter(377, "disabled", true);
			__builder.AddComponentParameter(378, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(379, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "last-visit", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(380, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.DateTime>(
#nullable restore
#line 308 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                               Context.ProfilePatient.LastVisitDate

#line default
#line hidden
#nullable disable
			));
			// The binding back to LastVisitDate is present but stays inactive while the input is
			// disabled.
			__builder.AddComponentParameter(381, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.DateTime>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.DateTime>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.LastVisitDate = __value, Context.ProfilePatient.LastVisitDate))));
			__builder.AddComponentParameter(382, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<global::System.DateTime>>>(() => Context.ProfilePatient.LastVisitDate));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(383, "\n                    ");
			__builder.OpenElement(384, "div");
			__builder.AddAttribute(385, "class", "flex-fill");
			__builder.OpenElement(386, "label");
			__builder.AddAttribute(387, "class");
			__builder.AddAttribute(388, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "next-visit", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(389, 
#nullable restore
#line 310 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3251"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(390, "\n                        ");
			// The next visit is a nullable DateTime and editable. Clearing it stores null, and
			// unparseable input shows the same localized parsing message as the birth date.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputDate<global::System.Nullable<global::System.DateTime>>>(391);
			__builder.AddComponentParameter(392, "ParsingErrorMessage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 315 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                              @Lang["11185"]

#line default
#line hidden
#nullable disable
			));
			// The lower bound is today's local date, computed on each render, and there is no
			// upper bound. A stored next visit earlier than today still displays; min limits only
			// the picker and the browser's own constraint checks.
			__builder.AddComponentParameter(393, "min", 
#nullable restore
#line 316 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                          DateTime.Now.ToString("yyyy-MM-dd")

#line default
#line hidden
#nullable disable
			);
			__builder.AddComponentParameter(394, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(395, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputDate, "next-visit", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(396, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<global::System.DateTime>>(
#nullable restore
#line 320 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.NextVisitDate

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.NextVisitDate.
			__builder.AddComponentParameter(397, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::System.Nullable<global::System.DateTime>>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Nullable<global::System.DateTime>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.NextVisitDate = __value, Context.ProfilePatient.NextVisitDate))));
			__builder.AddComponentParameter(398, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<global::System.Nullable<global::System.DateTime>>>>(() => Context.ProfilePatient.NextVisitDate));
			__builder.CloseComponent();
			__builder.AddMarkupContent(399, "\n                        ");
			// Validation messages for NextVisitDate.
			__Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile.TypeInference.CreateValidationMessage_6(__builder, 400, 401, "text-danger", 402, () => Context.ProfilePatient.NextVisitDate);
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(403, "\n                ");
			// Row of insurance fields.
			__builder.OpenElement(404, "div");
			__builder.AddAttribute(405, "class", "d-flex gap-4");
			__builder.OpenElement(406, "div");
			__builder.AddAttribute(407, "class", "flex-fill");
			__builder.OpenElement(408, "label");
			__builder.AddAttribute(409, "class");
			__builder.AddAttribute(410, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "insurance-company", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(411, 
#nullable restore
#line 324 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3254"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(412, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(413);
			__builder.AddComponentParameter(414, "type", "text");
			// The insurance company input allows at most 50 characters in the browser.
			__builder.AddComponentParameter(415, "maxlength", "50");
			__builder.AddComponentParameter(416, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(417, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "insurance-company", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(418, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 330 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.InsuranceCompany

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.InsuranceCompany.
			__builder.AddComponentParameter(419, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.InsuranceCompany = __value, Context.ProfilePatient.InsuranceCompany))));
			__builder.AddComponentParameter(420, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.InsuranceCompany));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.AddMarkupContent(421, "\n                    ");
			__builder.OpenElement(422, "div");
			__builder.AddAttribute(423, "class", "flex-fill");
			__builder.OpenElement(424, "label");
			__builder.AddAttribute(425, "class");
			__builder.AddAttribute(426, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "insurance-number", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(427, 
#nullable restore
#line 334 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3707"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(428, "\n                        ");
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputText>(429);
			__builder.AddComponentParameter(430, "type", "text");
			// The insurance number input allows at most 50 characters in the browser.
			__builder.AddComponentParameter(431, "maxlength", "50");
			__builder.AddComponentParameter(432, "class", "form-control form-control-sm");
			__builder.AddComponentParameter(433, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "insurance-number", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(434, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 340 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.InsuranceNumber

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.InsuranceNumber.
			__builder.AddComponentParameter(435, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.InsuranceNumber = __value, Context.ProfilePatient.InsuranceNumber))));
			__builder.AddComponentParameter(436, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.InsuranceNumber));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(437, "\n                ");
			__builder.OpenElement(438, "div");
			__builder.AddAttribute(439, "class", "d-flex gap-4");
			__builder.OpenElement(440, "div");
			__builder.AddAttribute(441, "class", "flex-fill");
			__builder.OpenElement(442, "label");
			__builder.AddAttribute(443, "class");
			__builder.AddAttribute(444, "for", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "patient-notes", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddContent(445, 
#nullable restore
#line 345 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                                       @Lang["3236"]

#line default
#line hidden
#nullable disable
			);
			__builder.CloseElement();
			__builder.AddMarkupContent(446, "\n                        ");
			// Notes use a multi-line textarea with no maxlength, and flex-fill stretches it across
			// the row.
			__builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputTextArea>(447);
			__builder.AddComponentParameter(448, "class", "form-control flex-fill");
			__builder.AddComponentParameter(449, "id", global::DRANOZA.Web.Automation.A.Id(global::DRANOZA.Web.Automation.Element.InputText, "patient-notes", "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"));
			__builder.AddComponentParameter(450, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
#nullable restore
#line 351 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
                               Context.ProfilePatient.Notes

#line default
#line hidden
#nullable disable
			));
			// Edits assign straight onto Context.ProfilePatient.Notes.
			__builder.AddComponentParameter(451, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Context.ProfilePatient.Notes = __value, Context.ProfilePatient.Notes))));
			__builder.AddComponentParameter(452, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => Context.ProfilePatient.Notes));
			__builder.CloseComponent();
			__builder.CloseElement();
			__builder.CloseElement();
			// These closes unwind the notes row, the third card, the right column and the outer
			// row. Their count must match the opens above.
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.CloseElement();
#nullable restore
#line 356 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
}

#line default
#line hidden
#nullable disable
		}
		#pragma warning restore 1998
#nullable restore
#line 360 "/_/src/GN.Web.PatientManager/Views/Pages/PatientProfile.razor"
 

    [Inject]
    public IPatientManager PatientManager{ get; set; }

    /// <summary>
    /// Source of every visible caption on the page. Captions are looked up by numeric string keys
    /// through the indexer.
    /// </summary>
    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; }

    /// <summary>
    /// Filled from the {PatientId} route segment. On the /patients/profile route it stays null, and
    /// no load is started.
    /// </summary>
    [Parameter]
    public string? PatientId { get; set; }

    /// <summary>
    /// Shared state supplied by an ancestor component. The page reads ProfilePatient from it and
    /// calls SetPatientId on it, and every input writes into its ProfilePatient. If no ancestor
    /// cascades a PatientContext, this stays null and rendering throws.
    /// </summary>
    [CascadingParameter]
    public PatientContext Context { get; set; }

    /// <summary>
    /// Id most recently handed to Context.SetPatientId. Comparing against it keeps
    /// OnParametersSetAsync from reloading a patient that is already loaded.
    /// </summary>
    private string? _loadedPatientId;

    /// <summary>
    /// Runs once per component instance. Blazor waits for its task to finish before calling
    /// OnParametersSetAsync for the first time.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (PatientId != null)
        {
            // The id is recorded only after the load completes, which is safe here because
            // OnParametersSetAsync cannot run before this method finishes. If SetPatientId throws,
            // _loadedPatientId stays unset.
            await Context.SetPatientId(PatientId);
            _loadedPatientId = PatientId;
        }
    }

    /// <summary>
    /// Runs after initialization and again whenever the parent supplies parameters. Moving between
    /// two /patients/{PatientId}/profile addresses reuses this instance with a new PatientId. For
    /// example, with "a" loaded, navigating to "b" finds "b" different from "a", records "b" and
    /// loads it. Navigating to /patients/profile leaves the previous patient in the context.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // On the first call after OnInitializedAsync, PatientId equals _loadedPatientId, so the
        // same patient is not loaded twice.
        if (PatientId != null && PatientId != _loadedPatientId)
        {
            // The id is recorded before awaiting, so a parameter update arriving during the load
            // with the same id does not start a second SetPatientId.
            _loadedPatientId = PatientId;
            await Context.SetPatientId(PatientId);
        }
    }

    /// <summary>
    /// Builds the img source from the stored picture bytes. Markup calls it only when Picture is
    /// non-null, but it guards anyway.
    /// </summary>
    private string PatientImage()
    {
        // The null-conditional check covers both a missing patient and a missing picture,
        // returning an empty string in either case.
        if (Context.ProfilePatient?.Picture == null)
        {
            return string.Empty;
        }
        
        // The bytes are base64-encoded, which grows them by a third. For example, the three bytes
        // 1, 2, 3 encode to "AQID", giving "data:image/;base64,AQID".
        var base64 = Convert.ToBase64String(Context.ProfilePatient.Picture);
        return $"data:image/;base64,{base64}";
    }

    /// <summary>
    /// Handles the hidden file input's change event: takes the chosen file, requests a copy no
    /// larger than 128 by 128 pixels, and stores its bytes on the patient.
    /// </summary>
    public async Task LoadSelectedImage(InputFileChangeEventArgs args)
    {
        // Does nothing when no patient is loaded or when the content type the browser reports for
        // the file does not start with "image/". Either case is ignored without any message.
        if (Context.ProfilePatient != null && args.File.ContentType.StartsWith("image/"))
        {
            // RequestImageFileAsync asks the browser to scale the image to fit within 128 by 128
            // pixels, keeping its aspect ratio, before any bytes are sent. OpenReadStream then
            // allows up to 10 * 1024 * 1024 = 10,485,760 bytes, above the 500 KB default, and
            // throws if the file is larger.
            using var imageStream = (await args.File
                .RequestImageFileAsync("image/", 128, 128))
                .OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
            
            // The stream is copied into memory so its content can become the byte array the
            // patient model stores. Both streams are disposed when the method returns.
            using var ms = new System.IO.MemoryStream();
            await imageStream.CopyToAsync(ms);

            // Replaces Picture on the shared patient object. The re-render that follows the event
            // callback shows it through PatientImage; this method does not persist it.
            Context.ProfilePatient.Picture = ms.ToArray();
        }
    }

#line default
#line hidden
#nullable disable
	}
}
namespace __Blazor.GN.Web.PatientManager.Views.Pages.PatientProfile
{
    #line hidden
    /// <summary>
    /// One helper for each of the seven ValidationMessage uses on the page. Each lets TValue be
    /// inferred from the lambda passed as For, so callers need not spell out the field type.
    /// </summary>
    public static class TypeInference
    {
        /// <summary>
        /// Emits a ValidationMessage for the first-name field. seq numbers the component frame, and
        /// __seq0 and __seq1 number its class and For attributes, so the caller keeps control of
        /// all three sequence numbers.
        /// </summary>
        public static void CreateValidationMessage_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg1)
        {
            // ValidationMessage<TValue> is closed over the bound property's type, so For must be
            // an expression returning exactly that type.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
            __builder.AddAttribute(__seq0, "class", __arg0);
            // For identifies the field, and the component shows only the EditContext messages
            // stored under it.
            __builder.AddAttribute(__seq1, "For", __arg1);
            // Closing the component here keeps the caller's builder balanced.
            __builder.CloseComponent();
        }
        /// <summary>
        /// Same steps, used for the last-name field.
        /// </summary>
        public static void CreateValidationMessage_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg1)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
            __builder.AddAttribute(__seq0, "class", __arg0);
            __builder.AddAttribute(__seq1, "For", __arg1);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Same steps, used for the middle-name field.
        /// </summary>
        public static void CreateValidationMessage_2<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg1)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
            __builder.AddAttribute(__seq0, "class", __arg0);
            __builder.AddAttribute(__seq1, "For", __arg1);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Same steps, used for the nullable birth date, so TValue is a nullable DateTime here.
        /// </summary>
        public static void CreateValidationMessage_3<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg1)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
            __builder.AddAttribute(__seq0, "class", __arg0);
            __builder.AddAttribute(__seq1, "For", __arg1);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Same steps, used for the home phone field.
        /// </summary>
        public static void CreateValidationMessage_4<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg1)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
            __builder.AddAttribute(__seq0, "class", __arg0);
            __builder.AddAttribute(__seq1, "For", __arg1);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Same steps, used for the email field.
        /// </summary>
        public static void CreateValidationMessage_5<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg1)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
            __builder.AddAttribute(__seq0, "class", __arg0);
            __builder.AddAttribute(__seq1, "For", __arg1);
            __builder.CloseComponent();
        }
        /// <summary>
        /// Same steps, used for the nullable next visit date.
        /// </summary>
        public static void CreateValidationMessage_6<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg1)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
            __builder.AddAttribute(__seq0, "class", __arg0);
            __builder.AddAttribute(__seq1, "For", __arg1);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
