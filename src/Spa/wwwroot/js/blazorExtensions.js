// The portal's own JavaScript, called from .NET by these names.
window.blazorExtensions = {
    setCookie: function (name, value, days) {
        var expires = "";
        if (days) {
            var date = new Date();
            date.setTime(date.getTime() + days * 24 * 60 * 60 * 1000);
            expires = "; expires=" + date.toUTCString();
        }
        document.cookie = name + "=" + encodeURIComponent(value || "") + expires + "; path=/; SameSite=Lax";
    },
    getCookie: function (name) {
        var prefix = name + "=";
        var match = document.cookie.split(";").map(function (c) { return c.trim(); })
            .find(function (c) { return c.indexOf(prefix) === 0; });
        return match ? decodeURIComponent(match.substring(prefix.length)) : null;
    },
    deleteCookie: function (name) {
        document.cookie = name + "=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/; SameSite=Lax";
    },
    // Adds a snippet (script tags or plain script) to the page so that its scripts run.
    injectScript: function (content) {
        var template = document.createElement("template");
        template.innerHTML = content.indexOf("<") === -1 ? "<script>" + content + "</script>" : content;
        Array.from(template.content.childNodes).forEach(function (node) {
            if (node.tagName === "SCRIPT") {
                var script = document.createElement("script");
                Array.from(node.attributes).forEach(function (a) { script.setAttribute(a.name, a.value); });
                script.text = node.text;
                document.body.appendChild(script);
            } else {
                document.body.appendChild(node);
            }
        });
    },
    getLocalStorageKeys: function () {
        return Object.keys(localStorage);
    },
    // Shows a <select> (InputSelect2, InputSelect2Multiple) with Select2; a choice calls the static
    // [JSInvokable] method options.selectFunctionName of options.assembly with the value, a removal
    // (multiple selects) options.unselectFunctionName.
    initInputSelect2: function (element, options) {
        if (!element || !window.jQuery || !jQuery.fn.select2) {
            return;
        }
        var $select = jQuery(element);
        $select.select2({
            placeholder: options.placeholder || undefined,
            closeOnSelect: !options.multiple,
            width: "100%"
        });
        if (options.initialValues && options.initialValues.length > 0) {
            $select.val(options.multiple ? options.initialValues : options.initialValues[0]).trigger("change.select2");
        }
        $select.off(".blazorSelect2");
        if (options.multiple) {
            $select.on("select2:select.blazorSelect2", function (e) {
                if (options.selectFunctionName) {
                    DotNet.invokeMethodAsync(options.assembly, options.selectFunctionName, e.params.data.id);
                }
            });
            $select.on("select2:unselect.blazorSelect2", function (e) {
                if (options.unselectFunctionName) {
                    DotNet.invokeMethodAsync(options.assembly, options.unselectFunctionName, e.params.data.id);
                }
            });
        } else {
            $select.on("change.blazorSelect2", function () {
                if (options.selectFunctionName) {
                    DotNet.invokeMethodAsync(options.assembly, options.selectFunctionName, $select.val());
                }
            });
        }
    }
};

// Saves a file streamed from .NET (DotNetStreamReference) under the given name.
window.triggerFileDownloadWithRename = async function (fileName, streamRef) {
    var buffer = await streamRef.arrayBuffer();
    var url = URL.createObjectURL(new Blob([buffer]));
    var anchor = document.createElement("a");
    anchor.href = url;
    anchor.download = fileName || "";
    document.body.appendChild(anchor);
    anchor.click();
    anchor.remove();
    URL.revokeObjectURL(url);
};

// Shows the multiple selects marked data-control="select2" (the audit logs' operations filter) with Select2,
// emptied; choosing an option calls the static [JSInvokable] method selectFunctionName of the Spa assembly
// with its value, removing one calls unselectFunctionName.
window.initSelect2 = function (selectFunctionName, unselectFunctionName) {
    if (!window.jQuery || !jQuery.fn.select2) {
        return;
    }
    document.querySelectorAll('select[data-control="select2"][multiple]').forEach(function (element) {
        var $select = jQuery(element);
        if ($select.hasClass("select2-hidden-accessible")) {
            $select.select2("destroy");
        }
        $select.val(null);
        $select.select2({
            placeholder: element.getAttribute("data-placeholder") || undefined,
            allowClear: element.getAttribute("data-allow-clear") === "true",
            closeOnSelect: element.getAttribute("data-close-on-select") !== "false",
            width: "100%"
        });
        $select.off(".initSelect2");
        $select.on("select2:select.initSelect2", function (e) {
            DotNet.invokeMethodAsync("Spa", selectFunctionName, e.params.data.id);
        });
        $select.on("select2:unselect.initSelect2", function (e) {
            DotNet.invokeMethodAsync("Spa", unselectFunctionName, e.params.data.id);
        });
    });
};

// The audit logs' date range field (#kt_daterangepicker_4): "YYYY-MM-DD - YYYY-MM-DD" typed in it is sent to the
// static [JSInvokable] method SetRange of the Spa assembly; ResetDateRange empties it.
(function () {
    var dateRangeFieldId = "kt_daterangepicker_4";

    document.addEventListener("change", function (e) {
        if (!e.target || e.target.id !== dateRangeFieldId) {
            return;
        }
        var dates = (e.target.value || "").match(/\d{4}-\d{2}-\d{2}/g);
        if (!dates || dates.length === 0) {
            return;
        }
        var start = new Date(dates[0] + "T00:00:00");
        var end = new Date((dates[1] || dates[0]) + "T23:59:59");
        if (isNaN(start) || isNaN(end)) {
            return;
        }
        DotNet.invokeMethodAsync("Spa", "SetRange", start.toISOString(), end.toISOString());
    });

    window.ResetDateRange = function () {
        var field = document.getElementById(dateRangeFieldId);
        if (field) {
            field.value = "";
            field.placeholder = field.placeholder || "YYYY-MM-DD - YYYY-MM-DD";
        }
    };

    // The audit logs page asks for initSelect2 only when its filters are reset; its operations select is set up
    // here when it appears.
    new MutationObserver(function () {
        var select = document.querySelector('#kt_select2_multiple select[data-control="select2"]');
        if (select && !select.classList.contains("select2-hidden-accessible")) {
            window.initSelect2("AddSelectedValue", "RemoveSelectedValue");
        }
    }).observe(document.documentElement, { childList: true, subtree: true });
})();

// The subscription's associated-reseller select (#kt_select2): its value is sent to the static [JSInvokable]
// method UpdateSelectedValue of the Spa assembly.
document.addEventListener("change", function (e) {
    if (e.target && e.target.matches && e.target.matches("#kt_select2 select")) {
        DotNet.invokeMethodAsync("Spa", "UpdateSelectedValue", e.target.value);
    }
});

// Stand-in for the Power BI embedding (the Power BI service can't be reached here): shows, in the report's container,
// which report and embed data the page handed over.
window.InitializePowerBIReport = function (containerSelector, embedToken, embedUrl, reportId, datasetId, shouldDisplayTabs) {
    var container = document.querySelector(containerSelector);
    if (!container) {
        return;
    }
    var rows = [["Report", reportId], ["Dataset", datasetId], ["Embed URL", embedUrl], ["Embed token", embedToken],
        ["Page tabs", shouldDisplayTabs ? "shown" : "hidden"]];
    container.innerHTML = "";
    var box = document.createElement("div");
    box.className = "p-8";
    box.setAttribute("data-powerbi-stand-in", "");
    var title = document.createElement("h3");
    title.textContent = "Power BI report (stand-in: the embedding service is not reachable)";
    box.appendChild(title);
    var list = document.createElement("dl");
    list.className = "row mt-4";
    rows.forEach(function (row) {
        var term = document.createElement("dt");
        term.className = "col-sm-2";
        term.textContent = row[0];
        var value = document.createElement("dd");
        value.className = "col-sm-10 text-break font-monospace";
        value.textContent = row[1] == null ? "" : String(row[1]);
        list.appendChild(term);
        list.appendChild(value);
    });
    box.appendChild(list);
    container.appendChild(box);
};
