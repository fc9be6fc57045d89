/*
 * Asks the subscriptions service to create a report file of outdated subscription consumptions for
 * one provider instance, then turns the HTTP outcome into flags and messages for the markup. The
 * submit method raises isSubmitting around the single service call. It then branches on the status
 * code: success sets a localized message, and failure tries to read a JSON error body.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Services;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Net.Http.Json;

namespace Spa.Pages.RiskCenter.Partials;

public partial class ExportOutdatedAzureConsumptionModal
{
    [Inject] private ISubscriptionsService subscriptionsService { get; set; }
    [Inject] private IStringLocalizer<BaseRazorClassLibrary.Shared.ResourceFiles.Resources> localizer { get; set; }
    [Parameter] public bool CanExportOutdatedSubscriptionsDetails { get; set; }
    [Parameter] public Guid ProviderInstanceId { get; set; }

    private bool isSubmitting;
    private bool showSuccessMessage;
    private bool showErrorMessage;
    private ErrorResponseViewModel errorResponse;
    private string successResponse;

    public async Task SubmitCreateOutdatedSubscriptionConsumptionsReportFile()
    {
        isSubmitting = true;

        var response =
            await subscriptionsService.CreateOutdatedSubscriptionConsumptionsReportFile(
                ProviderInstanceId,
                ComponentCancellationToken
            );

        // A null response, or one without content, sets neither message flag, so nothing is shown
        // and only the busy flag is cleared.
        if (response != null && response.Content != null)
        {
            if (response.IsSuccessStatusCode)
            {
                successResponse = localizer["CreateOutdatedSubscriptionConsumptionsReportSuccess"];
                showSuccessMessage = true;
            }
            else
            {
                showErrorMessage = true;
                ErrorResponseViewModel error = null;
                // A body that isn't valid JSON is caught and an empty view model is used instead.
                // In either case its description is overwritten with localized text, so the shown
                // wording never comes from the server.
                try
                {
                    error = await response.Content.ReadFromJsonAsync<ErrorResponseViewModel>();
                }
                catch (System.Text.Json.JsonException)
                {
                }
                errorResponse = error ?? new ErrorResponseViewModel();
                errorResponse.LocalizedDescription = localizer["ErrorOutdatedSubscriptionConsumptionsReportFile"];
            }
        }

        isSubmitting = false;
    }
}
