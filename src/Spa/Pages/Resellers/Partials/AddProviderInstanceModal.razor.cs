/*
 * Renders a centred modal that lists the provider instances a reseller can add, building the
 * Blazor render tree by hand. The modal is always emitted, and Show only toggles a hiding class on
 * the outer container. The body shows a spinner while isLoading is set, an info notice when
 * providerInstances is empty, and otherwise one link per instance. Each link leads to the
 * reseller's add-instance page for that instance. The Cancel button raises OnClosed, leaving the
 * parent to react.
 */
using BaseRazorClassLibrary.Enums;
using BaseRazorClassLibrary.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Spa.Pages.Resellers.Partials;

public partial class AddProviderInstanceModal
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The four wrappers opened here stay open until the five closes at the end of the method,
        // so they enclose everything in between.
        OpenDiv(builder, 0, $"swal2-container swal2-center swal2-backdrop-show {(Show ? string.Empty : "d-none")}");
        OpenDiv(builder, 2, "modal d-block");
        OpenDiv(builder, 4, "modal-dialog grid-center modal-dialog-centered");
        OpenDiv(builder, 6, "modal-content w-800px");

        // OpenDiv takes two sequence numbers, so consecutive calls step by two, for example 8 then
        // 10.
        OpenDiv(builder, 8, "modal-header pb-0 border-0 justify-content-center pt-8");
        OpenDiv(builder, 10, "text-center");
        builder.OpenElement(12, "h1");
        builder.AddAttribute(13, "class", "mb-3 fs-2");
        builder.AddContent(14, localizer["ProviderInstances"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The scroll-y class is only added when at least one instance exists, so an empty or
        // loading list does not get a scroll area.
        OpenDiv(builder, 16, $"modal-body {(providerInstances.Count > 0 ? "scroll-y" : "")} pt-4 pb-14 ps-18 pe-18");

        OpenDiv(builder, 18, "text-center mb-4");
        OpenDiv(builder, 20, "text-muted fw-bold fs-6 mb-8");
        builder.AddContent(22, localizer["SelectProviderInstance"].Value);
        builder.AddContent(23, ":");
        builder.CloseElement();
        builder.CloseElement();

        OpenDiv(builder, 25, "mb-8");
        OpenDiv(builder, 27, $"mh-450px w-500px mb-12 {(providerInstances.Count > 0 ? "scroll-y" : "")}");

        // Loading is checked before the count, so the "no instances" notice cannot show while data
        // is still being fetched.
        if (isLoading)
        {
            OpenDiv(builder, 29, "d-flex justify-content-center mh-450px");
            builder.OpenComponent<LoadingSpinner>(31);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (providerInstances.Count == 0)
        {
            builder.OpenComponent<Notice>(32);
            builder.AddComponentParameter(33, "Type", NoticeType.Info);
            // ChildContent is supplied as a RenderFragment attribute so the Notice renders the
            // localized message inside itself.
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
                content.AddContent(35, localizer["NoProviderInstancesAvailable"].Value)));
            builder.CloseComponent();
        }
        else
        {
            // Every item reuses the same sequence numbers 36 to 60 and has no key, so Blazor diffs
            // list items by their position.
            foreach (var providerInstance in providerInstances)
            {
                builder.OpenElement(36, "a");
                // Each entry is a plain link, so choosing an instance navigates to the add page
                // instead of raising an event.
                builder.AddAttribute(37, "href", $"/Resellers/{Reseller.Id}/AddProviderInstance/{providerInstance.Id}");
                builder.AddAttribute(38, "class", "d-flex flex-stack py-5 border-bottom border-gray-300 border-bottom-dashed div-hoverable");

                OpenDiv(builder, 39, "d-flex align-items-center mx-2");

                OpenDiv(builder, 41, "symbol symbol-35px");
                builder.OpenElement(43, "img");
                builder.AddAttribute(44, "src", providerInstance.ImageUrl);
                builder.AddAttribute(45, "alt", "image");
                builder.CloseElement();
                builder.CloseElement();

                OpenDiv(builder, 47, "ms-6");
                OpenDiv(builder, 49, "d-flex align-items-center fs-5 fw-bolder text-dark");
                builder.OpenElement(51, "span");
                builder.AddAttribute(52, "class", "text-gray-800");
                builder.AddContent(53, providerInstance.Alias);
                builder.CloseElement();
                builder.CloseElement();

                OpenDiv(builder, 55, "fw-bold text-muted");
                builder.AddContent(57, providerInstance.Provider.Name);
                builder.AddContent(58, " (");
                builder.AddContent(59, providerInstance.InstanceProviderId);
                builder.AddContent(60, ")");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                // Closes the name block, the row wrapper and the link, in that order.
                builder.CloseElement();
            }
        }

        // Closes the list container and its wrapper. The action buttons that follow stay inside
        // the modal body.
        builder.CloseElement();
        builder.CloseElement();

        OpenDiv(builder, 62, "mt-4 swal2-actions justify-content-center");
        builder.OpenElement(64, "button");
        // The lambda forwards the click to OnClosed.
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClosed.InvokeAsync()));
        builder.AddAttribute(66, "type", "button");
        builder.AddAttribute(67, "class", "swal2-confirm btn btn-secondary");
        builder.AddContent(68, localizer["Cancel"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Closes the body, content, dialog, modal and backdrop containers opened first.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Opens a div and sets its class. The caller must close it, and the next call must start two
    /// sequence numbers later.
    /// </summary>
    private static void OpenDiv(RenderTreeBuilder builder, int sequence, string cssClass)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", cssClass);
    }
}
