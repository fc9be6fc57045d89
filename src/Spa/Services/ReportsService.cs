/*
 * Fetches report data from the API through a named HttpClient. Three fixed endpoints return report
 * descriptors deserialized from JSON. GetReportFiles lists generated report files a page at a
 * time, with optional reseller and customer filters. GetReportFile returns the raw response for
 * one file, so the caller reads the content and headers itself.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Routes;
using BaseRazorClassLibrary.ViewModels.Reports;
using Microsoft.AspNetCore.WebUtilities;
using Spa.ViewModels.Reports;

namespace Spa.Services
{
    public class ReportsService : IReportsService
    {
        private readonly IHttpClientFactory _clientFactory;

        public ReportsService(IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task<PowerBIReport> GetBusinessReport(CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            // GetFromJsonAsync throws on a non-success status code, so API errors reach the caller
            // as exceptions rather than as a null result.
            return await httpClient.GetFromJsonAsync<PowerBIReport>("/v1/reports/business-report", cancellationToken);
        }

        public async Task<PowerBIReport> GetAzurePlanReport(CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            return await httpClient.GetFromJsonAsync<PowerBIReport>("/v1/reports/azure-plan-report", cancellationToken);
        }

        public async Task<PowerBIReport> GetCurrentSubscriptionsReport(CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            return await httpClient.GetFromJsonAsync<PowerBIReport>("/v1/reports/current-subscriptions", cancellationToken);
        }

        public async Task<PagedCollection<ReportFileViewModel>> GetReportFiles(int pageNumber, int pageSize, Guid? resellerId, Guid? customerId, 
            CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            var queryStringParameters = new Dictionary<string, string>() {
                { "pageNumber", pageNumber.ToString() },
                { "pageSize", pageSize.ToString() }
            };

            // Each filter is added only when it has a value. Example: page 1 of size 10 with only
            // a customer ID gives
            // "/v1/reports/generated-reports?pageNumber=1&pageSize=10&customerId=" followed by the
            // GUID in its default hyphenated form.
            if (resellerId.HasValue)
            {
                queryStringParameters.Add("resellerId", resellerId.ToString());
            }

            if (customerId.HasValue)
            {
                queryStringParameters.Add("customerId", customerId.ToString());
            }

            return await httpClient.GetFromJsonAsync<PagedCollection<ReportFileViewModel>>(
                QueryHelpers.AddQueryString("/v1/reports/generated-reports", queryStringParameters), cancellationToken);
        }

        public async Task<HttpResponseMessage> GetReportFile(Guid id, CancellationToken cancellationToken)
        {
            var httpClient = _clientFactory.CreateClient("CloudCockpitAPIAuthenticatedClient");

            // Unlike the JSON helpers above, GetAsync does not throw on a non-success status code.
            // The caller must check the status and owns the response, including disposing it.
            return await httpClient.GetAsync(ReportsEndpoints.GeneratedReport(id), cancellationToken);
        }
    }
}
