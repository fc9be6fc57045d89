/*
 * Renders and edits which reseller is tied to a subscription, as a Blazor component built by hand
 * in BuildRenderTree. OnInitializedAsync reads the user's role and loads the reseller list, the
 * direct-relationship flag and the provider kind before any form is shown. The dropdown is marked
 * for select2, and its chosen value reaches the component through the static JS-invokable
 * UpdateSelectedValue, which stores it in the static resellerId. HandleSubmit then checks that
 * value against the provider and relationship rules, sends it to the subscriptions service and
 * reports the outcome through the error and success modals. The parent is told through
 * UpdateChangedEventCallback when an update starts and ends.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Resellers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Spa.Services;
using System.Linq.Expressions;

namespace Spa.Pages.Customers.Partials.Subscriptions
{
    [Layout(typeof(PrivateLayout))]
    public class UpdateAssociatedReseller : ComponentWithCancellationToken
    {
        [Inject] private ICustomersService customersService { get; set; }
        [Inject] private IProvidersService providersService { get; set; }
        [Inject] private IClaimsTokenService claimsTokenService { get; set; }
        [Inject] private IResellersService resellersService { get; set; }
        [Inject] private ISubscriptionsService subscriptionService { get; set; }
        [Inject] private IStringLocalizer<Resources> localizer { get; set; }

        /// <summary>
        /// Read during initialization and rendering; its ResellerId is overwritten on submit and
        /// restored to the starting value if the service rejects the change.
        /// </summary>
        [Parameter] public SubscriptionViewModel Subscription { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        /// <summary>
        /// Busy flag supplied by the parent; while true the submit area shows a disabled spinner
        /// button instead of Cancel and Update.
        /// </summary>
        [Parameter] public bool IsUpdating { get; set; }
        [Parameter] public EventCallback UpdateChangedEventCallback { get; set; }

        /// <summary>
        /// Reseller shown in read mode; stays null for users who are not CSP, because the lookup
        /// runs only in their branch, so they see "-".
        /// </summary>
        private ResellerViewModel associatedReseller;

        private UserRole userRole;

        private List<ResellerViewModel> resellers = new List<ResellerViewModel>();

        private string successResponse = string.Empty;

        private string warningResponse = string.Empty;

        private bool showSuccessMessage;
        private bool showErrorMessage;
        private bool showAssociatedResellerForm;
        private bool isUpdatingAssociatedReseller;
        private bool isIndirectProvider;
        private bool isInitializing;
        /// <summary>
        /// Loaded only for CSP users and false for everyone else; it matters only in the
        /// indirect-provider check in HandleSubmit.
        /// </summary>
        private bool hasDirectRelationship;

        /// <summary>
        /// Reseller id the subscription had when the component started, used to roll
        /// Subscription.ResellerId back after a failed update.
        /// </summary>
        private Guid? initialResellerId;

        private EditContext editContext;

        private ErrorResponseViewModel errorResponse;

        /// <summary>
        /// Static, so it holds a single value shared by every instance of this component;
        /// OnInitializedAsync resets it to the subscription's current reseller, and
        /// UpdateSelectedValue replaces it from script.
        /// </summary>
        private static Guid? resellerId;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"separator separator-dashed my-5\"></div>");

            // While loading, only the spinner and the two modals are rendered, so the form and the
            // edit button cannot be used before editContext and userRole are set.
            if (isInitializing)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "d-flex justify-content-center pt-10 mb-10");
                builder.OpenComponent<LoadingSpinner>(3);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "d-flex flex-stack flex-wrap " + (showAssociatedResellerForm ? "row" : string.Empty));

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "d-flex flex-column");

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "text-gray-800 fw-bold fs-6");
                builder.AddContent(10, localizer["AssociatedReseller"].Value);
                builder.CloseElement();

                if (showAssociatedResellerForm)
                {
                    builder.OpenComponent<EditForm>(11);
                    builder.AddAttribute(12, "EditContext", editContext);
                    builder.AddAttribute(13, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
                    // The form body is a RenderFragment<EditContext>, rebuilt on every render, so
                    // the submit button's disabled state follows the current validation result.
                    builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                    {
                        formBuilder.OpenComponent<ObjectGraphDataAnnotationsValidator>(15);
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(16, "\n                    ");

                        formBuilder.OpenElement(17, "div");
                        formBuilder.AddAttribute(18, "class", "row my-2");

                        formBuilder.OpenElement(19, "div");
                        formBuilder.AddAttribute(20, "id", "kt_select2");
                        formBuilder.AddAttribute(21, "class", "col-sm-6");

                        // Although bound to Subscription.ResellerId through ValueExpression, the
                        // select is driven by select2 on the client, and HandleSubmit reads the
                        // choice from the static resellerId instead.
                        formBuilder.OpenComponent<InputSelect<Guid?>>(22);
                        formBuilder.AddAttribute(23, "Value", Subscription.ResellerId);
                        formBuilder.AddAttribute(24, "ValueExpression", (Expression<Func<Guid?>>)(() => Subscription.ResellerId));
                        // Only CSP users can change the selection; for other roles the select is
                        // rendered disabled.
                        formBuilder.AddAttribute(25, "disabled", !userRole.Equals(UserRole.CSP));
                        formBuilder.AddAttribute(26, "data-control", "select2");
                        formBuilder.AddAttribute(27, "class", "form-select fw-bold");
                        formBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(optionsBuilder =>
                        {
                            // The first option has an empty value and stands for no reseller;
                            // picking it makes UpdateSelectedValue store null.
                            optionsBuilder.OpenElement(29, "option");
                            optionsBuilder.AddAttribute(30, "value");
                            optionsBuilder.AddAttribute(31, "class", "text-muted");
                            optionsBuilder.AddContent(32, localizer["None/Direct"].Value);
                            optionsBuilder.CloseElement();

                            foreach (var reseller in resellers)
                            {
                                optionsBuilder.OpenElement(33, "option");
                                optionsBuilder.AddAttribute(34, "value", reseller.Id);
                                optionsBuilder.AddContent(35, reseller.CompanyName);
                                optionsBuilder.AddContent(36, " ");
                                // Adds the reseller's internal identifier in parentheses only when
                                // one is set, e.g. a company with identifier R1 shows as "Name
                                // (R1)" and one without shows as "Name ".
                                optionsBuilder.AddContent(37, !string.IsNullOrEmpty(reseller.InternalIdentifier) ? "(" + reseller.InternalIdentifier + ")" : string.Empty);
                                optionsBuilder.CloseElement();
                            }
                        }));
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(38, "\n\n                            ");

                        formBuilder.OpenElement(39, "div");
                        formBuilder.AddAttribute(40, "class", "fv-plugins-message-container");
                        formBuilder.OpenElement(41, "div");
                        formBuilder.AddAttribute(42, "class", "fv-help-block");
                        formBuilder.OpenComponent<ValidationMessage<Guid?>>(43);
                        formBuilder.AddAttribute(44, "For", (Expression<Func<Guid?>>)(() => Subscription.ResellerId));
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();
                        formBuilder.CloseElement();

                        formBuilder.CloseElement();
                        formBuilder.AddMarkupContent(45, "\n                        ");

                        formBuilder.OpenElement(46, "div");
                        formBuilder.AddAttribute(47, "class", "col-sm-6 d-flex align-items-end justify-content-end");

                        // The spinner replaces both buttons while this component or its parent is
                        // updating, so a second submit cannot start during the call.
                        if (isUpdatingAssociatedReseller || IsUpdating)
                        {
                            formBuilder.OpenElement(48, "button");
                            formBuilder.AddAttribute(49, "disabled");
                            formBuilder.AddAttribute(50, "class", "btn btn-primary w-200px");
                            formBuilder.OpenComponent<SmallSpinner>(51);
                            formBuilder.CloseComponent();
                            formBuilder.CloseElement();
                        }
                        else
                        {
                            formBuilder.OpenElement(52, "button");
                            formBuilder.AddAttribute(53, "type", "button");
                            // Cancel only hides the form; it does not restore resellerId or
                            // Subscription.ResellerId.
                            formBuilder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showAssociatedResellerForm = false; }));
                            formBuilder.AddAttribute(54, "class", "btn btn-light me-3");
                            formBuilder.AddContent(55, localizer["Cancel"].Value);
                            formBuilder.CloseElement();
                            formBuilder.AddMarkupContent(56, "\n                                ");

                            formBuilder.OpenElement(57, "button");
                            formBuilder.AddAttribute(58, "type", "submit");
                            // Validate() runs all validators each time this renders and also
                            // publishes their messages, so the button becomes enabled only once
                            // the model passes validation.
                            formBuilder.AddAttribute(59, "disabled", !editContext.Validate());
                            formBuilder.AddAttribute(60, "class", "btn btn-primary fw-bolder");
                            formBuilder.AddContent(61, localizer["Update"].Value);
                            formBuilder.CloseElement();
                        }

                        formBuilder.CloseElement();
                        formBuilder.CloseElement();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "text-muted fs-6");
                    builder.AddContent(64, associatedReseller != null ? associatedReseller.CompanyName : "-");
                    builder.CloseElement();
                }

                builder.CloseElement();

                // The edit link appears only when the form is closed, the parent has not made the
                // view read-only, the subscription is not deleted and the user is a CSP.
                if (!showAssociatedResellerForm && !ReadOnly && !Subscription.Status.Equals(SubscriptionStatus.Deleted) && userRole.Equals(UserRole.CSP))
                {
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "d-flex my-3 ms-9");

                    builder.OpenElement(67, "a");
                    builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showAssociatedResellerForm = true; }));
                    // For a subscription that is not Active the link still renders but gets the
                    // disabled class, so it can be seen and not used.
                    builder.AddAttribute(69, "class", "btn btn-icon btn-active-light-primary w-30px h-30px me-3 " + (Subscription.Status.Equals(SubscriptionStatus.Active) ? string.Empty : "disabled"));
                    builder.AddAttribute(70, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(71, "data-bs-trigger", "hover");
                    builder.AddAttribute(72, "data-bs-dismiss", "click");
                    builder.AddAttribute(73, "title", localizer["Edit"].Value);
                    builder.AddMarkupContent(74, "<i class=\"ki-duotone ki-notepad-edit fs-2\"><i class=\"path1\"></i>\n                        <i class=\"path2\"></i></i>");
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Both modals are rendered outside the loading branch, so they stay in the tree in
            // every state; their OnClosed callbacks only clear the show flags.
            builder.OpenComponent<ErrorModal>(75);
            builder.AddAttribute(76, "Message", errorResponse?.LocalizedDescription);
            builder.AddAttribute(77, "CorrelationId", errorResponse?.CorrelationId);
            builder.AddAttribute(78, "Show", showErrorMessage);
            builder.AddAttribute(79, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
            builder.CloseComponent();
            builder.AddMarkupContent(80, "\n");

            builder.OpenComponent<SuccessModal>(81);
            builder.AddAttribute(82, "Message", successResponse);
            builder.AddAttribute(83, "Show", showSuccessMessage);
            builder.AddAttribute(84, "OnClosed", EventCallback.Factory.Create(this, () => { showSuccessMessage = false; }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            isInitializing = true;

            // Records the starting reseller both for rollback and as the initial value of the
            // shared static selection.
            initialResellerId = Subscription.ResellerId;
            resellerId = initialResellerId;

            string userRoleString = await claimsTokenService.GetUserRole();

            userRole = UserRole.FromName(userRoleString);

            if (userRole.Equals(UserRole.CSP))
            {
                // Resellers are loaded only for CSP users and are filtered by the subscription's
                // provider instance, so the dropdown lists only resellers of that instance.
                resellers = await resellersService.GetAllResellers(ComponentCancellationToken, null, Subscription.ProviderInstanceId);

                if (Subscription.ResellerId.HasValue)
                {
                    // Matched from the loaded list without another call; if the current reseller
                    // is not in the list, associatedReseller stays null and "-" is shown.
                    associatedReseller = resellers.FirstOrDefault(x => x.Id == Subscription.ResellerId);
                }

                hasDirectRelationship = await customersService.HasDirectRelationship(Subscription.CustomerId, Subscription.ProviderInstanceId, ComponentCancellationToken);
            }

            // The provider instance is read for every role, because isIndirectProvider drives the
            // submit check.
            var providerInstance = await providersService.GetProviderInstanceById(Subscription.ProviderInstanceId, ComponentCancellationToken);

            isIndirectProvider = providerInstance.IsIndirectProvider();

            // Created last, after all data has loaded, because the form and its validation depend
            // on it.
            editContext = new EditContext(Subscription);

            isInitializing = false;
        }

        /// <summary>
        /// The busy flag is raised and the parent notified before any work, so the spinner shows
        /// during the service call; the same pair runs again at the end on every path.
        /// </summary>
        public async Task HandleSubmit()
        {
            isUpdatingAssociatedReseller = true;
            await UpdateChangedEventCallback.InvokeAsync();
            StateHasChanged();

            // Blocks a change that would leave no path between the CSP and the customer; e.g. an
            // indirect provider, "None/Direct" chosen (resellerId null) and no direct relationship
            // gives the warning modal, leaves Subscription unchanged and keeps the form open.
            if (isIndirectProvider && !resellerId.HasValue && !hasDirectRelationship)
            {
                errorResponse = new ErrorResponseViewModel();

                errorResponse.LocalizedDescription = localizer["WarningNoRelationBetweenCSPAndCustomer"];
                showErrorMessage = true;
            }
            else
            {
                // The choice made through script is copied onto the model only here, just before
                // the service call.
                Subscription.ResellerId = resellerId;

                var updateSubscriptionAssociatedReseller = await subscriptionService.UpdateSubscriptionAssociatedReseller(Subscription.CustomerId, Subscription.Id, Subscription.ResellerId, ComponentCancellationToken);

                // When the service returns null, no modal is shown and the form simply closes,
                // with Subscription.ResellerId already holding the new value.
                if (updateSubscriptionAssociatedReseller != null)
                {
                    if (updateSubscriptionAssociatedReseller.IsSuccessStatusCode)
                    {
                        // The response body is expected to be the text true or false; bool.Parse
                        // throws on any other text.
                        bool isSuccess = bool.Parse(updateSubscriptionAssociatedReseller.Content.ReadAsStringAsync().Result);
                        
                        if (!isSuccess)
                        {
                            // A false body still counts as a successful reseller change and is
                            // only recorded as a warning text.
                            warningResponse = localizer["SupportContactNotUpdated"];
                        }

                        showSuccessMessage = true;
                        successResponse = localizer["SuccessUpdatingAssociatedReseller"];

                        // Refreshes the read-mode name from the service rather than from the
                        // loaded list.
                        associatedReseller = await GetAssociatedReseller(Subscription.ResellerId);
                    }
                    else
                    {
                        // On a failed status the model goes back to the reseller it had at
                        // initialization, so read mode shows the old value again.
                        Subscription.ResellerId = initialResellerId;

                        errorResponse = await ErrorResponseViewModel.ReadFromAsync(updateSubscriptionAssociatedReseller);
                        // Keeps the correlation id read from the response but replaces its
                        // description with a fixed localized message.
                        errorResponse.LocalizedDescription = localizer["ErrorUpdatingAssociatedReseller"];

                        showErrorMessage = true;
                    }
                }

                showAssociatedResellerForm = false;
            }

            isUpdatingAssociatedReseller = false;
            await UpdateChangedEventCallback.InvokeAsync();
            StateHasChanged();
        }

        /// <summary>
        /// Called from JavaScript when the select2 value changes; being static, it needs no
        /// component reference and writes the shared resellerId.
        /// </summary>
        [JSInvokable]
        public static Task UpdateSelectedValue(string id)
        {
            // An empty or null id means the "None/Direct" option and becomes null; any other text
            // is parsed as a Guid, and new Guid throws if it is not one.
            resellerId = string.IsNullOrEmpty(id) ? null : new Guid(id);

            return Task.FromResult(0);
        }
        
        /// <summary>
        /// Returns null when no reseller is set; otherwise it fetches by Subscription.ResellerId,
        /// which HandleSubmit has just set to the same value as the argument.
        /// </summary>
        private async Task<ResellerViewModel> GetAssociatedReseller(Guid? resellerId)
        {
            ResellerViewModel associatedReseller = null;

            if (resellerId.HasValue)
            {
                associatedReseller = await resellersService.GetResellerById(Subscription.ResellerId.Value, ComponentCancellationToken);
            }

            return associatedReseller;
        }
    }
}
