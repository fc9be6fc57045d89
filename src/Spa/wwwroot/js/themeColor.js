// Sets the portal's primary colour from its branding.
export function InitializeThemeColor(color) {
    if (!color || !/^#[0-9a-fA-F]{6}$/.test(color)) {
        return;
    }
    var rgb = [1, 3, 5].map(function (i) { return parseInt(color.substr(i, 2), 16); }).join(", ");
    var style = document.getElementById("theme-color") || document.head.appendChild(document.createElement("style"));
    style.id = "theme-color";
    style.textContent = ":root { --bs-primary: " + color + "; --bs-primary-rgb: " + rgb + "; --bs-link-color: " + color +
        "; --bs-link-color-rgb: " + rgb + "; }\n.btn-primary { --bs-btn-bg: " + color + "; --bs-btn-border-color: " + color +
        "; --bs-btn-hover-bg: " + color + "; --bs-btn-hover-border-color: " + color + "; --bs-btn-active-bg: " + color + "; }";
}
