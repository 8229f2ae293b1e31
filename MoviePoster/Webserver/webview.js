// The web display: shows a poster and applies the commands its WebView queues, polled from events.json.
function $(id) { return document.getElementById(id); }
var current = {};
function setImg(id, src) {
    var img = $(id);
    if (!img) return;
    img.onerror = function () { img.style.visibility = 'hidden'; };
    img.onload = function () { img.style.visibility = ''; };
    if (src) img.src = src; else img.style.visibility = 'hidden';
}
function setText(id, text) { if ($(id)) $(id).textContent = text == null ? '' : text; }
// WPF writes colours as #AARRGGBB, CSS reads #RRGGBBAA
function cssColor(c) { return /^#[0-9a-f]{8}$/i.test(c) ? '#' + c.substring(3) + c.substring(1, 3) : c; }
function setFont(cls, font, color) {
    var els = document.querySelectorAll(cls);
    for (var i = 0; i < els.length; i++) { els[i].style.fontFamily = font; els[i].style.color = cssColor(color); }
}
function setTaglineFont(font, color) { setFont('.tagline', font, color); }
function setClockFont(font, color) { setFont('.clock', font, color); }
function setTimeTextFont(font, color) { setFont('.timetext', font, color); }
function setRotation(angle) {
    var s = $('screen').style, quarter = (angle / 90) % 2 != 0;
    s.width = quarter ? '100vh' : '100vw';
    s.height = quarter ? '100vw' : '100vh';
    s.transform = 'translate(-50%, -50%) rotate(' + angle + 'deg)';
}
function setWidth(w) { if (w != 'auto') $('screen').style.width = w + 'px'; }
function setHeight(h) { if (h != 'auto') $('screen').style.height = h + 'px'; }
function hideMedia() {
    $('motion').pause(); $('motion').hidden = true;
    $('page').hidden = true; $('page').src = 'about:blank';
}
function playTrailer(url) {
    var v = $('trailer');
    if (!url) return;
    v.src = url; v.hidden = false; v.play();
}
function showPoster(p) {
    current = p;
    hideMedia();
    setImg('poster', p.poster); setImg('background', p.background); setImg('header', p.headerIMG);
    setImg('banner', p.banner); setImg('logo', p.logo);
    setImg('resolution', p.resolutionIMG); setImg('audio', p.audioIMG); setImg('aspect', p.aspectIMG);
    setImg('mpaa', p.mpaaIMG); setImg('studio', p.studioIMG);
    setText('title', p.title); setText('tagline', p.tagline); setText('rtcritic', p.RTcriticRating);
    setText('star', p.TmdbVoteAverage ? (p.TmdbVoteAverage / 2).toFixed(1) + ' / 5' : '');
}
var timer;
function message(text) {
    setText('message', text); $('message').hidden = false;
    clearTimeout(timer);
    timer = setTimeout(function () { $('message').hidden = true; }, 10000);
}
var commands = {
    UpdatePoster: function (a) { showPoster(JSON.parse(a)); },
    SetRotation: function (a) { setRotation(+a); },
    ShowMotionPoster: function (a) { var m = $('motion'); m.src = JSON.parse(a).motionPosterPath; m.hidden = false; m.play(); },
    SetDim: function (a) { var v = parseFloat(a.replace(',', '.')) || 0; $('dim').style.opacity = v > 1 ? v / 100 : v; },
    clearShowTimes: function () { $('showlist').innerHTML = ''; $('showtimes').hidden = true; },
    displayShowTimes: function (a) {
        var list = JSON.parse(a).showtimes, box = $('showlist');
        box.innerHTML = '';
        for (var i = 0; i < list.length; i++) {
            var row = document.createElement('div'), logo = document.createElement('img'), mpaa = document.createElement('img'), text = document.createElement('div');
            row.className = 'showtime';
            if (list[i].backgroundImage) row.style.backgroundImage = 'url("' + list[i].backgroundImage + '")';
            logo.src = list[i].logo || 'transparent.png';
            mpaa.src = list[i].mpaaImage || 'transparent.png';
            text.textContent = list[i].ShowtimeText;
            row.appendChild(logo); row.appendChild(mpaa); row.appendChild(text);
            box.appendChild(row);
        }
        // more than 3 come twice, to scroll round without a gap
        box.className = list.length > 3 ? 'scroll' : '';
        $('showtimes').hidden = list.length == 0;
    },
    ShowTrailer: function (a) { playTrailer(/^https?:/.test(a) ? a : current.trailerURL); },
    ShowTrailerForCurrent: function () { playTrailer(current.trailerURL); },
    updateLoadingStatus: function (a) { $('loading').hidden = a != 'True'; },
    updateDownloadStatus: function (a) { $('downloading').hidden = a != 'True'; },
    UpdateRegistrationStatus: function (a) { setText('rtext', a); },
    UpdateStatusMessage: function (a) { setText('statusmessage', a); $('statusmessage').hidden = !a; },
    ShowUpdateMessage: function (a) { message('Update available: ' + a); },
    ShowMessageBox: message,
    UpdateTime: function (a) {
        var t = JSON.parse(a);
        if (t.Progress > 0) { $('progress').style.width = t.Progress + '%'; setText('starttime', t.StartTime); setText('finishtime', t.FinishTime); }
        if (!t.Show) { $('progress').style.width = '0'; setText('starttime', ''); setText('finishtime', ''); }
        $('time').style.visibility = t.Show ? 'visible' : 'hidden';
    },
    Show: function () { document.body.style.visibility = 'visible'; },
    ShowWebPage: function (a) { $('page').src = a; $('page').hidden = false; },
    UpdateConnectionStatusJSON: function (a) {
        var s = JSON.parse(a);
        setImg('connection', s.iconWebPath);
        $('connection').style.opacity = s.isConnected ? 1 : 0.3;
    }
};
// events.json answers the queued commands, each "Name(argument)", joined with '|'
function run(text) {
    var parts = text.split('|'), list = [], i;
    // a '|' inside a title or tagline does not start a command
    for (i = 0; i < parts.length; i++) {
        var m = /^(\w+)\(/.exec(parts[i]);
        if ((m && commands[m[1]]) || list.length == 0) list.push(parts[i]);
        else if (parts[i]) list[list.length - 1] += '|' + parts[i];
    }
    for (i = 0; i < list.length; i++) {
        var c = list[i], open = c.indexOf('('), name = c.substring(0, open);
        if (open < 1 || !commands[name]) continue;
        try { commands[name](c.substring(open + 1, c.lastIndexOf(')'))); } catch (e) { console.log(name + ': ' + e); }
    }
}
function poll() {
    var r = new XMLHttpRequest();
    r.open('GET', 'events.json?x(' + document.body.getAttribute('data-display') + ')');
    r.onload = function () { run(r.responseText); setTimeout(poll, 1000); };
    r.onerror = function () { setTimeout(poll, 5000); };
    r.send();
}
document.addEventListener('DOMContentLoaded', function () {
    var imgs = document.querySelectorAll('img[data-src]'), texts = document.querySelectorAll('.field'), i;
    for (i = 0; i < imgs.length; i++) setImg(imgs[i].id, /^\{/.test(imgs[i].getAttribute('data-src')) ? '' : imgs[i].getAttribute('data-src'));
    // fields the page handler could not fill keep their {placeholder}
    for (i = 0; i < texts.length; i++) if (/^\{\w+\}$/.test(texts[i].textContent)) texts[i].textContent = '';
    current.trailerURL = /^\{/.test(document.body.getAttribute('data-trailer')) ? '' : document.body.getAttribute('data-trailer');
    var star = parseFloat(($('star').textContent || '').replace(',', '.'));
    setText('star', star ? star.toFixed(1) + ' / 5' : '');
    $('trailer').onended = function () { this.hidden = true; };
    poll();
});
