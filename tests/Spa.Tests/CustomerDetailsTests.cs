/*
 * Drives the customer details page by rendering Base at a tab path after AnswerCustomer answers
 * every lookup it makes. These cover the customer with two provider customers (one created, one
 * failed), the provider instances, country rules, address validation and the instances that can
 * still be added. Tests click through localized button texts, parse the JSON the page sent and
 * check the markup. Some render the list, add-provider or direct-relationship components on their
 * own, or call PriceMarginHelper directly.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Helpers;
using Spa.Pages.Customers;

namespace Spa.Tests;

/// <summary>A customer's details: account, margins, provider instances and the Microsoft tabs.</summary>
public class CustomerDetailsTests : PortalTestContext
{
    private const string Id = "7b9f2950-34ae-4286-b85a-6454d4c51228";
    /// <summary>
    /// Shares the instance id of CustomersTests, so data from both classes matches. Generic is an
    /// instance the customer already has, and Other is one it can still add.
    /// </summary>
    private const string Microsoft = CustomersTests.InstanceId;
    private const string Generic = "79f7d7a6-768e-4f7a-ad98-2bc1af1e3bf3";
    private const string Other = "5e0f8d1c-93a4-4b6e-a1c2-3d4e5f6a7b8c";
    /// <summary>
    /// Used whenever a test passes no permissions.
    /// </summary>
    private static readonly string[] AllPermissions = { "Customer.View", "Customer.Manage", "Reporting.View", "Invoice.View", "ApiAccess.View" };

    /// <summary>
    /// offerTypes decide which per-offer-type margin fields appear, such as the #AzurePlan inputs
    /// used by the margins test.
    /// </summary>
    private static readonly object MicrosoftInstance = new
    {
        id = Microsoft, alias = "Partner Center", instanceProviderId = "partner-tenant", providerData = "{\"Tier\":\"Tier2\"}",
        offerTypes = new[] { "License", "AzurePlan" }, supportedCountries = new[] { "PT" }, provider = new { name = "Microsoft" }
    };

    private static object GenericInstance(string id, string alias) => new
    {
        id, alias, instanceProviderId = "backup", offerTypes = new[] { "SoftwareSubscription" }, supportedCountries = new[] { "None" }, provider = new { name = "Generic" }
    };

    /// <summary>
    /// Provider customers are keyed by instance id. One succeeded with a 12 markup and a License
    /// margin of 5; the other failed with a creation error, which is why retry is offered.
    /// </summary>
    private static readonly object Customer = new
    {
        id = Id, companyName = "Adatum", country = "PT", addressLine1 = "Rua 1", city = "Lisboa", state = "Lisboa", zip = "1000-001",
        firstName = "Ana", lastName = "Silva", email = "ana@adatum.example", phone = "+351 210 000 000",
        providerCustomers = new Dictionary<string, object>
        {
            [Microsoft] = new
            {
                providerInstanceId = Microsoft, status = "Success", providerCustomerData = "{\"Domain\":\"adatum\"}",
                margin = new { marginRule = "Markup", value = 12 }, offerTypeMargins = new Dictionary<string, object> { ["License"] = new { marginRule = "Margin", value = 5 } }
            },
            [Generic] = new
            {
                providerInstanceId = Generic, status = "Failed", customerCreationError = "InvalidCompanyInfo",
                margin = new { marginRule = "Markup", value = 20 }, offerTypeMargins = new { }
            }
        }
    };

    private string T(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key];

    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Body of the one request with that method to the path; Single fails when there is none or
    /// more than one.
    /// </summary>
    private string Sent(HttpMethod method, string path) => Http.To(path).Single(r => r.Request.Method == method).Body;

    private void AnswerCustomer(string role, string[] permissions)
    {
        SignIn(role, permissions.Length == 0 ? AllPermissions : permissions);
        Http.Answer(HttpMethod.Get, $"/v1/Customers/{Id}", Customer);
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{Microsoft}", MicrosoftInstance);
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{Generic}", GenericInstance(Generic, "Backup"));
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", CustomersTests.Paged(MicrosoftInstance));
        Http.Answer(HttpMethod.Get, "/v1/Validations/CountryRules", new { defaultCulture = "pt-PT" });
        Http.Answer(HttpMethod.Get, "/v1/Customers/validations/address", true);
        // Both generic instances are creatable, but the add-provider test expects a link only for
        // Other, since the customer already has Generic.
        Http.Answer(HttpMethod.Get, $"/v1/Customers/{Id}/providers-instances/creatable", new[] { GenericInstance(Generic, "Backup"), GenericInstance(Other, "Cloud Storage") });
    }

    /// <summary>
    /// Navigates before rendering so Base selects the tab from the address.
    /// </summary>
    private IRenderedComponent<Base> Open(string tab, string role = "CSP", params string[] permissions)
    {
        AnswerCustomer(role, permissions);
        Navigation.NavigateTo($"/Customers/{Id}/{tab}");
        return Render<Base>(parameters => parameters.Add(p => p.Id, Id));
    }

    /// <summary>
    /// First throws until a button with that text renders, and WaitForAssertion retries until then,
    /// so this also waits for the button.
    /// </summary>
    private static void Click(IRenderedComponent<Base> page, string text, string selector = "button") =>
        page.WaitForAssertion(() => page.FindAll(selector).First(b => b.TextContent.Trim() == text).Click());

    [Theory]
    [InlineData("Yes", true)]
    [InlineData("No", false)]
    public void AccountEditSavesTheChangedFieldsShowsThemAndAsksToRetryFailedCreations(string answer, bool retry)
    {
        // Replies with the unchanged customer, yet the card must show the edited values
        // afterwards.
        Http.Answer(HttpMethod.Patch, $"/v1/Customers/{Id}/account-info", Customer);
        var page = Open("Account");

        Click(page, T("Edit"));
        page.WaitForAssertion(() => page.Find("input[name='CustomerToEdit.CompanyName']").Change("Adatum Holdings"));
        page.Find("input[name='CustomerToEdit.City']").Change("Porto");
        page.Find(".modal form").Submit();
        // The answer to the retry question sets retryFailedProviderCustomersFromCompanyInfo in the
        // body and picks which success message appears.
        Click(page, T(answer), ".swal2-actions button");

        page.WaitForAssertion(() => Assert.Contains(T(retry ? "SuccessEditingAccountInfoAndRetryingCustomers" : "SuccessEditingAccountInfo"), page.Markup));
        var sent = JsonDocument.Parse(Sent(HttpMethod.Patch, $"/v1/Customers/{Id}/account-info")).RootElement;
        Assert.Equal("Adatum Holdings", sent.GetProperty("customer").GetProperty("companyName").GetString());
        Assert.Equal(retry, sent.GetProperty("retryFailedProviderCustomersFromCompanyInfo").GetBoolean());

        // The card and the next Edit show what was saved, so a second save does not send the old values back.
        Click(page, T("Ok"));
        page.WaitForAssertion(() => Assert.Contains("Adatum Holdings", page.Find(".card").TextContent));
        Assert.Contains("Porto", page.Find(".card").TextContent);
        Click(page, T("Edit"));
        page.WaitForAssertion(() => Assert.Equal("Porto", page.Find("input[name='CustomerToEdit.City']").GetAttribute("value")));
        Assert.Equal("Adatum Holdings", page.Find("input[name='CustomerToEdit.CompanyName']").GetAttribute("value"));
    }

    [Fact]
    public void RetryCreationAsksTheProviderToCreateTheCustomerAgain()
    {
        Http.Answer(HttpMethod.Post, $"/v1/Customers/{Id}/providers-instances/{Generic}/retry", new { });
        var page = Open("Account");

        Click(page, T("RetryCreation"));
        // The confirmation may be a SweetAlert button or a modal button, so both are searched.
        Click(page, T("Yes"), ".swal2-actions button, .modal button");

        page.WaitForAssertion(() => Assert.Contains(T("SuccessRetryingCustomerCreationOnProvider"), page.Markup));
        Assert.Single(Http.To($"/v1/Customers/{Id}/providers-instances/{Generic}/retry"));
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, "CustomerDeletedSuccessfully")]
    [InlineData(HttpStatusCode.Conflict, "Adatum has active subscriptions.")]
    public void DeleteFromTheListDeletesTheCustomerOrShowsWhyNot(HttpStatusCode status, string message)
    {
        SignIn("CSP", "Customer.View", "Customer.Manage");
        Http.Answer(HttpMethod.Get, "/v1/Providers/Instances", CustomersTests.Paged());
        Http.Answer(HttpMethod.Get, "/v1/Customers", CustomersTests.Paged(Customer));
        // The same reply body serves both statuses; the description is expected only on a
        // conflict.
        Http.Answer(HttpMethod.Delete, $"/v1/Customers/{Id}", new { CorrelationId = "c-1", Description = message }, status);
        var list = Render<List>();

        list.WaitForAssertion(() => list.FindAll(".menu-link").Single(a => a.TextContent == T("Delete")).Click());
        list.FindAll("button").Single(b => b.TextContent == T("YesDelete")).Click();

        list.WaitForAssertion(() => Assert.Contains(T(message), list.Markup));
        // A successful delete reloads the list, making two GETs; a refused one leaves only the
        // first load.
        Assert.Equal(status == HttpStatusCode.OK ? 2 : 1, Http.To("/v1/Customers").Count());
    }

    [Fact]
    public void MarginsSaveTheDefaultAndEachOfferTypesMargin()
    {
        Http.Answer(HttpMethod.Patch, $"/v1/Customers/{Id}/providers-instances/{Microsoft}/margins", new { });
        var page = Open("Account");

        Click(page, T("EditMargins"));
        // Default value becomes 15, AzurePlan is turned on with a markup of 3, and License keeps
        // its seeded Margin rule, which is checked in the body.
        page.Find("#margin-value").Change("15");
        page.Find("#AzurePlan").Change(true);
        page.Find("#AzurePlan-margin-rule").Change("Markup");
        page.Find("#AzurePlan-margin-value").Change("3");
        page.Find("#margin-value").Closest("form").Submit();

        page.WaitForAssertion(() => Assert.Contains(T("SuccessEditingMargins"), page.Markup));
        var sent = JsonDocument.Parse(Sent(HttpMethod.Patch, $"/v1/Customers/{Id}/providers-instances/{Microsoft}/margins")).RootElement;
        Assert.Equal(15, sent.GetProperty("margin").GetProperty("value").GetDecimal());
        Assert.Equal("Margin", sent.GetProperty("offerTypeMargins").GetProperty("License").GetProperty("marginRule").GetString());
        Assert.Equal(3, sent.GetProperty("offerTypeMargins").GetProperty("AzurePlan").GetProperty("value").GetDecimal());
    }

    /// <summary>
    /// Margin is refused from 100 and Markup from 1000, while 99 and 999 are accepted.
    /// </summary>
    [Theory]
    [InlineData("Margin", "99", false)]
    [InlineData("Margin", "100", true)]
    [InlineData("Markup", "999", false)]
    [InlineData("Markup", "1000", true)]
    public void MarginsRefuseAValueOutsideItsRule(string rule, string value, bool refused)
    {
        var page = Open("Account");

        Click(page, T("EditMargins"));
        page.Find("#margin-rule").Change(rule);
        page.Find("#margin-value").Change(value);

        Assert.Equal(refused, page.Markup.Contains(T("InvalidMarginValue")));
        Assert.Equal(refused, page.Find("#margin-value").Closest("form").QuerySelector("button[type=submit]").HasAttribute("disabled"));
    }

    [Theory]
    [InlineData(null, "-")]
    [InlineData(0.0, "0%")]
    [InlineData(12.5, "12.50%")]
    public void PriceMarginIsShownAsAPercentage(double? value, string shown)
    {
        // Fixes the culture so the decimal separator is predictable: null shows "-", 0 shows "0%",
        // and 12.5 shows "12.50%".
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");

        Assert.Equal(shown, PriceMarginHelper.GetPriceMarginValue((decimal?)value));
    }

    [Fact]
    public void AddProviderInstanceOffersTheCreatableInstancesAndSendsTheChosenOne()
    {
        // Answered because the add page looks up the instance being added.
        Http.Answer(HttpMethod.Get, $"/v1/Providers/Instances/{Other}", GenericInstance(Other, "Cloud Storage"));
        Http.Answer(HttpMethod.Post, $"/v1/Customers/{Id}/providers-instances", new { });
        var page = Open("Account");

        Click(page, T("AddProvider"));
        page.WaitForAssertion(() => Assert.Equal([$"/Customers/{Id}/AddProviderInstance/{Other}"],
            page.FindAll(".modal a[href*=AddProviderInstance]").Select(a => a.GetAttribute("href"))));
        // Rendered directly from the ids in the link instead of following it.
        var add = Render<AddProviderInstance>(parameters => parameters.Add(p => p.CustomerId, Id).Add(p => p.ProviderInstanceId, Other));
        add.WaitForAssertion(() => add.Find("select.form-select").Change("Markup"));
        add.Find("input[type=number]").Change("7");
        add.Find("button.btn-primary.fw-bolder").Click();

        add.WaitForAssertion(() => Assert.Contains(T("ProviderAdditionSubmittedSuccessfully"), add.Markup));
        var sent = JsonDocument.Parse(Sent(HttpMethod.Post, $"/v1/Customers/{Id}/providers-instances")).RootElement;
        Assert.Equal(Other, sent.GetProperty("providerInstanceId").GetString());
        Assert.Equal(7, sent.GetProperty("margin").GetProperty("value").GetDecimal());
    }

    [Fact]
    public void AddDirectRelationshipSendsTheDistributorsMargins()
    {
        AnswerCustomer("CSP", AllPermissions);
        Http.Answer(HttpMethod.Post, $"/v1/Customers/{Id}/direct-relationship", new { });
        var page = Render<AddDirectRelationship>(parameters => parameters.Add(p => p.CustomerId, Id).Add(p => p.ProviderInstanceId, Microsoft));

        page.WaitForAssertion(() => page.Find("#relationship-margin-rule").Change("Margin"));
        // 150 is out of range for the Margin rule, so the click only shows the message; Sent later
        // uses Single, proving that click posted nothing.
        page.Find("#relationship-margin-value").Change("150");
        page.Find("button.btn-primary.fw-bolder").Click();
        Assert.Contains(T("InvalidMarginValue"), page.Markup);
        page.Find("#relationship-margin-value").Change("20");
        page.Find("button.btn-primary.fw-bolder").Click();

        page.WaitForAssertion(() => Assert.Contains(T("DirectRelationshipSubmittedSuccessfully"), page.Markup));
        var sent = JsonDocument.Parse(Sent(HttpMethod.Post, $"/v1/Customers/{Id}/direct-relationship")).RootElement;
        Assert.Equal(Microsoft, sent.GetProperty("providerInstanceId").GetString());
        Assert.Equal(20, sent.GetProperty("margin").GetProperty("value").GetDecimal());
    }

    [Theory]
    [InlineData("Users", "Users", "Ana Silva")]
    [InlineData("GDAP", "GdapRelationships", "Contoso default roles")]
    [InlineData("Licenses", "Licenses", "Microsoft 365 Business Basic")]
    [InlineData("ServiceManagement", null, "adatum.onmicrosoft.com")]
    public void EachMicrosoftTabListsWhatTheApiHoldsForTheCustomer(string tab, string route, string shown)
    {
        // The same item carries fields for every tab. With a null route the answered path ends in
        // a slash, so the ServiceManagement case does not rest on this answer.
        Http.Answer(HttpMethod.Get, $"/v1/Customers/{Id}/Microsoft/{route}", new[]
        {
            new { displayName = shown, userPrincipalName = "ana@adatum.onmicrosoft.com", status = "active", productName = shown, assignedLicenses = 22, totalLicenses = 25 }
        });

        var page = Open(tab);

        page.WaitForAssertion(() => Assert.Contains(shown, page.Find(".card-body").TextContent));
        // The active tab's link ends with the tab name.
        Assert.Equal(tab, page.Find(".nav-link.active").GetAttribute("href").Split('/').Last());
    }

    /// <summary>
    /// The CSP row passes no permissions and so gets AllPermissions. The reseller row lacks the
    /// reporting, invoice and API permissions; the customer row sees Invoices but not
    /// ServiceManagement.
    /// </summary>
    [Theory]
    [InlineData("CSP", "", "Account,Subscriptions,Users,GDAP,Licenses,ServiceManagement,GeneratedReports,Invoices,Administration")]
    [InlineData("Reseller", "Customer.View,Customer.Manage", "Account,Subscriptions,Users,GDAP,Licenses,ServiceManagement")]
    [InlineData("Customer", "Customer.View,Customer.Manage,Invoice.View", "Account,Subscriptions,Users,GDAP,Licenses,Invoices")]
    public void TabsShownDependOnRoleAndPermissions(string role, string permissions, string tabs)
    {
        // RemoveEmptyEntries turns "" into an empty array, which AnswerCustomer replaces with
        // AllPermissions.
        var page = Open("Account", role, permissions.Split(',', StringSplitOptions.RemoveEmptyEntries));

        page.WaitForAssertion(() => Assert.Equal(tabs.Split(','), page.FindAll(".nav-link").Select(a => a.GetAttribute("href").Split('/').Last())));
    }

    [Fact]
    public void AnUnknownCustomerLeadsToTheNotFoundPage()
    {
        SignIn("CSP", "Customer.View");
        // A body of JSON null means no customer, which sends the page to the not-found path.
        Http.Answer(HttpMethod.Get, $"/v1/Customers/{Id}", _ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("null") });

        Render<Base>(parameters => parameters.Add(p => p.Id, Id));

        Assert.EndsWith("/PageNotFound", Navigation.Uri);
    }
}
