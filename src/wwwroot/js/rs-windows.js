// Browser side of the windows and messages: RsModal, RsDrawer, RsSweetAlert, RsToast, RsWindow, RsWithScaner
// (AppCommon.*), RwWindow (centerElementById, rwwindowResize) and RxTreeViewItem's window click listener.
// Needs bootstrap.bundle (Modal, Offcanvas, Toast) and sweetalert2 loaded first. Plain script, global names.
(function () {
    'use strict';

    const AppCommon = window.AppCommon = window.AppCommon || {};

    // ---- RsModal: bootstrap modal on the element with the component's ID
    function modal(id) {
        const el = document.getElementById(id);
        return el && el.classList.contains('modal') ? bootstrap.Modal.getOrCreateInstance(el) : null;
    }
    AppCommon.modalnit = function (id) { modal(id); };
    AppCommon.showModal = function (id, mode) {
        const m = modal(id);
        if (m) m[mode === 'hide' ? 'hide' : mode === 'toggle' ? 'toggle' : 'show']();
    };
    // RsSweetAlert.Hide passes its own ID, which names no element: the open alert is closed then.
    AppCommon.hideModal = function (id) {
        const m = modal(id);
        if (m) m.hide();
        else if (window.Swal && Swal.isVisible()) Swal.close();
    };
    // Scanner in a modal: a burst of keys ending with Enter while the modal is shown is a scan.
    AppCommon.scanboxInit = function (id, ref, callback) {
        let buffer = '', last = 0;
        document.addEventListener('keydown', e => {
            const el = document.getElementById(id);
            if (!el || !el.classList.contains('show')) return;
            const now = Date.now();
            if (now - last > 100) buffer = '';
            last = now;
            if (e.key === 'Enter') {
                if (buffer.length > 1) { e.preventDefault(); ref.invokeMethodAsync(callback, buffer); }
                buffer = '';
            } else if (e.key.length === 1) buffer += e.key;
        });
    };

    // ---- RsDrawer: the element becomes a bootstrap offcanvas at the right edge
    // data-kt-drawer-width holds e.g. "{ default: '100%', 'xl' : '1200px' }": the widest breakpoint that fits wins.
    function drawerWidth(el) {
        const sizes = {}, points = { xs: 0, sm: 576, md: 768, lg: 992, xl: 1200, xxl: 1400 };
        (el.getAttribute('data-kt-drawer-width') || '').replace(/'?(\w+)'?\s*:\s*'([^']+)'/g, (m, k, v) => { sizes[k] = v; });
        let width = sizes.default || '', best = -1;
        for (const k in sizes) if (k in points && points[k] <= window.innerWidth && points[k] > best) { best = points[k]; width = sizes[k]; }
        return width;
    }
    function drawer(id) {
        const el = document.getElementById(id);
        if (!el) return null;
        if (!el.classList.contains('offcanvas')) el.classList.add('offcanvas', 'offcanvas-end');
        return bootstrap.Offcanvas.getOrCreateInstance(el, { backdrop: el.getAttribute('data-kt-drawer-overlay') !== 'false' });
    }
    function drawerDo(id, action) {
        const d = drawer(id);
        if (!d) return;
        const w = drawerWidth(d._element);
        if (w) d._element.style.setProperty('--bs-offcanvas-width', w);
        d[action]();
    }
    AppCommon.drawerInit = function (id) { drawer(id); };
    AppCommon.toggleDrawer = id => drawerDo(id, 'toggle');
    AppCommon.showDrawer = id => drawerDo(id, 'show');
    AppCommon.hideDrawer = id => drawerDo(id, 'hide');

    // ---- RsSweetAlert: the answer goes back as SweetAlertResult (0 Confirmed, 1 Denied, 2 Dismissed) with the task id
    AppCommon.showSwal = function (ref, callback, taskId, opt) {
        const o = opt || {};
        Swal.fire({
            text: o.contents,
            icon: o.iconName,
            showCancelButton: !!o.isShowCancelButton,
            confirmButtonText: o.confirmTitle,
            cancelButtonText: o.cancelTitle,
            buttonsStyling: false,
            customClass: { confirmButton: o.confirmClass, cancelButton: o.cancelClass },
            timer: o.timer > 0 ? o.timer : undefined,
        }).then(r => ref.invokeMethodAsync(callback, r.isConfirmed ? 0 : r.isDenied ? 1 : 2, taskId || ''));
    };

    // ---- RsToast: bootstrap toasts in #rs_docs_toast_stack_container; type is RsToastType (Info, Success, Warning, Error, Prmary)
    function toast(title, message, type, dateStr, attrs, autohide) {
        const box = document.getElementById('rs_docs_toast_stack_container');
        if (!box) return;
        const color = ['info', 'success', 'warning', 'danger', 'primary'][type] || 'info';
        const tmp = document.createElement('div');
        tmp.innerHTML = `<div class="toast" role="alert" aria-live="assertive" aria-atomic="true" ${attrs || ''}>
            <div class="toast-header"><span class="badge bg-${color} me-2">&nbsp;</span><strong class="me-auto"></strong>
            <small class="text-muted"></small><button type="button" class="btn-close" data-bs-dismiss="toast" aria-label="Close"></button></div>
            <div class="toast-body"></div></div>`;
        const el = tmp.firstElementChild;
        el.querySelector('strong').textContent = title || '';
        el.querySelector('small').textContent = dateStr || '';
        el.querySelector('.toast-body').textContent = message || '';
        box.appendChild(el);
        el.addEventListener('hidden.bs.toast', () => el.remove());
        bootstrap.Toast.getOrCreateInstance(el, { autohide, delay: 5000 }).show();
    }
    AppCommon.showToast = (title, message, type, dateStr, attrs) => toast(title, message, type, dateStr, attrs, true);
    // showToast2 (data errors) stays until it is closed.
    AppCommon.showToast2 = (title, message, type, dateStr, attrs) => toast(title, message, type, dateStr, attrs, false);

    // ---- RsWindow: the window element carries its UID as a class
    AppCommon.rswndZindex = function (uid, zIndex) {
        document.querySelectorAll('.' + CSS.escape(uid)).forEach(el => { el.style.zIndex = zIndex; });
    };

    // ---- RsWithScaner: #rswithscanner_container_<ID> with textarea #<ID>; the trigger key sends the scanned text
    const scanner = { key: 'Enter', code: 13, id: null, onKey: null, onDoc: null };
    AppCommon.scanerSupportInit = function (triggerKey, triggerKeyCode) {
        scanner.key = triggerKey;
        scanner.code = triggerKeyCode;
    };
    AppCommon.scanerSupport = function (id, ref, callback) {
        AppCommon.stopScanerSupport();
        const box = document.getElementById('rswithscanner_container_' + id), text = document.getElementById(id);
        if (!text) return;
        if (box) box.classList.remove('d-none');
        scanner.id = id;
        scanner.onKey = e => {
            if (e.key !== scanner.key && e.keyCode !== scanner.code) return;
            e.preventDefault();
            const value = text.value.trim();
            text.value = '';
            if (value) ref.invokeMethodAsync(callback, value);
        };
        // keys typed anywhere outside an input go to the scanner box
        scanner.onDoc = e => {
            const a = document.activeElement;
            if (a !== text && !(a && a.matches('input, textarea, select, [contenteditable=true]'))) text.focus();
        };
        text.addEventListener('keydown', scanner.onKey);
        document.addEventListener('keydown', scanner.onDoc, true);
        text.focus();
    };
    AppCommon.stopScanerSupport = function () {
        if (!scanner.id) return;
        const box = document.getElementById('rswithscanner_container_' + scanner.id), text = document.getElementById(scanner.id);
        if (box) box.classList.add('d-none');
        if (text) text.removeEventListener('keydown', scanner.onKey);
        document.removeEventListener('keydown', scanner.onDoc, true);
        scanner.id = null;
    };

    // ---- RwWindow: #id (.rw-window, d-none while closed, size in data-width/data-height) and #id_overlay
    const rwWindows = {};
    function center(el) {
        const w = el.offsetWidth || parseInt(el.style.width) || +el.dataset.width || 0;
        const h = el.offsetHeight || parseInt(el.style.height) || +el.dataset.height || 0;
        el.style.left = Math.max(0, (window.innerWidth - w) / 2) + 'px';
        el.style.top = Math.max(0, (window.innerHeight - h) / 2) + 'px';
    }
    window.centerElementById = function (id, ref) {
        const el = document.getElementById(id);
        if (!el) return;
        rwWindows[id] = ref;
        Object.assign(el.style, { position: 'fixed', width: el.dataset.width + 'px', height: el.dataset.height + 'px' });
        const overlay = document.getElementById(id + '_overlay');
        if (overlay) Object.assign(overlay.style, { position: 'fixed', inset: '0', background: 'rgba(0,0,0,.3)', zIndex: 9999 });
        center(el);
        // the header drags the window
        const header = el.querySelector('.rw-window-header');
        if (header) header.addEventListener('mousedown', e => {
            if (e.button !== 0 || e.target.closest('button')) return;
            const x0 = e.clientX - el.offsetLeft, y0 = e.clientY - el.offsetTop;
            const move = ev => { el.style.left = (ev.clientX - x0) + 'px'; el.style.top = Math.max(0, ev.clientY - y0) + 'px'; };
            const up = () => { document.removeEventListener('mousemove', move); document.removeEventListener('mouseup', up); };
            document.addEventListener('mousemove', move);
            document.addEventListener('mouseup', up);
            e.preventDefault();
        });
    };
    window.rwwindowResize = function (id, width, height) {
        const el = document.getElementById(id);
        if (!el) return;
        if (width != null) el.style.width = width + 'px';
        if (height != null) el.style.height = height + 'px';
        center(el);
    };
    // Esc closes the topmost open window (the last one in the page); a key already handled by an editor is left alone.
    document.addEventListener('keydown', e => {
        if (e.key !== 'Escape' || e.defaultPrevented) return;
        let top = null;
        for (const id in rwWindows) {
            const el = document.getElementById(id);
            if (!el) { delete rwWindows[id]; continue; }
            if (el.classList.contains('d-none')) continue;
            if (!top || (top.el.compareDocumentPosition(el) & Node.DOCUMENT_POSITION_FOLLOWING)) top = { id, el };
        }
        if (top) rwWindows[top.id].invokeMethodAsync('HandleEscKey');
    });

    // ---- RxTreeViewItem calls window.addEventListener("click", dotNetRef, "CloseContextMenu"):
    // a .NET reference with a method name as the listener calls that method on each event.
    const addEventListener = window.addEventListener;
    window.addEventListener = function (type, listener, options) {
        if (listener && typeof listener.invokeMethodAsync === 'function' && typeof options === 'string') {
            const name = options;
            return addEventListener.call(this, type, () => listener.invokeMethodAsync(name));
        }
        return addEventListener.call(this, type, listener, options);
    };
})();
