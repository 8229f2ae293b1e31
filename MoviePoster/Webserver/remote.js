// Shared by the remote pages: sends the ?key(args) commands, loads the lazy images, shows ratings.
function $(id) { return document.getElementById(id); }
function cmd(c, then) {
    var r = new XMLHttpRequest();
    r.open('GET', 'ping.html?' + c);
    if (then) r.onload = then;
    r.send();
}
function reload() { location.reload(); }
// paths and names the handlers read back with only %5C and %20 decoded
function arg(s) { return String(s).replace(/\\/g, '%5C').replace(/ /g, '%20'); }
function go(page, value) { location.href = page + '?x(' + value + ')'; }
function toggle(sel) { cmd(sel.value == 'on' ? sel.getAttribute('data-on') : sel.getAttribute('data-off')); }
function setValue(key, input) { cmd(key + '(' + input.value + ')'); }
// clicks on an element matching selector call fn(li, element)
function onItem(selector, fn) {
    document.addEventListener('click', function (e) {
        var a = e.target.closest(selector);
        if (a) { e.preventDefault(); fn(a.closest('li') || a, a); }
    });
}
// checkboxes of a class send on(id) when checked, off(id) when cleared
function onCheck(cls, on, off) {
    document.addEventListener('change', function (e) {
        var b = e.target;
        if (b.type == 'checkbox' && b.classList.contains(cls) && b.id) cmd((b.checked ? on : off) + '(' + arg(b.id) + ')');
    });
}
document.addEventListener('DOMContentLoaded', function () {
    var i, imgs = document.querySelectorAll('img.lazy');
    for (i = 0; i < imgs.length; i++) {
        if (imgs[i].getAttribute('data-original')) imgs[i].src = imgs[i].getAttribute('data-original');
    }
    var rates = document.querySelectorAll('.rateit');
    for (i = 0; i < rates.length; i++) {
        var v = Math.round(parseFloat((rates[i].getAttribute('data-rateit-value') || '0').replace(',', '.')) || 0);
        rates[i].textContent = new Array(Math.max(0, Math.min(5, v)) + 1).join('\u2605');
    }
});
