/*
 * Blazor modal that compares a portal subscription with a provider subscription and lists where
 * they differ. Setting ConflictingSubscriptions serializes both sides to JSON, diffs them through
 * AuditLogHelper and stores the flattened result for rendering. The sync and close actions only
 * raise callbacks, so the parent component decides what happens next.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Shared;
using BaseRazorClassLibrary.Shared.Layouts;
using BaseRazorClassLibrary.Shared.ResourceFiles;
using BaseRazorClassLibrary.ViewModels.Subscriptions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spa.Helpers;
using Spa.Models;
using System.Text.Json;

namespace Spa.Pages.Customers.Partials.Subscriptions
{
    [Layout(typeof(PrivateLayout))]
    public partial class SubscriptionConflictModal : ComponentBase
    {
        /// <summary>
        /// Rebuilt on every assignment of ConflictingSubscriptions and assigned nowhere else.
        /// </summary>
        private IList<AuditLogChange> subscriptionConflicts { get; set; }

        /// <summary>
        /// Only forwards to the parent through OnSyncRequested; the modal does no syncing itself.
        /// </summary>
        private async Task SyncSubscription()
        {
            await OnSyncRequested.InvokeAsync();
        }

        private async Task CloseModal()
        {
            await OnClosed.InvokeAsync();
        }

        private ConflictingSubscriptionsViewModel conflictingSubscriptions;

        [Parameter]
        public ConflictingSubscriptionsViewModel ConflictingSubscriptions
        {
            get
            {
                return conflictingSubscriptions;
            }
            // Blazor calls this setter whenever the parent passes the parameter, so the diff is
            // recomputed on each parent render.
            set
            {
                conflictingSubscriptions = value;

                // Convert to JObject
                string portalSubscriptionJson = System.Text.Json.JsonSerializer.Serialize(value.PortalSubscription);
                // Both sides are serialized with System.Text.Json and then parsed with Newtonsoft,
                // because CalculateChanges takes JObject inputs.
                string providerSubscriptionJson = System.Text.Json.JsonSerializer.Serialize(value.ProviderSubscription);

                // Calculate the difference between the two subscriptions
                var portalSubscriptionObject = JsonConvert.DeserializeObject<JObject>(portalSubscriptionJson);
                var providerSubscriptionObject = JsonConvert.DeserializeObject<JObject>(providerSubscriptionJson);

                // An AuditLogObject result is flattened to its Children, one entry per differing
                // property; any other result is wrapped as a single-item list.
                AuditLogChange subscriptionChanges = AuditLogHelper.CalculateChanges(portalSubscriptionObject, providerSubscriptionObject);

                // Convert to a list using "children"
                if (subscriptionChanges is AuditLogObject subscriptionChange)
                    subscriptionConflicts = subscriptionChange.Children;
                else
                    subscriptionConflicts = new List<AuditLogChange>() { subscriptionChanges };
            }
        }

        [Parameter]
        public EventCallback OnClosed { get; set; }

        [Parameter]
        public EventCallback OnSyncRequested { get; set; }

        [Inject]
        private IStringLocalizer<Resources> localizer { get; set; }
    }
}
