// Stands in for the theme's menu script (Metronic's KTMenu), which can't be had: a click on an element marked
// data-kt-menu-trigger opens the menu that follows it (app.css shows it while the trigger has "show"), under the
// trigger's right edge; a click on one of the menu's links or buttons, or anywhere outside the menu, closes it.
document.addEventListener("click", function (e) {
    var trigger = e.target.closest("[data-kt-menu-trigger]");
    if (e.target.closest("[data-kt-menu-trigger].show + *") && !e.target.closest("a, button")) {
        return;
    }
    document.querySelectorAll("[data-kt-menu-trigger].show").forEach(function (open) {
        if (open !== trigger) open.classList.remove("show");
    });
    if (!trigger || !trigger.classList.toggle("show")) {
        return;
    }
    var menu = trigger.nextElementSibling;
    if (menu && getComputedStyle(menu).position === "absolute") {
        menu.style.top = menu.style.left = "0px";
        var t = trigger.getBoundingClientRect(), m = menu.getBoundingClientRect();
        menu.style.top = (t.bottom - m.top) + "px";
        menu.style.left = (t.right - m.right) + "px";
    }
});
