/*
 * Renders a page, built directly through the render tree, that creates a connection for one
 * connector. OnInitializedAsync checks the create permission, parses the route id and loads the
 * connector unless one was passed in. It then stamps the connector id on the request model, builds
 * the EditContext and clears isInitializing so the form appears. On submit, HandleSubmit runs the
 * optional child component's validation and the data-annotation validation, calls the connections
 * service and shows a success or error modal. Closing the success modal returns to /Connectors.
 * For the Autotask connector, a child component shares the same request model and its captured
 * reference joins validation.
 */
using System.Linq.Expressions;
using Autotask.RazorClassLibrary.Partials.Connection;
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Exceptions;
using BaseRazorClassLibrary.Interfaces;
using BaseRazorClassLibrary.Models.Connectors;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Spa.Pages.Connectors;

[Layout(typeof(PrivateLayout))]
[Route("/Connectors/{ConnectorId}/CreateConnection")]
public class Create : ComponentWithCancellationToken
{
    /// <summary>
    /// Raw route value. OnInitializedAsync parses it as a byte, so anything non-numeric, zero or
    /// above 255 ends at /PageNotFound.
    /// </summary>
    [Parameter] public string ConnectorId { get; set; } = default!;
    /// <summary>
    /// When a caller already supplies this, GetConnectorByIdAsync returns it without a service
    /// call. Either way it is overwritten with the resolved connector during initialization.
    /// </summary>
    [Parameter] public ConnectorViewModel Connector { get; set; } = default!;

    /// <summary>
    /// Assigned only by the reference capture when the Autotask child is rendered. Otherwise it
    /// stays null, and ValidateChildComponent then treats the child as valid.
    /// </summary>
    private IConnectorConnectionCreationComponent creationComponent = default!;

    /// <summary>
    /// Created in OnInitializedAsync. It is safe for EditForm to use because the form is rendered
    /// only after isInitializing turns false, which happens after this is assigned.
    /// </summary>
    private EditContext editContext = default!;
    private ErrorResponseViewModel? errorResponse;
    private bool showInvalidFormMessage = false;
    private bool showSuccessMessage = false;
    private bool showErrorMessage = false;
    private bool isSubmitting = false;
    /// <summary>
    /// One instance is shared by the Alias input, the Autotask child component and the create call.
    /// Edits from either form part therefore land in the object that is sent.
    /// </summary>
    private ConnectorConnectionCreationRequest creationRequestModel = new();
    private string successResponse = string.Empty;
    /// <summary>
    /// Starts true so that only the subheader and modals render while loading. It stays true after
    /// any redirect in OnInitializedAsync, so the form never appears in that case.
    /// </summary>
    private bool isInitializing = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Subheader>(0);
        builder.AddComponentParameter(1, "Title", localizer["CreateConnection"].Value);
        builder.AddComponentParameter(2, "BreadCrumb", (RenderFragment)BuildBreadCrumb);
        builder.CloseComponent();

        if (!isInitializing)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "id", "kt_app_content");
            builder.AddAttribute(5, "class", "app-content flex-column-fluid");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "id", "kt_app_content_container");
            builder.AddAttribute(8, "class", "app-container container-xxl");
            builder.OpenComponent<EditForm>(9);
            builder.AddComponentParameter(10, "EditContext", editContext);
            builder.AddComponentParameter(11, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The lambda ignores its EditContext argument and hands back BuildFormContent. Form
            // markup therefore reads this component's fields directly.
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The error modal exists in the tree only while the flag is set. OnClosed clears the flag,
        // and the next render removes the modal.
        if (showErrorMessage)
        {
            // Prefers the localized description and falls back to the plain one. If there is no
            // error response, the message is null.
            var message = errorResponse?.LocalizedDescription ?? errorResponse?.Description;
            builder.OpenComponent<ErrorModal>(13);
            builder.AddComponentParameter(14, "Message", message);
            builder.AddComponentParameter(15, "CorrelationId", errorResponse?.CorrelationId);
            builder.AddComponentParameter(16, "Show", showErrorMessage);
            builder.AddComponentParameter(17, "OnClosed", EventCallback.Factory.Create(this, () => { showErrorMessage = false; }));
            builder.CloseComponent();
        }

        // The success modal is always in the tree and its visibility follows the Show flag.
        // Whichever way it is closed, the user goes back to the connectors list.
        builder.OpenComponent<SuccessModal>(18);
        builder.AddComponentParameter(19, "Message", successResponse);
        builder.AddComponentParameter(20, "Show", showSuccessMessage);
        builder.AddComponentParameter(21, "OnClosed", EventCallback.Factory.Create(this, NavigateToConnectorsPage));
        builder.CloseComponent();

        // Overlays a spinner for the duration of HandleSubmit while the create call is awaited.
        if (isSubmitting)
        {
            builder.OpenComponent<PageSpinner>(22);
            builder.CloseComponent();
        }
    }

    private void BuildBreadCrumb(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "breadcrumb breadcrumb-custom fw-bold fs-7 my-1");

        builder.OpenElement(2, "li");
        builder.AddAttribute(3, "class", "breadcrumb-item text-muted");
        builder.AddContent(4, localizer["Administration"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n");

        builder.OpenElement(6, "li");
        builder.AddAttribute(7, "class", "breadcrumb-item text-muted");
        builder.OpenElement(8, "a");
        builder.AddAttribute(9, "href", "/Connectors");
        builder.AddAttribute(10, "class", "text-muted text-hover-primary");
        builder.AddContent(11, localizer["Connectors"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");

        builder.OpenElement(13, "li");
        builder.AddAttribute(14, "class", "breadcrumb-item text-muted");
        builder.AddContent(15, localizer["CreateConnection"].Value);
        builder.CloseElement();

        // The connector crumb is added only once a connector is known. It is missing during
        // loading when none was passed as a parameter.
        if (Connector is not null)
        {
            builder.OpenElement(16, "li");
            builder.AddAttribute(17, "class", "breadcrumb-item text-dark");
            builder.AddContent(18, Connector.Name);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "card");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body px-9 pt-9 pb-2");
        builder.OpenElement(5, "h3");
        builder.AddAttribute(6, "class", "mb-6");
        builder.AddContent(7, localizer["CreateConnection"].Value);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "row mb-3");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col-lg-4 col-md-4 col-sm-4");
        builder.OpenElement(12, "label");
        builder.AddAttribute(13, "class", "form-label fw-bold fs-6 required");
        builder.AddAttribute(14, "for", "alias");
        builder.AddContent(15, localizer["Alias"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n");

        builder.OpenComponent<InputText>(17);
        builder.AddAttribute(18, "id", "alias");
        builder.AddAttribute(19, "class", "form-control");
        // Value, ValueChanged and ValueExpression together form the two-way binding. The
        // expression lets InputText locate the Alias field in the EditContext for validation
        // state, and ValidationMessage below uses the same expression.
        builder.AddComponentParameter(20, "Value", creationRequestModel.Alias);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { creationRequestModel.Alias = value; }));
        builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<string>>)(() => creationRequestModel.Alias));
        builder.CloseComponent();
        builder.AddMarkupContent(23, "\n");

        builder.OpenElement(24, "p");
        builder.AddAttribute(25, "class", "form-text");
        builder.AddContent(26, localizer["ConnectorAliasDescription"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "fv-plugins-message-container");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "fv-help-block");
        builder.OpenComponent<ValidationMessage<string>>(32);
        builder.AddComponentParameter(33, "For", (Expression<Func<string>>)(() => creationRequestModel.Alias));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Case-insensitive match on the connector name. Other connectors get only the alias field,
        // and their creationComponent stays null.
        if (Connector is not null && Connector.Name.Equals("Autotask", StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenComponent<CreateConnection>(34);
            builder.AddComponentParameter(35, "ConnectorConnectionCreationRequest", creationRequestModel);
            // The capture keeps a handle on the child so HandleSubmit can ask it to validate and
            // fill its own part of the request.
            builder.AddComponentReferenceCapture(36, component => creationComponent = (CreateConnection)component);
            builder.CloseComponent();
        }

        builder.AddMarkupContent(37, "<div class=\"separator my-2\"></div>");
        builder.CloseElement();

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "card-footer border-0 d-flex justify-content-end py-6 px-9");

        builder.OpenComponent<ButtonWithConfirmationDialog>(40);
        builder.AddComponentParameter(41, "ButtonCss", "btn btn-light me-2");
        builder.AddComponentParameter(42, "ConfirmationMessage", localizer["AreYouSureYouWantToCancel"].Value);
        builder.AddComponentParameter(43, "ConfirmationYesAction", EventCallback.Factory.Create(this, NavigateToConnectorsPage));
        builder.AddComponentParameter(44, "IconType", default(IconType));
        builder.AddComponentParameter(45, "ChildContent", (RenderFragment)(content => content.AddContent(0, localizer["Cancel"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(46, "\n");

        builder.OpenElement(47, "button");
        builder.AddAttribute(48, "type", "submit");
        builder.AddAttribute(49, "class", "btn btn-primary fw-bolder py-4 px-9");
        // While submitting, the button is disabled, the label span is hidden and the progress span
        // with its spinner is shown, which blocks double submission.
        builder.AddAttribute(50, "disabled", isSubmitting);
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "indicator-label " + (isSubmitting ? "d-none" : string.Empty));
        builder.AddContent(53, localizer["CreateConnection"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n");
        builder.OpenElement(55, "span");
        builder.AddAttribute(56, "class", "indicator-progress " + (isSubmitting ? "d-flex" : "d-none"));
        builder.AddContent(57, localizer["Submitting"].Value);
        builder.AddMarkupContent(58, "\n");
        builder.OpenComponent<SmallSpinner>(59);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Null permissions are treated as missing. Returning early leaves isInitializing true, so
        // nothing but the header renders before the redirect.
        var permissions = await claimsTokenService.GetPermissions();
        if (permissions is null || !permissions.Contains("ConnectorConnections.Create"))
        {
            NavigationManager.NavigateTo("/Forbidden", false, false);
            return;
        }

        // For example, "5" passes, "0" parses but is rejected, and "256" or "-1" fail to parse as
        // a byte.
        if (!byte.TryParse(ConnectorId, out var connectorId) || connectorId <= 0)
        {
            NavigationManager.NavigateTo("/PageNotFound", false, false);
            return;
        }

        Connector = await GetConnectorByIdAsync(connectorId, Connector);
        if (Connector is null)
        {
            NavigationManager.NavigateTo("/PageNotFound", false, false);
            return;
        }

        // Copied before the EditContext is built so the request already carries the connector id
        // when validated and sent.
        creationRequestModel.ConnectorId = Connector.Id;

        editContext = new EditContext(creationRequestModel);
        isInitializing = false;
    }

    private async Task<ConnectorViewModel?> GetConnectorByIdAsync(byte connectorId, ConnectorViewModel connector)
    {
        if (connector is not null)
        {
            return connector;
        }

        // Uses the component's cancellation token so the fetch is cancelled if the component goes
        // away.
        return await connectorsService.GetByIdAsync(connectorId, ComponentCancellationToken);
    }

    private async Task HandleSubmit()
    {
        // Set first so the disabled button and spinner render while the create call is awaited.
        isSubmitting = true;

        // The child is validated first and on its own line, and the Validate() call below comes
        // before the && operand. Both validations therefore always run and show all their
        // messages. For example, if the child returns false, Validate() still runs and the overall
        // result is false.
        var isOverallValid = ValidateChildComponent();
        isOverallValid = editContext.Validate() && isOverallValid;

        if (!isOverallValid)
        {
            showInvalidFormMessage = true;
            isSubmitting = false;
            return;
        }

        try
        {
            // Sends the shared request model, which holds the alias, the connector id and whatever
            // the child component wrote into it.
            await connectorConnectionsService.CreateConnectorConnectionAsync(creationRequestModel, ComponentCancellationToken);

            // Connector is non-null here because initialization redirects away before the form
            // exists otherwise.
            successResponse = string.Format(localizer["ConnectionCreated"], Connector!.Name);
            showSuccessMessage = true;
        }
        catch (ApiErrorException ex)
        {
            // Keeps the server's error response, including its correlation id, for the error
            // modal.
            errorResponse = ex.ErrorResponse;
            showErrorMessage = true;
        }
        catch
        {
            // Any other failure gets a generic localized message with no correlation id.
            errorResponse = new ErrorResponseViewModel { LocalizedDescription = localizer["ErrorCreatingConnectorConnection"] };
            showErrorMessage = true;
        }

        // Reached after both success and handled failure, so the button is enabled again either
        // way.
        isSubmitting = false;
    }

    private void NavigateToConnectorsPage()
    {
        NavigationManager.NavigateTo("/Connectors", false, false);
    }

    private bool ValidateChildComponent()
    {
        // When no child component is rendered, null falls through to true, so only data
        // annotations decide validity.
        return creationComponent?.ValidatesCreationFormAndUpdatesModelSpecificData() ?? true;
    }

    [Inject] private IPortalAdministrationService portalAdministrationService { get; set; } = default!;
    [Inject] private IConnectorConnectionsService connectorConnectionsService { get; set; } = default!;
    [Inject] private IConnectorsService connectorsService { get; set; } = default!;
    [Inject] private IClaimsTokenService claimsTokenService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IStringLocalizer<Resources> localizer { get; set; } = default!;
}
