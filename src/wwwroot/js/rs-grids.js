// Browser side of the grids: RsGrid (RsGrid.*, rsGrid_init), RwDataGrid (rwgridManager.*, rwgridScrollToFocusedCell),
// RxDataGrid (rxgrid.*), RxDataGridPopup (rxgridpopup.*), RxPopOver (rxpopover*) and RxTreeView's drop targets.
// Plain script, global names.
(function () {
    'use strict';

    const byClass = name => name ? document.querySelector('.' + CSS.escape(name)) : null;
    const dataRows = tbody => Array.from(tbody.children).filter(tr => tr.tagName === 'TR' && tr.querySelector('td') && !/detail/.test(tr.className));

    // ======== RsGrid: the grid element carries GridName as a class; its popup item grid is #GridName-overlay
    const rsGrids = {};
    function rsGridOf(el) {
        if (!el || !el.closest) return null;
        for (const name in rsGrids) {
            const root = el.closest('.' + CSS.escape(name));
            if (root) return { name, root, ref: rsGrids[name].ref };
        }
        return null;
    }
    function rsOverlay(name) { return document.getElementById(name + '-overlay'); }
    // The link cell shows its text; a click swaps in the editor and opens the item popup under the cell.
    const linkText = editor => (editor.closest('td') || editor.parentElement.parentElement).querySelector('.link-text');
    function rsLinkShow(editor, show) {
        editor.classList.toggle('d-none', !show);
        const text = linkText(editor);
        if (text) text.classList.toggle('d-none', show);
    }
    function rsLinkClose(name) {
        const overlay = rsOverlay(name), root = byClass(name);
        if (overlay) overlay.classList.add('d-none');
        if (root) root.querySelectorAll('.link-editor').forEach(editor => rsLinkShow(editor, false));
    }
    function rsLinkOpen(g, cell) {
        const editor = cell.querySelector('.link-editor');
        if (!editor) return;
        rsLinkShow(editor, true);
        const input = editor.querySelector('input');
        if (input) { input.focus(); input.select(); }
        const overlay = rsOverlay(g.name);
        if (overlay) {
            const host = overlay.offsetParent || overlay.parentElement;
            const r = cell.getBoundingClientRect(), h = host.getBoundingClientRect();
            overlay.style.left = (r.left - h.left) + 'px';
            overlay.style.top = (r.bottom - h.top) + 'px';
            overlay.classList.remove('d-none');
        }
        g.ref.invokeMethodAsync('LinkDataInit', input ? input.value : '');
    }
    document.addEventListener('click', e => {
        const g = rsGridOf(e.target);
        if (!g) return;
        const td = e.target.closest('td');
        if (td && g.root.contains(td)) {
            const rows = dataRows(td.parentElement.parentElement);
            g.ref.invokeMethodAsync('CurrentCellChagned', rows.indexOf(td.parentElement), td.cellIndex);
            if (e.target.closest('.link-text')) rsLinkOpen(g, td);
        }
    });
    document.addEventListener('mousedown', e => {
        for (const name in rsGrids) {
            const overlay = rsOverlay(name);
            if (!overlay || overlay.classList.contains('d-none')) continue;
            if (overlay.contains(e.target)) {
                // a row picked in the popup: the grid's own click handler runs first, then the popup closes
                if (e.target.closest('tr')) setTimeout(() => rsLinkClose(name), 300);
                continue;
            }
            if (!e.target.closest || !e.target.closest('.link-editor')) rsLinkClose(name);
        }
    });
    document.addEventListener('keydown', e => {
        if (e.key !== 'Escape' || !e.target.closest || !e.target.closest('.link-editor')) return;
        const g = rsGridOf(e.target);
        if (g) rsLinkClose(g.name);
    });
    window.RsGrid = {
        init(name, mode, ref) {
            rsGrids[name] = { ref, mode };
            window.RsGrid.controlInit();
        },
        // Rows are drawn again after each read: link cells go back to showing their text.
        controlInit() {
            for (const name in rsGrids) {
                const root = byClass(name);
                if (!root) { delete rsGrids[name]; continue; }
                root.querySelectorAll('.link-editor').forEach(editor => { if (!editor.contains(document.activeElement)) rsLinkShow(editor, false); });
            }
        },
        setMinWidth(name, idx, width) {
            let style = document.getElementById('rsgrid-minwidth-' + name);
            if (!style) {
                style = document.createElement('style');
                style.id = 'rsgrid-minwidth-' + name;
                document.head.appendChild(style);
            }
            const sel = `.${CSS.escape(name)} tr > :nth-child(${idx + 1})`;
            style.textContent += `${sel} { min-width: ${width}; }\n`;
        },
        scrollToDown(name) {
            const root = byClass(name);
            if (!root) return;
            const boxes = [root, ...root.querySelectorAll('*')].filter(el => el.scrollHeight > el.clientHeight && /(auto|scroll)/.test(getComputedStyle(el).overflowY));
            if (boxes.length) boxes.forEach(el => { el.scrollTop = el.scrollHeight; });
            else root.scrollIntoView({ block: 'end' });
        },
    };

    // ======== RsGrid2: the grid (class GridName) fills the window down to its bottom edge
    window.rsGrid_init = function (name) {
        const fit = () => {
            const el = byClass(name);
            if (!el) { window.removeEventListener('resize', fit); return; }
            el.style.height = Math.max(100, window.innerHeight - el.getBoundingClientRect().top - 20) + 'px';
        };
        fit();
        window.addEventListener('resize', fit);
    };

    // ======== RwDataGrid: #UniqueID with .rw-cell[data-row-idx][data-column-idx]; the cursor lives in C#
    const rwGrids = {};
    function rwKey(id, e) {
        const g = rwGrids[id];
        if (e.ctrlKey && e.key === 'F12') { e.preventDefault(); g.ref.invokeMethodAsync('ShowFieldEditor'); return; }
        const move = { ArrowUp: [-1, 0], ArrowDown: [1, 0], ArrowLeft: [0, -1], ArrowRight: [0, 1] }[e.key];
        if (!move) return;
        const el = g.el;
        const focused = el.querySelector('.rw-cell-focused');
        if (focused && focused.getAttribute('data-cell-editing') === 'true') return; // arrows move the caret while editing
        const cells = el.querySelectorAll('.rw-cell[data-row-idx]');
        if (!cells.length) return;
        let maxRow = 0, maxCol = 0;
        cells.forEach(c => { maxRow = Math.max(maxRow, +c.dataset.rowIdx); maxCol = Math.max(maxCol, +c.dataset.columnIdx); });
        let row = +el.dataset.selectedRowIndex, col = +el.dataset.selectedColIndex;
        if (row < 0 || col < 0) { row = Math.max(row, 0); col = Math.max(col, 0); }
        else { row += move[0]; col += move[1]; }
        row = Math.min(Math.max(row, 0), maxRow);
        col = Math.min(Math.max(col, 0), maxCol);
        e.preventDefault();
        g.ref.invokeMethodAsync('MoveCursor2', String(row), String(col)).then(() => window.rwgridScrollToFocusedCell(id));
    }
    function rwScroll(id) {
        const g = rwGrids[id];
        if (g.frame) return;
        g.frame = requestAnimationFrame(() => {
            g.frame = 0;
            const el = g.el;
            g.ref.invokeMethodAsync('OnScroll', Math.round(el.scrollTop), el.clientHeight, el.scrollHeight);
        });
    }
    // Rows move by their drag handle; the grid reports the move and C# reorders.
    function rwDrag(id) {
        const el = rwGrids[id].el;
        let src = null;
        el.addEventListener('mousedown', e => {
            const handle = e.target.closest('.row-drag-handler');
            if (handle) handle.closest('.rw-data-row').draggable = true;
        });
        el.addEventListener('dragstart', e => {
            src = e.target.closest && e.target.closest('.rw-data-row');
            if (src) e.dataTransfer.effectAllowed = 'move';
        });
        el.addEventListener('dragover', e => {
            const row = e.target.closest('.rw-data-row');
            if (src && row && row.parentElement === src.parentElement) e.preventDefault();
        });
        el.addEventListener('drop', e => {
            const row = e.target.closest('.rw-data-row');
            if (!src || !row || row.parentElement !== src.parentElement) return;
            e.preventDefault();
            const rows = Array.from(src.parentElement.querySelectorAll(':scope > .rw-data-row'));
            const oldIdx = rows.indexOf(src), newIdx = rows.indexOf(row);
            if (oldIdx !== newIdx) rwGrids[id].ref.invokeMethodAsync('OnRowDragEnd', +src.dataset.rowIndex, oldIdx, newIdx);
        });
        el.addEventListener('dragend', () => { if (src) src.draggable = false; src = null; });
    }
    window.rwgridManager = {
        addGrid(id, ref) {
            const el = document.getElementById(id);
            if (!el) return;
            rwGrids[id] = { el, ref, frame: 0 };
            el.addEventListener('keydown', e => rwGrids[id] && rwKey(id, e));
            el.addEventListener('scroll', () => rwGrids[id] && rwScroll(id));
            rwDrag(id);
            window.rwgridManager.columns_init(id);
        },
        removeGrid(id) { delete rwGrids[id]; },
        // Header cells may be wider than the data cells (sort and filter icons): the data cells take the header width.
        rwgrid_cell_sync(id) {
            const el = document.getElementById(id);
            if (!el) return;
            el.querySelectorAll('.header .rw-column[data-col-idx]').forEach(th => {
                const w = th.getBoundingClientRect().width + 'px';
                el.querySelectorAll(`.rw-cell.rw-column-${th.dataset.colIdx}, .rw-sum-cell.rw-column-${th.dataset.colIdx}`).forEach(c => {
                    c.style.width = c.style.minWidth = c.style.maxWidth = w;
                });
            });
            const head = el.querySelector('.header-container:not(.group-header)');
            if (head) el.querySelectorAll('.rw-data-row').forEach(r => { r.style.minWidth = head.scrollWidth + 'px'; });
        },
        // Column resizers: dragging the header's right edge sets the width of that column's header and cells.
        columns_init(id) {
            const el = document.getElementById(id);
            if (!el) return;
            el.querySelectorAll('.header .rw-column[data-col-idx] > .resizer').forEach(rz => {
                if (rz.__rwResizer) return;
                rz.__rwResizer = true;
                Object.assign(rz.style, { width: '5px', cursor: 'col-resize', alignSelf: 'stretch', flex: 'none' });
                rz.addEventListener('click', e => e.stopPropagation());
                rz.addEventListener('mousedown', e => {
                    e.preventDefault();
                    e.stopPropagation();
                    const th = rz.parentElement, x0 = e.clientX, w0 = th.getBoundingClientRect().width;
                    const move = ev => {
                        const w = Math.max(20, w0 + ev.clientX - x0) + 'px';
                        th.style.width = th.style.minWidth = th.style.maxWidth = w;
                        window.rwgridManager.rwgrid_cell_sync(id);
                    };
                    const up = () => { document.removeEventListener('mousemove', move); document.removeEventListener('mouseup', up); };
                    document.addEventListener('mousemove', move);
                    document.addEventListener('mouseup', up);
                });
            });
        },
    };
    // The focused cell comes into view; in LikeExcel mode its (hidden) editor takes the keys, so typing starts an edit.
    window.rwgridScrollToFocusedCell = function (id) {
        const el = document.getElementById(id);
        if (!el) return;
        const cell = el.querySelector('.rw-cell-focused');
        if (cell) cell.scrollIntoView({ block: 'nearest', inline: 'nearest' });
        const editor = cell && el.dataset.editorMode === 'LikeExcel' && cell.querySelector('.rw-cell-editor-container input, .rw-cell-editor-container textarea');
        if (editor) editor.focus({ preventScroll: true });
        else if (!el.contains(document.activeElement)) el.focus({ preventScroll: true });
    };

    // ======== RxDataGrid: #ID > .grid-container with a header table and a body table of tr.rx-row / td.rx-grid-cell
    const rxGrids = {};
    const rowItem = td => +td.parentElement.dataset.rowItemIndex;
    const colItem = td => +td.dataset.colItemIndex;
    let rxList = null; // the open code list of a combobox editor

    function rxCloseList() { if (rxList) { rxList.box.remove(); rxList = null; } }
    function rxOpenEditor(g, td) {
        const editor = td.querySelector('.rx-grid-cell-editor');
        if (!editor || !editor.classList.contains('d-none')) return;
        g.openTd = td;
        editor.classList.remove('d-none');
        const text = editor.parentElement.querySelector(':scope > .text-truncate');
        if (text) text.classList.add('d-none');
        const input = editor.querySelector('input.text-control');
        if (editor.dataset.controlType === 'decimal') input.value = input.value.replace(/,/g, '');
        if (editor.dataset.controlType === 'datetime' && window.flatpickr && !input._flatpickr) {
            flatpickr(input, { dateFormat: 'Y-m-d', allowInput: true, onClose: () => setTimeout(() => g.openTd === td && rxCloseEditor(g, false)) });
        }
        input.focus();
        input.select();
        if (/^combobox/.test(editor.dataset.controlType || '')) rxShowCodes(g, td, input);
    }
    // Focus left the open editor (the date calendar, while open, keeps it; its closing ends the edit).
    function rxBlurClose(g, td) {
        const fp = td.querySelector('input.text-control')._flatpickr;
        if (g.openTd === td && !td.contains(document.activeElement) && !(fp && fp.isOpen)) rxCloseEditor(g, false);
    }
    function rxCloseEditor(g, restore) {
        const td = g.openTd;
        if (!td) return;
        g.openTd = null;
        rxCloseList();
        const editor = td.querySelector('.rx-grid-cell-editor');
        if (!editor) return;
        const input = editor.querySelector('input.text-control');
        if (restore) input.value = editor.dataset.orgValue ?? editor.dataset.orgCodeName ?? '';
        editor.classList.add('d-none');
        const text = editor.parentElement.querySelector(':scope > .text-truncate');
        if (text) text.classList.remove('d-none');
        if (input._flatpickr) input._flatpickr.close();
        td.focus({ preventScroll: true });
    }
    // Combobox editors: the column's code items (getColumnCodes) listed under the input, filtered by the typed text.
    async function rxShowCodes(g, td, input) {
        const col = colItem(td);
        if (!g.codes[col]) g.codes[col] = (await g.ref.invokeMethodAsync('getColumnCodes', col)) || [];
        if (g.openTd !== td) return;
        rxCloseList();
        const box = document.createElement('div');
        box.className = 'rx-grid-code-list bg-body border shadow-sm overflow-auto';
        const r = input.getBoundingClientRect();
        Object.assign(box.style, { position: 'fixed', left: r.left + 'px', top: r.bottom + 'px', minWidth: r.width + 'px', maxHeight: '200px', zIndex: 10500 });
        document.body.appendChild(box);
        rxList = { box, td, input, items: [], index: -1 };
        rxFilterCodes(g, true); // all codes until the user types
        box.addEventListener('mousedown', e => {
            const item = e.target.closest('[data-code-index]');
            if (item) { e.preventDefault(); rxPickCode(g, rxList.items[+item.dataset.codeIndex]); }
        });
    }
    function rxFilterCodes(g, all) {
        if (!rxList) return;
        const word = all ? '' : rxList.input.value.trim().toLowerCase();
        const pick = c => (c.codeName ?? '') + '';
        rxList.items = g.codes[colItem(rxList.td)].filter(c => !word || pick(c).toLowerCase().includes(word) || String(c.codeValue ?? '').toLowerCase().includes(word));
        rxList.index = rxList.items.length ? 0 : -1;
        rxList.box.replaceChildren(...rxList.items.slice(0, 200).map((c, i) => {
            const div = document.createElement('div');
            div.className = 'px-2 py-1 cursor-pointer';
            div.dataset.codeIndex = i;
            div.textContent = pick(c);
            return div;
        }));
        rxMark();
    }
    function rxMark() {
        rxList.box.querySelectorAll('[data-code-index]').forEach(d => d.classList.toggle('bg-primary', +d.dataset.codeIndex === rxList.index));
    }
    function rxPickCode(g, code) {
        if (!code || !rxList) return;
        const td = rxList.td, editor = td.querySelector('.rx-grid-cell-editor');
        rxList.input.value = code.codeName ?? '';
        if (editor.dataset.controlType === 'combobox-mm') {
            g.ref.invokeMethodAsync('selectItemMaster', rowItem(td), colItem(td), code.codeID);
        } else {
            const hidden = editor.querySelector('input.value-control');
            hidden.value = code.codeValue ?? '';
            hidden.dispatchEvent(new Event('change', { bubbles: true }));
        }
        rxCloseEditor(g, false);
        g.ref.invokeMethodAsync('refresh');
    }
    // Search-item editors: Enter asks C# for the item of the typed text (one exact match, else the search popup).
    function rxSearchItem(g, td, input) {
        const word = input.value.trim();
        rxCloseEditor(g, false);
        g.ref.invokeMethodAsync('showSearchItem', rowItem(td), colItem(td), word ? [word] : [])
            .then(() => g.ref.invokeMethodAsync('refresh'));
    }
    function rxMoveCursor(g, td, key) {
        let target = null;
        if (key === 'ArrowLeft') target = td.previousElementSibling;
        else if (key === 'ArrowRight') target = td.nextElementSibling;
        else {
            let tr = td.parentElement;
            do { tr = key === 'ArrowUp' ? tr.previousElementSibling : tr.nextElementSibling; } while (tr && !tr.classList.contains('rx-row'));
            if (tr) target = tr.querySelector(`td[data-cell-index="${td.dataset.cellIndex}"]`) || tr.querySelector('td[data-cell-index]');
        }
        if (!target || !target.matches('td[data-cell-index]')) return;
        target.focus();
        if (target.parentElement !== td.parentElement) g.ref.invokeMethodAsync('setSelectedRow', rowItem(target));
    }
    function rxKey(g, e) {
        const td = e.target.closest('td.rx-grid-cell');
        if (!td || !g.el.contains(td)) return;
        const editing = g.openTd === td;
        if (editing) {
            const input = e.target;
            const type = td.querySelector('.rx-grid-cell-editor').dataset.controlType;
            if (rxList && (e.key === 'ArrowDown' || e.key === 'ArrowUp')) {
                e.preventDefault();
                rxList.index = Math.min(Math.max(rxList.index + (e.key === 'ArrowDown' ? 1 : -1), 0), rxList.items.length - 1);
                rxMark();
            } else if (e.key === 'Enter') {
                e.preventDefault();
                if (rxList) rxPickCode(g, rxList.items[rxList.index]);
                else if (type === 'searchitem') rxSearchItem(g, td, input);
                else rxCloseEditor(g, false);
            } else if (e.key === 'Escape') {
                e.preventDefault();
                rxCloseEditor(g, true);
            }
            return;
        }
        if (e.key === 'Enter' || e.key === 'F2') {
            if (td.querySelector('.rx-grid-cell-editor')) { e.preventDefault(); rxOpenEditor(g, td); }
        } else if (/^Arrow/.test(e.key) && g.el.dataset.useCursor === 'True') {
            e.preventDefault();
            rxMoveCursor(g, td, e.key);
        }
    }
    window.rxgrid = {
        init(id, ref) {
            const el = document.getElementById(id);
            if (!el) return;
            const g = rxGrids[id] = { el, ref, openTd: null, codes: {} };
            el.addEventListener('keydown', e => rxKey(g, e));
            el.addEventListener('dblclick', e => {
                const td = e.target.closest('td.rx-grid-cell');
                if (td && g.openTd !== td) rxOpenEditor(g, td);
            });
            el.addEventListener('input', e => {
                const td = g.openTd;
                if (!td || !td.contains(e.target)) return;
                const editor = td.querySelector('.rx-grid-cell-editor');
                if (editor.dataset.controlType === 'decimal') {
                    const len = +editor.dataset.controlDeicmalLength || 0;
                    let v = e.target.value.replace(/[^\d.-]/g, '');
                    const [int, dec] = v.split('.');
                    v = len > 0 && dec !== undefined ? int + '.' + dec.slice(0, len) : int;
                    if (v !== e.target.value) e.target.value = v;
                }
                if (rxList) rxFilterCodes(g);
            });
            el.addEventListener('click', e => {
                const clear = e.target.closest('.rx-grid-cell-editor [role=button]');
                if (!clear) return;
                const td = clear.closest('td');
                e.stopPropagation();
                clear.closest('.rx-grid-cell-editor').querySelectorAll('input').forEach(i => { i.value = ''; });
                rxCloseEditor(g, false);
                ref.invokeMethodAsync('clearCellValue', rowItem(td), colItem(td));
            }, true);
            el.addEventListener('focusout', e => {
                const td = g.openTd;
                if (!td || !td.contains(e.target) || td.contains(e.relatedTarget)) return;
                setTimeout(() => rxBlurClose(g, td), 150);
            });
            // the header table scrolls sideways with the body
            const content = el.querySelector('.content-container'), header = el.querySelector('.header-container');
            if (content && header) content.addEventListener('scroll', () => { header.scrollLeft = content.scrollLeft; });
            window.rxgrid.headerResize(id);
        },
        // The header cells take the widths of the first data row's cells.
        headerResize(id, reset) {
            const el = document.getElementById(id);
            if (!el) return;
            const head = el.querySelector('.header-container table'), body = el.querySelector('.main-content table');
            const row = body && body.querySelector('tr.rx-row');
            if (!head || !row) return;
            if (reset) head.querySelectorAll('th.rx-header-cell').forEach(th => { th.style.width = th.style.maxWidth = ''; });
            row.querySelectorAll('td[data-cell-index]').forEach(td => {
                const th = head.querySelector('th.rx-column-' + td.dataset.cellIndex);
                if (th) th.style.width = th.style.minWidth = th.style.maxWidth = td.getBoundingClientRect().width + 'px';
            });
            head.style.width = body.getBoundingClientRect().width + 'px';
        },
    };

    // ======== RxDataGridPopup: search box #InputID over the item grid #GridID; Enter applies the selected row
    window.rxgridpopup = {
        init(inputId, gridId, ref) {
            const input = document.getElementById(inputId), grid = document.getElementById(gridId);
            if (!input || !grid) return;
            setTimeout(() => { input.focus(); input.select(); }, 100);
            if (input.__rxPopup) return;
            input.__rxPopup = grid.__rxPopup = true;
            const firstCell = () => grid.querySelector('tr.rx-row td[data-cell-index]');
            const selectFirst = () => {
                const td = firstCell();
                const g = rxGrids[gridId];
                if (!td || !g) return Promise.resolve();
                td.focus();
                return g.ref.invokeMethodAsync('setSelectedRow', rowItem(td));
            };
            input.addEventListener('keydown', e => {
                if (e.key === 'ArrowDown') { e.preventDefault(); selectFirst(); }
                else if (e.key === 'Enter') {
                    e.preventDefault();
                    (grid.querySelector('tr.rx-row-selected') ? Promise.resolve() : selectFirst()).then(() => ref.invokeMethodAsync('setSelectedItem'));
                }
            });
            grid.addEventListener('keydown', e => {
                if (e.key === 'Enter' && grid.querySelector('tr.rx-row-selected')) { e.preventDefault(); ref.invokeMethodAsync('setSelectedItem'); }
            });
            // A row's own select button applies that row: the row is selected on mousedown, before the button's click.
            grid.addEventListener('mousedown', e => {
                const td = e.target.closest('button') && e.target.closest('tr.rx-row td[data-cell-index]');
                const g = rxGrids[gridId];
                if (td && g) g.ref.invokeMethodAsync('setSelectedRow', rowItem(td));
            });
        },
    };

    // ======== RxPopOver: the content (d-none while hidden) opens under its title; outside clicks and .rxpopover-close hide it
    function popShow(container, show) {
        if (!container || !container.classList) return;
        container.classList.toggle('d-none', !show);
        if (show) { const input = container.querySelector('input:not([type=hidden])'); if (input) input.focus(); }
    }
    window.rxpopover_init = function (container, parent) {
        if (!container || container.__rxPopover) return;
        container.__rxPopover = true;
        const outside = e => {
            if (!container.isConnected) { document.removeEventListener('mousedown', outside, true); return; }
            if (!container.contains(e.target) && !(parent && parent.contains(e.target))) popShow(container, false);
        };
        document.addEventListener('mousedown', outside, true);
        container.addEventListener('click', e => { if (e.target.closest('.rxpopover-close')) setTimeout(() => popShow(container, false)); });
    };
    window.rxpopover = function (container, parent, mode) {
        if (!container || !container.classList) return;
        popShow(container, mode === 'show' || (mode !== 'hide' && container.classList.contains('d-none')));
    };
    // ======== RxTreeView: a node is a drop target (the browser fires drop only where dragover is prevented)
    document.addEventListener('dragover', e => {
        if (e.target.closest && e.target.closest('.rx-tree-view-item')) e.preventDefault();
    });

    window.rxpopover_hide = function (id) {
        document.querySelectorAll('.' + CSS.escape(id) + ' .rx-popover-content').forEach(c => popShow(c, false));
    };
})();
