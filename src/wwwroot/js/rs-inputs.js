// Browser side of the input components: RsButton, RsTextbox / RxTextbox / RsTextBoxCodeSelect, RsValidation,
// RwTextBox (rwtext_*), RwComboBox and RxAutocompleted. Plain script: the C# calls these by their global names.
(function () {
    'use strict';

    // Callbacks that only some components declare (RsTextbox has "keyup" and "Cancel", RxTextbox has "OnEsc"):
    // a name the component lacks fails once and is not tried again on that reference.
    function optional(ref, name, ...args) {
        const missing = ref.__rsMissing || (ref.__rsMissing = {});
        if (missing[name]) return Promise.resolve(false);
        return ref.invokeMethodAsync(name, ...args).then(() => true, () => { missing[name] = true; return false; });
    }

    // ---- RsButton: data-kt-indicator shows ".indicator-progress" (Working) instead of ".indicator-label"
    function indicator(id, on) {
        const el = document.getElementById(id);
        if (!el) return;
        el.setAttribute('data-kt-indicator', on ? 'on' : 'off');
        if (on) { el.dataset.rsWasDisabled = el.disabled ? '1' : ''; el.disabled = true; }
        else if (el.dataset.rsWasDisabled !== undefined) { el.disabled = el.dataset.rsWasDisabled === '1'; delete el.dataset.rsWasDisabled; }
    }
    window.RsButton = {
        indicatorOn: id => indicator(id, true),
        indicatorOff: id => indicator(id, false),
    };

    // ---- RsTextbox (also RxTextbox and RsTextBoxCodeSelect): the element with the component's ID
    function autoresize(id) {
        const el = typeof id === 'string' ? document.getElementById(id) : id;
        if (!el || el.tagName !== 'TEXTAREA') return;
        el.style.height = 'auto';
        el.style.height = el.scrollHeight + 'px';
    }
    window.RsTextbox = {
        init(id, type, ref, callback, pattern) {
            const el = document.getElementById(id);
            // Telerik-drawn types have no element with this id; a second init on the same element is skipped.
            if (!el || el.__rsTextbox) return;
            el.__rsTextbox = true;
            if (pattern) {
                // Numeric: a keystroke that breaks the pattern (e.g. a third decimal) is undone.
                const regex = new RegExp(pattern);
                let last = regex.test(el.value) ? el.value : '';
                el.addEventListener('input', () => {
                    if (regex.test(el.value)) last = el.value; else el.value = last;
                });
            }
            el.addEventListener('change', () => ref.invokeMethodAsync(callback, el.value));
            el.addEventListener('keydown', e => {
                if (e.key !== 'Escape') return;
                optional(ref, 'Cancel').then(ok => ok || optional(ref, 'OnEsc'));
            });
            el.addEventListener('keyup', e => {
                if (e.key !== 'Escape') ref.invokeMethodAsync('Keydown', el.value);
                optional(ref, 'keyup', e.keyCode);
            });
            if (el.getAttribute('data-kt-autosize') === 'true') {
                el.addEventListener('input', () => autoresize(el));
                autoresize(el);
            }
        },
        autoresize,
    };

    // ---- RsValidation: the fields marked required (rs-isrequired) inside the wrapper with the given id
    function requiredInputs(root) {
        const list = [];
        root.querySelectorAll('.rs-isrequired, [required]').forEach(el => {
            const input = el.matches('input, select, textarea') ? el : el.querySelector('input:not([type=hidden]), select, textarea');
            if (input && !list.includes(input)) list.push(input);
        });
        return list;
    }
    function isEmpty(input) {
        if (input.type === 'checkbox' || input.type === 'radio') return !input.checked;
        return !String(input.value || '').trim();
    }
    window.RsValidation = {
        init(ref, id) {
            const root = document.getElementById(id);
            if (!root || root.__rsValidation) return;
            root.__rsValidation = true;
            const clear = e => { if (e.target.classList && !isEmpty(e.target)) e.target.classList.remove('is-invalid'); };
            root.addEventListener('input', clear);
            root.addEventListener('change', clear);
        },
        validation(ref, id, isAlert) {
            const root = document.getElementById(id);
            if (!root) return true;
            const names = [];
            requiredInputs(root).forEach(input => {
                const empty = isEmpty(input);
                input.classList.toggle('is-invalid', empty);
                if (!empty) return;
                const label = input.id ? root.querySelector(`label[for="${CSS.escape(input.id)}"]`) : null;
                names.push(label ? label.textContent.trim() : (input.placeholder || input.name || ''));
            });
            if (names.length && isAlert) {
                const text = '필수 입력 항목을 입력하세요.' + (names.some(n => n) ? '\n' + names.filter(n => n).join(', ') : '');
                if (window.Swal) Swal.fire({ text, icon: 'warning', buttonsStyling: false, confirmButtonText: '확인', customClass: { confirmButton: 'btn btn-primary' } });
                else alert(text);
            }
            return names.length === 0;
        },
    };

    // ---- RwTextBox: the value goes to the input only through rwtext_setvalue and comes back through UI_To_ItemValue
    const isText = el => el.matches('input:not([type=checkbox]):not([type=radio]), textarea');
    window.rwtext_init = function (el, ref) {
        if (!el || el.__rwText) return;
        el.__rwText = ref;
        const type = el.getAttribute('data-rw-type');
        // The answer is the formatted text; it replaces the input only if nothing was typed meanwhile.
        const send = value => {
            // a range picker sends its value once both ends are picked
            if (el._flatpickr && el._flatpickr.config.mode === 'range' && el._flatpickr.selectedDates.length === 1) return;
            return ref.invokeMethodAsync('UI_To_ItemValue', value).then(formatted => {
                if (formatted != null && isText(el) && el.value === value && formatted !== value) window.rwtext_setvalue(el, formatted);
            });
        };
        if (type === 'CheckBox' || type === 'Switch') {
            el.addEventListener('change', () => send(String(el.checked))); // "true" / "false", as the option check boxes of the field editor read them back
        } else if (type === 'RadioGroup') {
            el.addEventListener('change', e => { if (e.target.type === 'radio') send(e.target.value); });
        } else if (type === 'Quill') {
            if (el.getAttribute('aria-disabled') !== 'True') el.contentEditable = 'true';
            el.addEventListener('blur', () => send(el.innerHTML));
        } else {
            if (window.flatpickr && /^Date(Time)?(Range)?Picker$/.test(type)) {
                flatpickr(el, {
                    dateFormat: type === 'DateTimeRangePicker' ? 'Y-m-d H:i' : 'Y-m-d',
                    enableTime: type === 'DateTimeRangePicker',
                    mode: type === 'DatePicker' ? 'single' : 'range',
                    allowInput: type === 'DatePicker',
                });
            }
            let timer = 0;
            el.addEventListener('input', () => { clearTimeout(timer); timer = setTimeout(() => send(el.value), 300); });
            el.addEventListener('change', () => { clearTimeout(timer); send(el.value); });
        }
    };
    window.rwtext_setvalue = function (el, value) {
        if (!el || !el.getAttribute) return false;
        const type = el.getAttribute('data-rw-type');
        value = value == null ? '' : String(value);
        if (type === 'CheckBox' || type === 'Switch') el.checked = value.toLowerCase() === 'true';
        else if (type === 'RadioGroup') el.querySelectorAll('input[type=radio]').forEach(r => { r.checked = r.value === value; });
        else if (type === 'Quill') el.innerHTML = value;
        else if (el._flatpickr) {
            // C# may send a DateTime in its culture's text ("05/01/2024 00:00:00"): flatpickr gets it as a Date
            const date = value && !/^\d{4}-\d\d-\d\d/.test(value) ? new Date(value) : null;
            el._flatpickr.setDate(date && !isNaN(date) ? date : value, false);
        }
        else if (el.type === 'datetime-local') el.value = value.replace(' ', 'T').slice(0, 16);
        else el.value = value;
        return true;
    };
    window.rwtext_setfocus = function (el, select) {
        if (!el || !el.focus) return;
        el.focus();
        if (select && el.select) el.select();
    };

    // ---- RxAutocompleted / RwComboBox helpers
    // The listed keys (arrows, F3) keep their default action off the input; the component's own keydown handles them.
    window.rwPreventKeyInput = function (el, keys) {
        if (!el || !el.addEventListener) return;
        const first = !el.__rwPreventKeys;
        el.__rwPreventKeys = keys || [];
        if (first) el.addEventListener('keydown', e => { if (el.__rwPreventKeys.includes(e.key)) e.preventDefault(); });
    };
    window.findInputControl = function (container) {
        const input = container && container.querySelector('input:not([type=hidden]):not([disabled]), textarea');
        if (input) input.focus();
    };
    window.getBoundingClientRect = function (el) {
        if (!el || !el.getBoundingClientRect) return null;
        const r = el.getBoundingClientRect();
        return { top: r.top, bottom: r.bottom, left: r.left, right: r.right, width: r.width, height: r.height };
    };
    window.getWindowHeight = () => window.innerHeight;
    window.scrollIntoViewIfNeeded = function (id) {
        const el = document.getElementById(id);
        if (el) el.scrollIntoView({ block: 'nearest', inline: 'nearest' });
    };
    window.scrollIntoViewStart = function (id) {
        const el = document.getElementById(id);
        if (el) el.scrollIntoView({ block: 'start', inline: 'nearest' });
    };

    // ---- RwComboBox: a click outside the open list closes it, a window resize repositions it
    const combos = {};
    window.rwComboBox = {
        initComboBox(ref, id) {
            window.rwComboBox.cleanupComboBox(id);
            const click = e => {
                const root = document.getElementById(id);
                if (root && !root.contains(e.target) && root.querySelector('.options-container')) ref.invokeMethodAsync('CloseOptions');
            };
            const resize = () => ref.invokeMethodAsync('OnWindowResize');
            // a press inside the open list ("Load more...", an option) keeps the focus in the input, so its blur does not close the list
            const down = e => {
                const list = e.target.closest && e.target.closest('.options-container');
                if (list && list.closest('#' + CSS.escape(id))) e.preventDefault();
            };
            document.addEventListener('click', click);
            document.addEventListener('mousedown', down);
            window.addEventListener('resize', resize);
            combos[id] = { click, down, resize };
        },
        cleanupComboBox(id) {
            const c = combos[id];
            if (!c) return;
            document.removeEventListener('click', c.click);
            document.removeEventListener('mousedown', c.down);
            window.removeEventListener('resize', c.resize);
            delete combos[id];
        },
        getBoundingClientRect: el => window.getBoundingClientRect(el),
        getWindowHeight: () => window.innerHeight,
    };
})();
