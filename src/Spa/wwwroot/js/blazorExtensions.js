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
    }
};
