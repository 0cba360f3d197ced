/*
 * ml.Discussions: client script of the Syvivik.Discussions server control.
 * Embedded as the web resource "Syvivik._scripts.Discussions.js" and registered in OnPreRender, so it loads
 * before the startup scripts that call it. Every id, class and query key it uses is written by the server code:
 * SmartMenu.cs (menu rows and overlays), Discussions.DiscussionAndAddNew.cs (posts, poll editor),
 * Discussions.StandardForumMenu.cs (Standard list), Discussions.SmartMenuAndReply.cs (reply form),
 * Discussions.PollsAndLifecycle.cs aj_HandleAjaxRequest (ajax keys).
 * Plain ES5, no libraries.
 */
var ml = ml || {};

ml.Discussions = (function () {
    var settings = {};     // opts per ClientBaseID, from initialize
    var collapsed = {};    // Smart menu category row id -> true while collapsed
    var overlay = null;    // the open floating menu: { el: div, anchor: element }
    var replyHome = {};    // where div#{base}divReplyPost was before it was first moved
    var pollCount = 0;

    function byId(id) { return document.getElementById(id); }

    function opts(base) {
        return settings[base] || { QueryStringPrefix: "ml-d-" };
    }

    function qsParts() {
        var s = location.search.replace(/^\?/, "");
        return s ? s.split("&") : [];
    }

    function qsKey(part) {
        var k = part.split("=")[0];
        try { k = decodeURIComponent(k.replace(/\+/g, " ")); } catch (e) { }
        return k.toLowerCase();
    }

    // Value of a query-string key of the current page, or null.
    function qsGet(name) {
        var parts = qsParts(), i, v;
        for (i = 0; i < parts.length; i++) {
            if (qsKey(parts[i]) === name.toLowerCase()) {
                v = parts[i].substring(parts[i].indexOf("=") + 1);
                try { return decodeURIComponent(v.replace(/\+/g, " ")); } catch (e) { return v; }
            }
        }
        return null;
    }

    // This page's URL: the current query with the keys in `set` replaced (and every key starting with
    // `cleanPrefix` dropped when given), like QueryString.FromCurrent()/Clean()/Add() on the server.
    function pageUrl(set, cleanPrefix) {
        var parts = qsParts(), out = [], i, k, skip = {};
        for (k in set) { if (set.hasOwnProperty(k)) { skip[k.toLowerCase()] = true; } }
        for (i = 0; i < parts.length; i++) {
            k = qsKey(parts[i]);
            if (!parts[i] || skip[k] || (cleanPrefix && k.indexOf(cleanPrefix.toLowerCase()) === 0)) { continue; }
            out.push(parts[i]);
        }
        for (k in set) {
            if (set.hasOwnProperty(k)) { out.push(encodeURIComponent(k) + "=" + encodeURIComponent(set[k])); }
        }
        return location.pathname + (out.length ? "?" + out.join("&") : "");
    }

    // Prefix the keys of `keys` with the control's query-string prefix.
    function prefixed(base, keys) {
        var p = opts(base).QueryStringPrefix, r = {}, k;
        for (k in keys) { if (keys.hasOwnProperty(k)) { r[p + k] = keys[k]; } }
        return r;
    }

    function reload() {
        // A GET of the same URL (no hash, which would only scroll), so a postback is never re-sent.
        location.href = location.pathname + location.search;
    }

    // GET this page with the ajax keys added; aj_HandleAjaxRequest answers with plain text.
    function ajax(base, keys, done) {
        var xhr = new XMLHttpRequest();
        xhr.open("GET", pageUrl(prefixed(base, keys)), true);
        xhr.setRequestHeader("Cache-Control", "no-cache");
        xhr.onreadystatechange = function () {
            if (xhr.readyState !== 4) { return; }
            if (xhr.status === 200) { done(xhr.responseText); }
            else { alert("The request failed (HTTP " + xhr.status + ")."); }
        };
        xhr.send(null);
    }

    function show(text) {
        if (text) { alert(text.replace(/^ERROR:/, "")); }
    }

    function showAndReload(text) {
        show(text);
        reload();
    }

    // --- Smart menu: rows are tr#{base}-trMenu-{cat}-{subcat}...[-d{discussion}] in one flat table.
    function menuRows(base) {
        var table = byId(base + "-tblMenu");
        var rows = (table || document).getElementsByTagName("tr"), r = [], i;
        for (i = 0; i < rows.length; i++) {
            if (rows[i].id.indexOf(base + "-trMenu-") === 0) { r.push(rows[i]); }
        }
        return r;
    }

    function setToggleImage(trId) {
        var base = trId.split("-trMenu-")[0], o = opts(base);
        var img = byId(base + "-imgToggle-" + trId.split("-").pop());
        var src = collapsed[trId] ? o.imageUrlMenuToggleClosed : o.imageUrlMenuToggleOpen;
        if (img && src) { img.src = src; }
    }

    // A row is hidden while any category above it is collapsed.
    function layoutMenu(base) {
        var rows = menuRows(base), head = base + "-trMenu-", i, j, path, hidden;
        for (i = 0; i < rows.length; i++) {
            path = rows[i].id.substring(head.length).split("-");
            hidden = false;
            for (j = 1; j < path.length && !hidden; j++) {
                hidden = collapsed[head + path.slice(0, j).join("-")] === true;
            }
            rows[i].style.display = hidden ? "none" : "";
        }
    }

    // Collapse categories at level AutoCollapseLevel and deeper, except the branch of the open discussion.
    function autoCollapse(base) {
        var o = opts(base), level = parseInt(o.AutoCollapseLevel, 10), rows = menuRows(base);
        var head = base + "-trMenu-", did = qsGet(o.QueryStringPrefix + "did"), keep = {}, i, j, path, id;
        if (isNaN(level)) { return; }
        for (i = 0; i < rows.length; i++) {
            path = rows[i].id.substring(head.length).split("-");
            if (did && path[path.length - 1] === "d" + did) {
                for (j = 1; j < path.length; j++) { keep[head + path.slice(0, j).join("-")] = true; }
            }
        }
        for (i = 0; i < rows.length; i++) {
            id = rows[i].id;
            path = id.substring(head.length).split("-");
            if (/^[1-9]\d*$/.test(path[path.length - 1]) && path.length >= level && !keep[id]) {
                collapsed[id] = true;
                setToggleImage(id);
            }
        }
        layoutMenu(base);
    }

    // --- Floating menus next to an anchor element (Smart menu admin and add-new).
    function closeOverlay() {
        if (overlay) {
            overlay.el.parentNode.removeChild(overlay.el);
            overlay = null;
        }
    }

    // items: [{ text or img/imgHot, title, cls, href, click }]
    function openOverlay(anchorEl, items) {
        var same = overlay && overlay.anchor === anchorEl, div, rect, i, it, a, img;
        closeOverlay();
        if (same || !items.length) { return; }
        div = document.createElement("div");
        div.style.cssText = "position:absolute;z-index:10000;background:#fff;border:solid 1px #999;padding:3px 6px;" +
            "font:11px Tahoma,Verdana,sans-serif;white-space:nowrap;box-shadow:2px 2px 4px rgba(0,0,0,.3);";
        for (i = 0; i < items.length; i++) {
            it = items[i];
            a = document.createElement("a");
            a.href = it.href || "#";
            if (it.cls) { a.className = it.cls; }
            if (it.title) { a.title = it.title; }
            if (it.img) {
                img = document.createElement("img");
                img.src = it.img;
                img.alt = it.title || "";
                img.style.border = "0";
                img.onmouseover = (function (src) { return function () { this.src = src; }; })(it.imgHot || it.img);
                img.onmouseout = (function (src) { return function () { this.src = src; }; })(it.img);
                a.appendChild(img);
                a.style.margin = "0 2px";
            } else {
                a.appendChild(document.createTextNode(it.text));
                a.style.display = "block";
                a.style.padding = "2px 0";
            }
            if (it.click) {
                a.onclick = (function (f) { return function () { closeOverlay(); f(); return false; }; })(it.click);
            }
            div.appendChild(a);
        }
        rect = anchorEl.getBoundingClientRect();
        div.style.left = Math.round(rect.left + (window.pageXOffset || 0)) + "px";
        div.style.top = Math.round(rect.bottom + (window.pageYOffset || 0) + 2) + "px";
        document.body.appendChild(div);
        overlay = { el: div, anchor: anchorEl };
    }

    // A click outside the open menu and its anchor closes it (the anchor's own onclick toggles it).
    function onDocumentClick(e) {
        var t = e.target;
        if (!overlay) { return; }
        while (t) {
            if (t === overlay.el || t === overlay.anchor) { return; }
            t = t.parentNode;
        }
        closeOverlay();
    }
    if (document.addEventListener) { document.addEventListener("click", onDocumentClick, false); }

    // --- Poll editor: inputs named tbPollQuestion{Q} and tbAnswer{Q}_{A} (read by _btnAddNewPollSave_Click,
    // which matches answers with key.Contains("tbAnswer" + Q + "_")); Q is fixed-width so no Q is a prefix of another.
    function noEnter(e) {
        e = e || window.event;
        return e.keyCode !== 13;   // Enter would submit the form through its first submit button
    }

    function textInput(name, value, size) {
        var inp = document.createElement("input");
        inp.type = "text";
        inp.name = name;
        inp.value = value || "";
        inp.size = size;
        inp.onkeydown = noEnter;
        return inp;
    }

    function addAnswer(list, q, text) {
        var n = list.getElementsByTagName("input").length + 1;
        var line = document.createElement("div");
        line.style.margin = "2px 0 2px 20px";
        line.appendChild(document.createTextNode("Answer " + n + ": "));
        line.appendChild(textInput("tbAnswer" + q + "_" + n, text, 40));
        list.appendChild(line);
    }

    return {
        initialize: function (base, options) {
            var o = {}, k, ids, i, td, first = null;
            for (k in options) { if (options.hasOwnProperty(k)) { o[k] = options[k]; } }
            if (!o.QueryStringPrefix) { o.QueryStringPrefix = "ml-d-"; }
            settings[base] = o;
            autoCollapse(base);
            // Posts named by {prefix}mpids (links posted to Facebook) are emphasised.
            ids = (qsGet(o.QueryStringPrefix + "mpids") || "").split(/[^0-9]+/);
            for (i = 0; i < ids.length; i++) {
                td = ids[i] ? byId(base + "-post-" + ids[i]) : null;
                if (td && o.cssEmphasizePost) {
                    td.className = (td.className ? td.className + " " : "") + o.cssEmphasizePost;
                    first = first || td;
                }
            }
            if (first && first.scrollIntoView) { first.scrollIntoView(); }
        },

        ToggleMenuItem: function (trId) {
            collapsed[trId] = !collapsed[trId];
            setToggleImage(trId);
            layoutMenu(trId.split("-trMenu-")[0]);
        },

        toggleNotify: function (base, discussionId) {
            ajax(base, { notify: discussionId }, show);
        },

        deleteCategory: function (base, categoryId) {
            if (confirm("Delete this category, its sub categories and all their discussions?")) {
                ajax(base, { dcid: categoryId }, showAndReload);
            }
        },

        deleteDiscussion: function (base, discussionId) {
            if (confirm("Delete this discussion?")) {
                ajax(base, { ddid: discussionId }, showAndReload);
            }
        },

        stickDiscussion: function (base, discussionId) {
            ajax(base, { sdid: discussionId }, showAndReload);   // "" on success
        },

        deletePost: function (base, postId) {
            if (confirm("Delete this post and its replies?")) {
                ajax(base, { dpid: postId }, showAndReload);
            }
        },

        reportPost: function (base, postId) {
            ajax(base, { report: postId }, show);
        },

        vote: function (base, postId, upDown) {
            ajax(base, { votepost_postid: postId, votepost_updown: upDown ? 1 : 0 }, show);
        },

        ChangeUserType: function (base, userType, userId) {
            ajax(base, { "cut": userType, "cut-uid": userId }, showAndReload);
        },

        smartMenuCategoryAdminOverlay: function (base, categoryId, anchorEl, cssDelete, cssEdit, canDelete, canEdit, bookmark) {
            var items = [];
            if (canDelete) {
                items.push({ text: "delete", cls: cssDelete, click: function () { ml.Discussions.deleteCategory(base, categoryId); } });
            }
            if (canEdit) {
                items.push({ text: "edit", cls: cssEdit, href: pageUrl(prefixed(base, { aec: categoryId })) + (bookmark || "") });
            }
            openOverlay(anchorEl, items);
        },

        smartMenuDiscussionAdminOverlay: function (base, categoryId, discussionId, anchorEl, isSticky, cssDelete, cssStick, cssEdit,
                canDelete, canStick, canEdit, bookmark) {
            var items = [];
            if (canDelete) {
                items.push({ text: "delete", cls: cssDelete, click: function () { ml.Discussions.deleteDiscussion(base, discussionId); } });
            }
            if (canStick) {
                items.push({ text: isSticky ? "unstick" : "stick", cls: cssStick,
                    click: function () { ml.Discussions.stickDiscussion(base, discussionId); } });
            }
            if (canEdit) {
                items.push({ text: "edit", cls: cssEdit, href: pageUrl(prefixed(base, { aed: discussionId })) + (bookmark || "") });
            }
            openOverlay(anchorEl, items);
        },

        smartMenuCategoryAddNew: function (base, categoryId, anchorEl, catReg, catHot, discReg, discHot, pollReg, pollHot,
                canAddCategory, canAddDiscussion, bookmark) {
            var items = [], p = opts(base).QueryStringPrefix;
            function link(key) {   // the control's other keys are dropped, as the menu's own links do
                var set = {};
                set[p + "cid"] = categoryId;
                set[p + key] = 1;
                return pageUrl(set, p) + (bookmark || "");
            }
            if (canAddCategory) {
                items.push({ img: catReg, imgHot: catHot, title: "Add a Sub Category", href: link("anc") });
            }
            if (canAddDiscussion) {
                items.push({ img: discReg, imgHot: discHot, title: "Add a Discussion", href: link("and") });
                items.push({ img: pollReg, imgHot: pollHot, title: "Add a Poll", href: link("anp") });
            }
            openOverlay(anchorEl, items);
        },

        poll_addQuestion: function () {
            ml.Discussions.poll_loadQuestion("", ["", ""]);
        },

        poll_loadQuestion: function (questionText, answerTexts) {
            var table = byId("tblPollQuestion"), q, cell, head, list, button, i;
            if (!table) { return; }
            pollCount = Math.max(pollCount, table.rows.length) + 1;
            q = ("000" + pollCount).slice(-4);
            cell = table.insertRow(-1).insertCell(-1);
            head = document.createElement("div");
            head.style.margin = "6px 0 2px 0";
            head.appendChild(document.createTextNode("Question " + pollCount + ": "));
            head.appendChild(textInput("tbPollQuestion" + q, questionText, 50));
            list = document.createElement("div");
            answerTexts = answerTexts || [];
            for (i = 0; i < Math.max(answerTexts.length, 2); i++) { addAnswer(list, q, answerTexts[i]); }
            button = document.createElement("input");
            button.type = "button";
            button.value = "Add Answer";
            button.style.marginLeft = "20px";
            button.onclick = function () { addAnswer(list, q, ""); list.lastChild.lastChild.focus(); };
            cell.appendChild(head);
            cell.appendChild(list);
            cell.appendChild(button);
        },

        replyToComment: function (base, postId) {
            var div = byId(base + "divReplyPost"), name = opts(base).QueryStringPrefix + "parentPostID", td, form, fields, i;
            postId = parseInt(postId, 10) || 0;
            td = postId > 0 ? byId(base + "-post-" + postId) : null;
            if (div && td) {
                if (!replyHome[base]) { replyHome[base] = { parent: div.parentNode, next: div.nextSibling }; }
                td.appendChild(div);
            } else {
                postId = 0;
                if (div && replyHome[base]) { replyHome[base].parent.insertBefore(div, replyHome[base].next); }
            }
            fields = document.getElementsByName(name);
            if (!fields.length) {
                for (form = div; form && form.nodeName !== "FORM"; form = form.parentNode) { }
                form = form || document.forms[0];
                if (!form) { return; }
                fields = [document.createElement("input")];
                fields[0].type = "hidden";
                fields[0].name = name;
                form.appendChild(fields[0]);
            }
            for (i = 0; i < fields.length; i++) { fields[i].value = String(postId); }
        },

        scrollToBookmark: function (base, name) {
            var anchors = document.getElementsByName(name);
            if (anchors.length && anchors[0].scrollIntoView) { anchors[0].scrollIntoView(); }
            else { location.hash = name; }
        }
    };
})();
