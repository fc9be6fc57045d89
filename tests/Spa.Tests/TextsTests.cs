/*
 * Renders customer, subscription, reseller-settings and invoicing pages against canned HTTP
 * answers and checks that labels, option texts and a confirmation dialog show readable text rather
 * than raw codes. Each test signs in with a role and permissions, registers answers for the
 * endpoints a page fetches, renders the page, then waits for the asynchronous load before
 * asserting on markup. The first test reuses one customer id across both pages, so the delete
 * confirmation can be checked against the company name the list received.
 */
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Resellers;
using Bunit;

namespace Spa.Tests;

/// <summary>Texts of keys the pages look up through variables, and confirmations that name what they act on.</summary>
public class TextsTests : PortalTestContext
{
    [Fact]
    public void VariableKeysShowTheirTextsAndTheDeleteConfirmationNamesTheCustomer()
    {
        // Both ids are new on each run; the same instanceId links the provider-instance answer,
        // the subscription row's providerInstanceId and the key of the customer's
        // ProviderCustomers entry.
        Guid customerId = Guid.NewGuid(), instanceId = Guid.NewGuid();
        SignIn("CSP", "Customer.View", "Customer.Manage", "Subscription.View", "Order.View");
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{instanceId}", new { id = instanceId, provider = new { name = "Microsoft" }, providerData = "{}" });
        Http.Answer(HttpMethod.Get, $"/v1/Customers/{customerId}/orders/active", CustomersTests.Paged());
        Http.Answer(HttpMethod.Get, $"/v1/Customers/{customerId}/Subscriptions", CustomersTests.Paged(new
        {
            id = Guid.NewGuid(), providerInstanceId = instanceId, subscriptionName = "Basic for sales", offerName = "Microsoft 365 Business Basic",
            offerType = "License", subscriptionStatus = "Active", startDate = "2024-03-01", endDate = "2025-02-28", termDuration = "P1Y",
            billingFrequency = "Monthly", billingType = "License", quantity = 25, listPrice = new { value = 60, currency = "EUR" },
            revenuePrice = new { value = 72, currency = "EUR" },
        }));
        // The customer carries a provider-customer entry with a Success status, keyed by the same
        // instance id, and the subscriptions partial receives it as its Customer parameter.
        var customer = new CustomerViewModel { Id = customerId, ProviderCustomers = { [instanceId] = new() { ProviderInstanceId = instanceId, Status = EntityStatus.Success } } };

        var subscriptions = Render<Spa.Pages.Customers.Partials.Subscriptions.List>(p => p.Add(x => x.Customer, customer));

        // Data loads asynchronously after rendering, so the test waits until the subscription name
        // appears before it reads rows.
        subscriptions.WaitForAssertion(() => Assert.Contains("Basic for sales", subscriptions.Markup));
        var row = subscriptions.FindAll("tbody tr").Single(tr => tr.TextContent.Contains("Basic for sales")).TextContent;
        // In the answer, termDuration is P1Y and billingFrequency is Monthly; the row must show
        // them as 1 year and Paid monthly, and the raw code must not appear.
        Assert.Contains("1 year", row);
        Assert.Contains("Paid monthly", row);
        Assert.DoesNotContain("P1Y", row);
        Assert.Contains(subscriptions.FindAll("select option"), o => o.TextContent == "Azure plan"); // "AzurePlan", answered by "azureplan"

        // The customers page fetches instances and customers itself, so these answers are
        // registered before it renders.
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", CustomersTests.Paged());
        Http.Answer(HttpMethod.Get, "/v1/Customers", CustomersTests.Paged(new { id = customerId, companyName = "Adatum Corporation" }));

        var customers = Render<Spa.Pages.Customers.List>();

        customers.WaitForAssertion(() => Assert.Contains("Adatum Corporation", customers.Find("tbody").TextContent));
        Assert.Contains(customers.FindAll("select option"), o => o.TextContent == "Provider customer ID");
        // Clicking Delete opens a modal whose paragraph must name the company from the
        // /v1/Customers answer.
        customers.FindAll(".menu-link").Single(a => a.TextContent == "Delete").Click();
        customers.WaitForAssertion(() => Assert.Equal("Are you sure you want to delete the customer Adatum Corporation?",
            customers.Find(".modal-body p").TextContent));
    }

    [Fact]
    public void DomainHintsSayWhetherTheNameIsADomainAndTheMarginLabelSaysOverTheErpPrice()
    {
        SignIn("CSP", "Reseller.Manage", "InvoiceSettings.View", "InvoiceSettings.Manage");
        // The settings partial needs only a reseller with an id; the test takes the first
        // form-control input to be the domain field.
        var settings = Render<Spa.Pages.Resellers.Partials.PortalSettings>(p => p.Add(x => x.Reseller, new ResellerViewModel { Id = Guid.NewGuid() }));

        // A name without a dot must produce the invalid hint among the help blocks; a dotted name
        // must then produce the success-styled valid hint.
        settings.WaitForElement("input.form-control").Change("ze-no-dot");
        Assert.Contains(settings.FindAll(".fv-help-block"), hint => hint.TextContent == "This is not a valid domain name.");
        settings.Find("input.form-control").Change("ze-example.com");
        Assert.Equal("This is a valid domain name.", settings.Find(".fv-help-block.text-success").TextContent);

        // rIsMarginOverERP is false in the settings answer, and the label is still expected to
        // read Margins over the ERP price.
        Http.Answer(HttpMethod.Get, "/v1/PortalAdministration/InvoiceSettings", new { markupLimit = false, discountLimit = false, rIsMarginOverERP = false });
        Http.Answer(HttpMethod.Get, "/v1/Providers", Array.Empty<object>());
        var invoicing = Render<Spa.Pages.Settings.Partials.Invoicing.Details>();

        invoicing.WaitForAssertion(() => Assert.Contains(invoicing.FindAll(".form-label"), label => label.TextContent == "Margins over the ERP price"));
    }
}
