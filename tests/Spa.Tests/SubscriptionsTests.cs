/*
 * Renders the customer-subscription Blazor components with bUnit against a faked HTTP layer and
 * checks both what they show and what they send. Each test signs in with a role and a permission
 * set through SignInAs, registers canned answers per HTTP method and path with Http.Answer,
 * renders a component directly or through a Render helper that waits for a known text, then drives
 * the DOM. Request bodies are checked by reading the recorded requests back through Http.To, Sent
 * and Values. The static ids and paths are shared by every answer and assertion, so a URL built in
 * a test matches the one the component calls. In each test, answers are registered before the step
 * that sends the matching request.
 */
using System.Net;
using System.Text.Json;
using AngleSharp.Dom;
using BaseRazorClassLibrary.Enumerations;
using BaseRazorClassLibrary.Models;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels;
using BaseRazorClassLibrary.ViewModels.Customers;
using BaseRazorClassLibrary.ViewModels.Offers;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Spa.Pages.Customers.Partials.Subscriptions;

namespace Spa.Tests;

/// <summary>A customer's subscriptions and orders, through the parts the customer page opens.</summary>
public class SubscriptionsTests : PortalTestContext
{
    /// <summary>
    /// Static initializers run in textual order, so these ids must stay above the paths built from
    /// them; moved below, the paths would be built from Guid.Empty.
    /// </summary>
    private static readonly Guid CustomerId = Guid.NewGuid(), InstanceId = Guid.NewGuid(), SubscriptionId = Guid.NewGuid(), OfferId = Guid.NewGuid(),
        ContextId = Guid.NewGuid(), OrderId = Guid.NewGuid(), ConnectionId = Guid.NewGuid();
    private static readonly string Subscriptions = $"/v1/Customers/{CustomerId}/Subscriptions", Subscription = $"{Subscriptions}/{SubscriptionId}",
        Connection = $"/v1/Connectors/Connections/{ConnectionId}", Offers = $"/v1/Offers/{OfferId}";
    private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post;
    /// <summary>
    /// Selector for the quantity box by its bound name, shared by the Manage tests and the
    /// customer-page tests.
    /// </summary>
    private const string Quantity = "input[name='Subscription.Quantity']";

    /// <summary>
    /// Reads the text from the localizer in the test's services on each call, so expected messages
    /// follow the resource files instead of copies of them.
    /// </summary>
    private string L(string key) => Services.GetRequiredService<IStringLocalizer<Resources>>()[key];

    /// <summary>
    /// Fills the range message's placeholders; min is fixed at 1 to match the offer's minQuantity,
    /// so Invalid(300) is the message for the offer's maxQuantity of 300.
    /// </summary>
    private string Invalid(int max) => L("QuantityNotValid").Replace("{min}", "1").Replace("{max}", $"{max}");

    private void SignInAs(string role, params string[] permissions)
    {
        // The claims token handed to the page through localStorage carries ContextId, which later
        // comes back as the reseller id in posted orders and in the reseller lookup.
        SignIn(role);
        JSInterop.Setup<string>("localStorage.getItem", "claimsToken").SetResult(ClaimsToken(role, ContextId, null, permissions));
        // Every signed-in test gets this provider-instance answer, since the rendered parts look
        // up the instance of InstanceId.
        Http.Answer(Get, $"/v1/Providers/Instances/{InstanceId}", new { id = InstanceId, provider = new { name = "Microsoft" }, providerData = "{}" });
    }

    /// <summary>
    /// LINQ Last throws when nothing was sent to the path, so callers wrap it in WaitForAssertion
    /// to retry until the request has gone out.
    /// </summary>
    private JsonElement Sent(string path) => JsonDocument.Parse(Http.To(path).Last().Body).RootElement;

    /// <summary>
    /// JsonElement.ToString gives a string's value and a number's raw text, so a posted quantity 5
    /// compares as "5" and ids compare against their Guid text; GetProperty is case-sensitive, so
    /// camelCase names are what is checked.
    /// </summary>
    private static string[] Values(JsonElement body, params string[] names) => names.Select(n => body.GetProperty(n).ToString()).ToArray();

    /// <summary>
    /// A 204 with no body, used where the component must see an empty answer, such as no conflicts
    /// or no existing mapping.
    /// </summary>
    private static HttpResponseMessage NoContent(HttpRequestMessage _) => new(HttpStatusCode.NoContent);

    /// <summary>
    /// Wraps the items as a single page whose total count equals the number of items passed; with
    /// no items it is an empty list.
    /// </summary>
    private static object Paged(params object[] items) => new { items, totalCount = items.Length, totalPages = 1 };

    private static object Price(decimal value) => new { value, currency = "EUR" };

    /// <summary>
    /// The offer as the API returns it: the 1 to 300 quantity range drives the validation messages,
    /// and the single P1Y price offers both Monthly and Annual billing.
    /// </summary>
    private static object Offer(bool isAddon = false) => new
    {
        id = OfferId, name = "Microsoft 365 Business Standard", offerType = "License", minQuantity = 1, maxQuantity = 300, isAddon,
        prices = new[] { new { termDuration = "P1Y", billingFrequencies = new[] { "Monthly", "Annual" }, costPrice = Price(120), revenuePrice = Price(144) } },
    };

    private IRenderedComponent<List> RenderList(string role)
    {
        // Grants both view and manage permissions, so the list shows the action links such as
        // Upgrade.
        SignInAs(role, "Subscription.View", "Order.View", "Subscription.Manage", "Order.Create");
        Http.Answer(Get, $"/v1/Customers/{CustomerId}/orders/active",
            Paged(new { subscriptionName = "Teams for support", operation = "Create", status = "InProgress", createdDate = "2025-01-02T10:00:00Z", quantity = 4 }));
        Http.Answer(Get, Subscriptions, Paged(new
        {
            id = SubscriptionId, providerInstanceId = InstanceId, subscriptionName = "Basic for sales", offerName = "Microsoft 365 Business Basic",
            offerType = "License", subscriptionStatus = "Active", startDate = "2024-03-01", endDate = "2025-02-28", termDuration = "P1Y",
            billingFrequency = "Monthly", billingType = "License", quantity = 25, listPrice = Price(60), revenuePrice = Price(72),
        }));
        // The provider customer is keyed by the same InstanceId as the subscription's
        // providerInstanceId and is in Success state.
        var customer = new CustomerViewModel { Id = CustomerId, ProviderCustomers = { [InstanceId] = new() { ProviderInstanceId = InstanceId, Status = EntityStatus.Success } } };
        var list = Render<List>(p => p.Add(x => x.Customer, customer));
        // Returns only after the subscription list has loaded, so callers can query the table at
        // once.
        list.WaitForAssertion(() => Assert.Contains("Basic for sales", list.Markup));
        return list;
    }

    [Fact]
    public void ListShowsTheSubscriptionsAndPendingOrdersTheApiReturns()
    {
        var list = RenderList("Reseller");

        // The first table under the list holds the pending orders; the fourth cell is skipped, so
        // the check covers the name, the operation, the status shown as "In progress" and the
        // quantity 4.
        Assert.Equal(["Teams for support", "Create", "In progress", "4"],
            list.FindAll("#kt_subscriptions_list table")[0].QuerySelectorAll("tbody td:not(:nth-child(4))").Select(td => td.TextContent.Trim()));
        Assert.Contains("Microsoft 365 Business Basic", list.Markup);
        Assert.Equal($"/Customers/{CustomerId}/Subscriptions/{SubscriptionId}/Subscription", list.Find("td a[href$=Subscription]").GetAttribute("href"));
        Assert.Equal($"/Customers/{CustomerId}/Subscriptions/{SubscriptionId}/Upgrade", list.Find("a.dropdown-item[href$=Upgrade]").GetAttribute("href"));
        // The subscriptions request must ask for exactly these three statuses, read from the query
        // of the last call.
        Assert.Contains("statuses=Active&statuses=Pending&statuses=Suspended", Http.To(Subscriptions).Last().Request.RequestUri.Query);
    }

    [Theory]
    [InlineData("Reseller", "150 €")] // the revenue price of the term (72) for a month (6) of 25 seats
    [InlineData("Customer", "125 €")] // the list price (60)
    public void ListShowsTheRolesPriceOfABillingPeriod(string role, string price)
    {
        // The price cell is found by an id built from the subscription id.
        Assert.Equal(price, RenderList(role).Find($"#subscription-price-{SubscriptionId}").TextContent);
    }

    private IRenderedComponent<Create> RenderCreate(bool isAddon = false)
    {
        // Only order permissions are granted, and the reseller lookup by ContextId answers with a
        // company name.
        SignInAs("Reseller", "Order.Create", "Order.View");
        Http.Answer(Get, $"/v1/Resellers/{ContextId}", new { id = ContextId, companyName = "Fabrikam" });
        Http.Answer(Get, Offers, Offer(isAddon));
        // Answers 144 when the query mentions Annual and 12 otherwise, so the shown revenue
        // follows the chosen billing frequency.
        Http.Answer(Get, $"{Offers}/revenue-price", r => new(HttpStatusCode.OK) { Content = JsonContent(Price(r.RequestUri.Query.Contains("Annual") ? 144 : 12)) });
        // With false, an add-on offer has no base product, which
        // AnAddOnCannotBeOrderedWithoutItsBaseProduct depends on.
        Http.Answer(Get, $"{Subscriptions}/base-product/exists", false);
        Http.Answer(Get, $"{Offers}/prerequisites", new[] { new { name = "Microsoft 365 E3" } });
        // Puts segment=Commercial in the current URI's query before the component renders.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/x?segment=Commercial");
        var create = Render<Create>(p => p.Add(x => x.CustomerId, $"{CustomerId}").Add(x => x.OfferId, $"{OfferId}").Add(x => x.ProviderInstanceId, $"{InstanceId}"));
        create.WaitForAssertion(() => Assert.Contains("Microsoft 365 Business Standard", create.Markup));
        return create;
    }

    /// <summary>
    /// Fully qualified because this method's own name hides System.Net.Http.Json.JsonContent inside
    /// the class.
    /// </summary>
    private static HttpContent JsonContent(object value) => System.Net.Http.Json.JsonContent.Create(value);

    private static void Submit(IRenderedComponent<Create> create)
    {
        // FindAll(...)[0] throws when no SweetAlert confirm button is in the markup, so the
        // refused-quantity test relies on one being present even when validation stops the order.
        create.Find("button.btn-primary[type=submit]").Click();
        create.FindAll("button.swal2-confirm")[0].Click();
    }

    [Fact]
    public void NewSubscriptionPostsTheOrderWithTheOfferQuantityTermAndBillingFrequencyChosen()
    {
        var create = RenderCreate();
        // Registered after rendering but before the submit that posts the order.
        Http.Answer(Post, "/v1/Orders", new { orderId = Guid.NewGuid() }, HttpStatusCode.Created);

        create.Find("#quantity").Change("5");
        create.Find("#billingFrequency").Change("Annual");
        // 5 seats at the offer's cost price of 120 gives 600, and at the 144 that the
        // revenue-price answer returns for Annual gives 720.
        Assert.Equal(["600 €", "720 €"], create.FindAll("#kt_sticky_subscription .fs-2, #kt_sticky_subscription .fs-2 + div").Select(e => e.TextContent));
        Submit(create);

        // The posted reseller id is the ContextId from the claims token, and the term P1Y comes
        // from the offer's only price.
        create.WaitForAssertion(() => Assert.Equal([$"{OfferId}", "5", "P1Y", "Annual", $"{ContextId}"],
            Values(Sent("/v1/Orders"), "offerId", "quantity", "termDuration", "billingFrequency", "resellerId")));
        // The success dialog is shown once the success icon's grandparent no longer carries
        // d-none.
        create.WaitForAssertion(() => Assert.DoesNotContain("d-none", create.Find(".swal2-icon-success").ParentElement.ParentElement.ClassName));
    }

    [Fact]
    public void NewSubscriptionAsksThePriceWithTheCustomMargin()
    {
        var create = RenderCreate();

        // Ticking the custom-margin box makes the margin-rule select usable; the selector skips
        // the billing-frequency select and any disabled one.
        create.Find("label.form-check-custom input").Change(true);
        create.Find("select.form-select:not(#billingFrequency):not([disabled])").Change("Markup");
        // The margin value box is the input whose max is 999.
        create.Find("input[max='999']").Change("10");

        // The revenue-price call made last must carry both the margin rule and its value.
        create.WaitForAssertion(() => Assert.Contains("marginRule=Markup&marginValue=10", Http.To($"{Offers}/revenue-price").Last().Request.RequestUri.Query));
    }

    [Theory]
    [InlineData("0")]
    [InlineData("")]
    public void NewSubscriptionRefusesAnEmptyOrZeroQuantity(string quantity)
    {
        var create = RenderCreate();

        create.Find("#quantity").Change(quantity);
        Submit(create);

        // An empty box gives the required-field message, while "0" falls below the minimum of 1
        // and gives the range message with the offer's max of 300.
        Assert.Equal(quantity == "" ? "The Quantity field is required." : Invalid(300), create.Find(".validation-message").TextContent);
        // Validation stops the submit before any order is posted.
        Assert.Empty(Http.To("/v1/Orders"));
    }

    [Fact]
    public void NewSubscriptionShowsTheApisRefusal()
    {
        var create = RenderCreate();
        // The error body's Description is what the page must show.
        Http.Answer(Post, "/v1/Orders", new { CorrelationId = "c-1", Description = "The customer already has this subscription." }, HttpStatusCode.Conflict);

        Submit(create);

        create.WaitForAssertion(() => Assert.Contains("The customer already has this subscription.", create.Markup));
    }

    [Fact]
    public void AnAddOnCannotBeOrderedWithoutItsBaseProduct()
    {
        var create = RenderCreate(isAddon: true);

        // An add-on whose base product does not exist shows the hint and keeps the submit button
        // disabled.
        Assert.Contains(L("BaseProductRequired"), create.Markup);
        Assert.True(create.Find("button.btn-primary[type=submit]").HasAttribute("disabled"));
        // The link loads the offer's prerequisites, whose names then appear in the markup.
        create.Find("a.fw-bolder").Click();
        create.WaitForAssertion(() => Assert.Contains("Microsoft 365 E3", create.Markup));
    }

    /// <summary>
    /// Builds the view model directly, with no HTTP call; its price and 1 to 300 range copy those
    /// in Offer, and status and offer type are given by name.
    /// </summary>
    private static SubscriptionViewModel Sub(string status = "Active", string offerType = "License", DateTime? cancellableUntil = null)
    {
        PriceViewModel Money(decimal value) => new() { Value = value, Currency = Currency.EUR };
        var price = new OfferPriceViewModel { TermDuration = TermDuration.P1Y, BillingFrequencies = [BillingFrequency.Monthly], CostPrice = Money(120), RevenuePrice = Money(144) };
        return new()
        {
            Id = SubscriptionId, CustomerId = CustomerId, ProviderInstanceId = InstanceId, Name = "Basic for sales", Status = SubscriptionStatus.FromName(status),
            TermDuration = TermDuration.P1Y, BillingFrequency = BillingFrequency.Monthly, Quantity = 25, OfferPrice = price, CancellationAllowedUntil = cancellableUntil,
            Offer = new OfferViewModel { Id = OfferId, Name = "Microsoft 365 Business Basic", OfferType = OfferType.FromName(offerType), MinQuantity = 1, MaxQuantity = 300, Prices = [price] },
        };
    }

    private IRenderedComponent<Manage> RenderManage(SubscriptionViewModel subscription = null)
    {
        // AuditLogs.View lets the Manage tests open the audit-log tab.
        SignInAs("Reseller", "Subscription.View", "Subscription.Manage", "AuditLogs.View");
        var manage = Render<Manage>(p => p.Add(x => x.Subscription, subscription ?? Sub()));
        // Waits for the offer name in the sticky panel before the form is used.
        manage.WaitForAssertion(() => Assert.Contains("Microsoft 365 Business Basic", manage.Find("#kt_sticky_subscription").TextContent));
        return manage;
    }

    [Fact]
    public void ASubscriptionOpenedFromTheListShowsOnTheCustomerPage()
    {
        // The list and the orders are empty, so the page shows only the customer before the
        // subscription is opened.
        SignInAs("Reseller", "Customer.View", "Subscription.View", "Subscription.Manage", "Order.View");
        Http.Answer(Get, $"/v1/Customers/{CustomerId}", new { id = CustomerId, companyName = "Adatum" });
        Http.Answer(Get, $"/v1/Customers/{CustomerId}/orders/active", Paged());
        Http.Answer(Get, Subscriptions, Paged());
        Http.Answer(Get, Subscription, Sub());
        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo($"/Customers/{CustomerId}/Subscriptions");
        var page = Render<Spa.Pages.Customers.Base>(p => p.Add(x => x.Id, CustomerId.ToString()));
        page.WaitForAssertion(() => Assert.Contains("Adatum", page.Markup));
        // The 50 ms delay keeps the subscription's answer pending while the page handles both the
        // new parameter and the location change.
        Http.Latency = TimeSpan.FromMilliseconds(50);

        // A link from the list: the router keeps the page and hands it the subscription's id before the page's own
        // LocationChanged handler renders it again.
        page.InvokeAsync(() =>
        {
            // Inside InvokeAsync the navigation and the parameter change run together on the
            // renderer's dispatcher; Wait blocks until both are done.
            navigation.NavigateTo($"/Customers/{CustomerId}/Subscriptions/{SubscriptionId}/Subscription");
            page.Render(p => p.Add(x => x.SubscriptionId, SubscriptionId.ToString()));
        }).Wait();

        page.WaitForAssertion(() => Assert.Contains("Microsoft 365 Business Basic", page.Find("#kt_sticky_subscription").TextContent));
    }

    [Fact]
    public void BackFromAnUpgradeTheSubscriptionPageShowsTheStoredQuantity()
    {
        SignInAs("Reseller", "Customer.View", "Subscription.View", "Subscription.Manage");
        Http.Answer(Get, $"/v1/Customers/{CustomerId}", new { id = CustomerId, companyName = "Adatum" });
        Http.Answer(Get, Subscription, Sub());
        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo($"/Customers/{CustomerId}/Subscriptions/{SubscriptionId}/Subscription");
        var page = Render<Spa.Pages.Customers.Base>(p => p.Add(x => x.Id, CustomerId.ToString()).Add(x => x.SubscriptionId, SubscriptionId.ToString()));
        // The first load shows the stored quantity of 25.
        page.WaitForAssertion(() => Assert.Equal("25", page.Find(Quantity).GetAttribute("value")));
        navigation.NavigateTo($"/Customers/{CustomerId}/Subscriptions/{SubscriptionId}/Upgrade");
        var upgraded = Sub();
        // Only the quantity changes, so 22 in the box proves the subscription was loaded again
        // rather than kept from the first visit.
        upgraded.Quantity = 22;
        Http.Answer(Get, Subscription, upgraded);

        // The router keeps the page and its parameters: only the location says that it is back on the subscription.
        navigation.NavigateTo($"/Customers/{CustomerId}/Subscriptions/{SubscriptionId}/Subscription");

        page.WaitForAssertion(() => Assert.Equal("22", page.Find(Quantity).GetAttribute("value")));
    }

    [Fact]
    public void ManageShowsTheSubscriptionSavesAChangedQuantityAndListsItsAuditLog()
    {
        var manage = RenderManage();
        // A 204 on the conflicts check means no conflict, so the update goes on to the confirm
        // dialog.
        Http.Answer(Get, $"/v1/Subscriptions/{SubscriptionId}/conflicts", NoContent);
        Http.Answer(HttpMethod.Patch, Subscription, new { });
        Http.Answer(Get, $"{Subscription}/audit-logs", Paged(new { auditLog = new { timestamp = "2025-01-02", operation = "UpdateSubscription", status = "Succeded", user = "Rui" } }));

        Assert.Equal("Basic for sales", manage.Find("input[name='Subscription.Name']").GetAttribute("value"));
        manage.Find(Quantity).Change("30");
        manage.Find("form").Submit();
        // Retries until exactly one confirm button labelled Submit is shown and clicks it; Single
        // throws if none or several match.
        manage.WaitForAssertion(() => manage.FindAll("button.swal2-confirm").Single(b => b.TextContent == L("Submit")).Click());

        // The PATCH body carries the new quantity 30 as a number.
        manage.WaitForAssertion(() => Assert.Equal(30, Sent(Subscription).GetProperty("quantity").GetInt32()));
        manage.WaitForAssertion(() => Assert.Contains(L("SubscriptionUpdated"), manage.Markup));
        // The second tab lists the audit log, where the UpdateSubscription operation is shown as
        // "Update Subscription".
        manage.FindAll("button.nav-link")[1].Click();
        manage.WaitForAssertion(() => Assert.Contains("Update Subscription", manage.Markup));
    }

    [Fact]
    public void ManageAsksToConfirmTheUpdateAgainOnceTheConflictIsGone()
    {
        var manage = RenderManage();
        var values = new { name = "Basic for sales", quantity = 25, nextBillingFrequency = "Monthly", autoRenewEnabled = false };
        // The provider's copy differs only in quantity, 30 against 25, so the conflict dialog must
        // show 30.
        Http.Answer(Get, $"/v1/Subscriptions/{SubscriptionId}/conflicts", new { portalSubscription = values, providerSubscription = values with { quantity = 30 } });
        manage.Find(Quantity).Change("30");
        manage.Find("form").Submit();
        manage.WaitForAssertion(() => Assert.Contains("30", manage.Find(".modal-body .row").TextContent));

        // With the conflict gone, a second submit must lead to exactly one Submit confirmation.
        Http.Answer(Get, $"/v1/Subscriptions/{SubscriptionId}/conflicts", NoContent);
        manage.Find("form").Submit();

        manage.WaitForAssertion(() => Assert.Single(manage.FindAll("button.swal2-confirm"), b => b.TextContent == L("Submit")));
    }

    [Theory]
    [InlineData("License", "Active", true)]
    [InlineData("License", "Suspended", false)]
    [InlineData("AzureReservation", "Active", false)]
    public void ManageLetsTheQuantityChangeOnlyOnAnActiveSubscriptionOfAnOfferThatAllowsIt(string offerType, string status, bool editable)
    {
        // The quantity box is editable only for the Active License row; a Suspended status or an
        // AzureReservation offer disables it.
        Assert.Equal(editable, !RenderManage(Sub(status, offerType)).Find(Quantity).HasAttribute("disabled"));
    }

    [Fact]
    public void ManageRefusesAQuantityAboveTheOffersMaximum()
    {
        var manage = RenderManage();

        manage.Find(Quantity).Change("301");
        manage.Find("form").Submit();

        // 301 is one above the offer's maximum of 300.
        Assert.Equal(Invalid(300), manage.Find(".validation-message").TextContent);
        // Validation fails before the conflicts check, so no request reaches the API.
        Assert.Empty(Http.To($"/v1/Subscriptions/{SubscriptionId}/conflicts"));
    }

    [Fact]
    public void CancellingTheResellerChangeDoesNotSubmitItsForm()
    {
        // The CSP role is signed in with no permissions.
        SignInAs("CSP");
        Http.Answer(Get, "/v1/Resellers/all", new[] { new { id = ContextId, companyName = "Fabrikam Solutions" } });
        Http.Answer(Get, $"/v1/Customers/{CustomerId}/direct-relationship/exists", true);
        var reseller = Render<UpdateAssociatedReseller>(p => p.Add(x => x.Subscription, Sub()));

        // WaitForElement retries until the edit link is rendered, after the reseller list and the
        // direct-relationship check have been answered.
        reseller.WaitForElement("a.btn-icon").Click();
        var cancel = reseller.Find("form button.btn-light");
        // In the browser a button without a type submits its form.
        Assert.Equal("button", cancel.GetAttribute("type"));
        cancel.Click();

        // Cancelling closes the edit form without sending anything.
        Assert.Empty(reseller.FindAll("form"));
    }

    [Theory]
    [InlineData("PONumber", "/po-number", "poNumber", "ErrorEditingPONumber", true)]
    [InlineData("InternalId", "/internal-id", "internalId", "ErrorEditingInternalIdentifier", false)]
    public void ALabelTheApiRefusesShowsTheErrorAndKeepsTheOldValue(string label, string path, string field, string error, bool errorBody)
    {
        var manage = RenderManage();
        // The PONumber case answers 400 with an error body; the InternalId case answers 502 with
        // none.
        if (errorBody) Http.Answer(HttpMethod.Patch, Subscription + path, new { CorrelationId = "c-9", Description = "Too long." }, HttpStatusCode.BadRequest);
        else Http.Answer(HttpMethod.Patch, Subscription + path, _ => new HttpResponseMessage(HttpStatusCode.BadGateway));
        // Looked up again on each use, matched by its localized title, so each step works on the
        // markup as it stands after the last render.
        IElement Box() => manage.FindAll(".flex-stack").Single(d => d.QuerySelector(".text-gray-800")?.TextContent == L(label));

        Box().QuerySelector("a.btn-icon").Click();
        Box().QuerySelector("input").Change("PO<1>");
        // As in the browser, Manage renders again while the label waits for the answer.
        Http.Latency = TimeSpan.FromMilliseconds(20);
        Box().QuerySelector("form").Submit();

        manage.WaitForAssertion(() => Assert.Contains(L(error), manage.Markup));
        // The value goes out exactly as typed, angle brackets included.
        Assert.Equal(["PO<1>"], Values(Sent(Subscription + path), field));
        // The correlation id is shown only when the refusal has an error body.
        Assert.Equal(errorBody, manage.Markup.Contains("c-9"));
        // The box still shows "-" rather than the refused value.
        Assert.Equal("-", Box().QuerySelector(".text-muted").TextContent);
    }

    private IRenderedComponent<Summary> RenderSummary(SubscriptionViewModel subscription)
    {
        SignInAs("Reseller", "Subscription.View", "Subscription.Manage");
        var money = new PriceViewModel { Value = 10, Currency = Currency.EUR };
        // Cost and revenue are the same 10 EUR, and the edit model is built from the same
        // subscription.
        var summary = Render<Summary>(p => p.Add(x => x.Subscription, subscription).Add(x => x.EditSubscription, SubscriptionBaseInfoViewModel.CreateNew(subscription))
            .Add(x => x.CostPrice, money).Add(x => x.RevenuePrice, money));
        // Returns once the actions menu has rendered.
        summary.WaitForAssertion(() => Assert.NotEmpty(summary.FindAll("button.dropdown-item")));
        return summary;
    }

    private void Act(IRenderedComponent<Summary> summary, string action, bool confirm = true)
    {
        // Single throws unless exactly one menu item carries the localized action name.
        summary.FindAll("button.dropdown-item").Single(b => b.TextContent == L(action)).Click();
        // Actions that ask for confirmation are finished with the danger button; Reactivate is
        // passed without one.
        if (confirm) summary.WaitForAssertion(() => summary.Find("button.btn-danger").Click());
    }

    [Theory]
    [InlineData("Active", "Suspend", true, "POST", "/suspend", "Pending")]
    [InlineData("Suspended", "Reactivate", false, "POST", "/reactivate", "Active")]
    [InlineData("Active", "Cancel", true, "DELETE", "", "Pending")]
    public void SubscriptionActionsSendTheirRequestAndShowTheNewStatus(string status, string action, bool confirm, string method, string path, string newStatus)
    {
        var summary = RenderSummary(Sub(status));
        // Cancel uses DELETE on the subscription path itself, hence the empty suffix.
        Http.Answer(new HttpMethod(method), Subscription + path, new { });

        Act(summary, action, confirm);

        // The badge shows the localized status that follows the action, Pending after Suspend or
        // Cancel and Active after Reactivate.
        summary.WaitForAssertion(() => Assert.Equal(L(newStatus), summary.Find("table .badge").TextContent));
        // Exactly one request with that method reaches the path.
        Assert.Single(Http.To(Subscription + path), r => r.Request.Method.Method == method);
    }

    [Fact]
    public void CancellingShowsTheCancellationWindowAndTheApisRefusal()
    {
        var until = new DateTime(2024, 3, 8, 0, 0, 0, DateTimeKind.Utc);
        var summary = RenderSummary(Sub(cancellableUntil: until));
        Http.Answer(HttpMethod.Delete, Subscription, new { CorrelationId = "c-7", Description = "Could only be cancelled until 8 Mar 2024." }, HttpStatusCode.BadRequest);

        // The dialog is left open so its hint can be read before the danger button is clicked.
        Act(summary, "Cancel", confirm: false);
        // The expected date is built in local time with the current culture, so the check holds in
        // any time zone only if the component formats it the same way.
        var date = until.ToLocalTime().ToString("d MMM yyyy HH:mm \"GMT\"zzz", System.Globalization.CultureInfo.CurrentCulture);
        Assert.Equal(L("CancelHintMessage").Replace("{date}", date), summary.Find(".modal-body p + p").TextContent);
        summary.Find("button.btn-danger").Click();

        summary.WaitForAssertion(() => Assert.Contains("Could only be cancelled until 8 Mar 2024.", summary.Markup));
        // The refusal shows both the Description and the correlation id.
        Assert.Contains("c-7", summary.Markup);
    }

    [Fact]
    public void AnOutdatedSubscriptionShowsItsConflictsAndCanBeSyncedFirst()
    {
        var summary = RenderSummary(Sub());
        var values = new { name = "Basic for sales", quantity = 25, nextBillingFrequency = "Monthly", autoRenewEnabled = false };
        // A 409 on DELETE carries both copies of the subscription, differing only in quantity.
        Http.Answer(HttpMethod.Delete, Subscription, new { portalSubscription = values, providerSubscription = values with { quantity = 30 } }, HttpStatusCode.Conflict);
        Http.Answer(HttpMethod.Put, Subscription + "/sync", new { });

        Act(summary, "Cancel");
        summary.WaitForAssertion(() => Assert.Contains("30", summary.Find(".modal-body .row").TextContent));
        // The first Sync button is in the conflict view; the second, in the modal footer, confirms
        // it.
        summary.FindAll("button.btn-primary").Single(b => b.TextContent.Trim() == L("Sync")).Click();
        summary.WaitForAssertion(() => summary.FindAll(".modal-footer button.btn-primary").Single(b => b.TextContent.Trim() == L("Sync")).Click());

        // Exactly one PUT to the sync path is sent.
        summary.WaitForAssertion(() => Assert.Single(Http.To(Subscription + "/sync")));
    }

    private IRenderedComponent<Upgrade> RenderUpgrade(string quantity)
    {
        SignInAs("Reseller", "Subscription.View");
        // One eligible transition, whose term and billing frequency are sent back with the
        // upgrade.
        Http.Answer(Get, $"{Subscription}/eligible-transitions", new[] { new { offerId = OfferId, offerName = "E3", quantity = 25, termDuration = "P1Y", billingFrequency = "Monthly" } });
        Http.Answer(Get, Offers, Offer());
        Http.Answer(Get, $"{Offers}/revenue-price", Price(33));
        Http.Answer(Get, $"{Subscription}/eligible-subscriptions", Array.Empty<object>());
        Http.Answer(Post, $"{Subscription}/upgrade", new { });
        var upgrade = Render<Upgrade>(p => p.Add(x => x.Subscription, Sub()));
        // Choosing the transition opens the form whose number box takes the new quantity.
        upgrade.WaitForAssertion(() => upgrade.Find(".div-hoverable").Click());
        upgrade.WaitForAssertion(() => upgrade.Find("form input[type=number]").Change(quantity));
        // The last submit button in the form sends it, and the modal's primary button confirms;
        // the caller waits for the resulting request.
        upgrade.FindAll("form button[type=submit]").Last().Click();
        upgrade.Find(".modal-footer button.btn-primary").Click();
        return upgrade;
    }

    [Fact]
    public void UpgradeSendsTheChosenOfferAndQuantity()
    {
        var upgrade = RenderUpgrade("10");

        upgrade.WaitForAssertion(() => Assert.Equal([$"{OfferId}", "10", "P1Y", "Monthly"],
            Values(Sent($"{Subscription}/upgrade"), "offerId", "quantity", "termDuration", "billingFrequency")));
        upgrade.WaitForAssertion(() => Assert.Contains(L("SubscriptionUpgraded"), upgrade.Markup));
    }

    [Fact]
    public void MigrateSendsTheChosenOfferAndTerm()
    {
        SignInAs("Reseller", "Subscription.Manage");
        Guid basic = Guid.NewGuid(), standard = Guid.NewGuid();
        // Two entries share the standard offer with different terms, so the test must pick both
        // the offer and the term; names are the ids' text.
        Http.Answer(Get, $"{Subscription}/Migrate/eligible-offers", new[] { (basic, "P1M"), (standard, "P1M"), (standard, "P1Y") }
            .Select(m => new { offerId = m.Item1, offerName = $"{m.Item1}", termDuration = m.Item2, billingFrequency = "Monthly", quantity = 25 }));
        Http.Answer(Post, $"{Subscription}/Migrate", new { });
        // A LicenseLegacy subscription is the one migrated; the posted quantity 25 comes from it.
        var migrate = Render<Microsoft.RazorClassLibrary.Partials.Subscriptions.Migrate>(p => p.Add(x => x.Subscription, Sub("Active", "LicenseLegacy")));

        migrate.WaitForAssertion(() => migrate.Find("#migration-offer").Change($"{standard}"));
        migrate.Find("#migration-term").Change("P1Y");
        migrate.Find("button.btn-primary").Click();

        migrate.WaitForAssertion(() => migrate.Find(".alert-success"));
        // Choosing standard and then P1Y selects the third eligible entry.
        Assert.Equal([$"{standard}", "P1Y", "25"], Values(Sent($"{Subscription}/Migrate"), "offerId", "termDuration", "quantity"));
    }

    private IRenderedComponent<SyncSubscriptionToConnection> RenderSync(bool offerSupported)
    {
        // Grants the connector mapping permissions along with customer, order and offer viewing.
        SignInAs("Reseller", "ConnectorConnections.View", "ConnectorConnectionSubscription.Map", "ConnectorConnectionsOffer.Map", "ConnectorConnectionCustomer.Map", "Customer.View", "Order.View", "Offer.View");
        Http.Answer(Get, "/v1/Connectors/Connections", new[] { new { id = ConnectionId, alias = "Contoso Autotask", connectorName = "Autotask" } });
        Http.Answer(Get, $"/v1/Customers/{CustomerId}", new { id = CustomerId });
        // The order's offer id leads to the offer and to the eligibility check on the chosen
        // connection.
        Http.Answer(Get, $"/v1/Orders/{OrderId}", new { offerId = OfferId, providerInstanceId = InstanceId, segment = "Commercial", termDuration = "P1Y", billingFrequency = "Monthly" });
        Http.Answer(Get, Offers, Offer());
        // The eligibility answer decides whether the mapping steps are offered at all.
        Http.Answer(Get, $"{Connection}/Offers/{OfferId}/Eligibility", offerSupported);
        // The customer's mapping on the connection is answered with 204.
        Http.Answer(Get, $"{Connection}/Customers/{CustomerId}", NoContent);
        Http.Answer(Get, $"{Connection}/Offers/{OfferId}", new { offerId = OfferId, connectionOfferId = "2002", connectionOfferName = "M365 Standard" });
        var sync = Render<SyncSubscriptionToConnection>(p => p.Add(x => x.CustomerId, $"{CustomerId}").Add(x => x.OrderId, $"{OrderId}"));
        // Choosing the connection starts the checks for that connection.
        sync.WaitForAssertion(() => sync.Find("#connection").Change($"{ConnectionId}"));
        return sync;
    }

    private static void Pick(IRenderedComponent<SyncSubscriptionToConnection> sync, string input, string option)
    {
        // Typing starts the search whose suggestions come back as dropdown items.
        sync.Find(input).Input("Adatum");
        // Gives the suggestion three seconds to appear and clicks the first item whose text starts
        // with the option.
        sync.WaitForAssertion(() => sync.FindAll("button.dropdown-item").Single(b => b.TextContent.StartsWith(option)).Click(), TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void SyncToConnectionMapsTheCustomerAndTheOrdersSubscription()
    {
        var sync = RenderSync(offerSupported: true);
        Http.Answer(Get, $"{Connection}/Customers/Possible", new[] { new { connectionCompanyId = "1001", connectionCompanyName = "Adatum Corp." } });
        Http.Answer(Get, $"{Connection}/Orders/{OrderId}/PossibleContracts", new[] { new { contractConnectionId = "3001", contractName = "Adatum - M365" } });
        Http.Answer(Post, $"{Connection}/Customers", NoContent);
        Http.Answer(Post, $"{Connection}/Orders/{OrderId}/SubscriptionMapping", NoContent);

        Pick(sync, "#customer-company-input", "Adatum Corp.");
        Pick(sync, "#contract-input", "Adatum - M365");
        sync.FindAll("button.btn-primary").Single(b => b.TextContent.Trim() == L("ConfirmSync")).Click();

        // The mapping posts the contract id chosen from the possible contracts.
        sync.WaitForAssertion(() => Assert.Equal(["3001"], Values(Sent($"{Connection}/Orders/{OrderId}/SubscriptionMapping"), "connectionContractId")));
        // The customer mapping posts the company id chosen from the possible companies.
        Assert.Equal(["1001"], Values(Sent($"{Connection}/Customers"), "connectionCompanyId"));
    }

    [Fact]
    public void SyncToConnectionRefusesAnOfferTheConnectionDoesNotSupport()
    {
        var sync = RenderSync(offerSupported: false);

        // An unsupported offer shows the message and never shows the customer picker.
        sync.WaitForAssertion(() => Assert.Contains(L("SelectedOfferIsNotSupportedOnConnectionChooseAnother"), sync.Markup));
        Assert.Empty(sync.FindAll("#customer-company-input"));
    }
}
