// RsDatePicker(flatpickr), RsSelect2(jquery + select2), RsTag(tagify)가 호출하는 함수.
// 고른 값은 dotNetRef.invokeMethodAsync("Change_Value", ...)로 돌려준다.

// RsDatePickerTypes: Single, Range, RangeWithTime, RangePredefined, Flatpickr
var RsDatePicker = {
    localDate: function (value) {
        if (!value) return null;
        // "yyyy-MM-dd"는 UTC로 읽히므로 시각을 붙여 현지 날짜로 읽는다
        return new Date(value.length === 10 ? value + 'T00:00:00' : value);
    },
    options: function (type, disabledays, minDate) {
        var range = type === 1 || type === 2 || type === 3;
        return {
            mode: range ? 'range' : 'single',
            enableTime: type === 2,
            dateFormat: type === 2 ? 'Y-m-d H:i' : 'Y-m-d',
            // C#은 "yyyy-MM-dd - yyyy-MM-dd"를 " - "로 나눈다
            locale: Object.assign({}, flatpickr.l10ns.ko, { rangeSeparator: ' - ' }),
            disable: disabledays && disabledays.length ? [function (d) { return disabledays.indexOf(d.getDay()) >= 0; }] : [],
            minDate: RsDatePicker.localDate(minDate)
        };
    },
    dates: function (type, fr, to) {
        var range = type === 1 || type === 2 || type === 3;
        return range ? [RsDatePicker.localDate(fr), RsDatePicker.localDate(to)] : RsDatePicker.localDate(fr);
    },
    init: function (id, type, dotNet, method, disabledays, fr, to, minDate) {
        var el = document.getElementById(id);
        if (!el) return;
        if (el._flatpickr) el._flatpickr.destroy();
        var options = RsDatePicker.options(type, disabledays, minDate);
        options.defaultDate = RsDatePicker.dates(type, fr, to);
        options.onChange = function (selected) {
            if (selected.length === 0 || (options.mode === 'range' && selected.length < 2)) return;
            // 단일 날짜는 시작과 끝이 같다
            dotNet.invokeMethodAsync(method, selected[0].toISOString(), selected[selected.length - 1].toISOString());
        };
        flatpickr(el, options);
    },
    // C#의 날짜가 바뀌었을 때: 표시만 바꾸고 Change_Value는 부르지 않는다
    update: function (id, type, dotNet, fr, to, disabledays, minDate) {
        var el = document.getElementById(id);
        if (!el) return;
        if (!el._flatpickr) {
            RsDatePicker.init(id, type, dotNet, 'Change_Value', disabledays, fr, to, minDate);
            return;
        }
        var options = RsDatePicker.options(type, disabledays, minDate);
        el._flatpickr.set('disable', options.disable);
        el._flatpickr.set('minDate', options.minDate);
        el._flatpickr.setDate(RsDatePicker.dates(type, fr, to), false);
    }
};

var RsSelect2 = {
    init: function (id, type, dotNet, method) {
        var $el = $('#' + id);
        if ($el.length === 0) return;
        if ($el.hasClass('select2-hidden-accessible')) $el.select2('destroy');
        // 모달 안에서는 검색창이 포커스를 받도록 모달에 붙인다
        var $modal = $el.closest('.modal');
        $el.select2({ width: '100%', dropdownParent: $modal.length ? $modal : $(document.body) });
        $el.off('change.rs').on('change.rs', function () {
            dotNet.invokeMethodAsync(method, $el.val());
        });
    },
    // C#의 값을 보여준다(Change_Value는 부르지 않는다)
    refresh: function (id, value) {
        $('#' + id).val(value == null ? null : String(value)).trigger('change.select2');
    },
    clear: function (id) {
        $('#' + id).val(null).trigger('change.select2');
    }
};

var RsTag = {
    init: function (id, type, dotNet, method) {
        var el = document.getElementById(id);
        if (!el) return;
        if (el.__tagify) el.__tagify.destroy();
        // 태그는 쉼표로 이은 문자열로 입력란에 쓰고 Change_Value로 보낸다
        var tagify = new Tagify(el, {
            originalInputValueFormat: function (values) { return values.map(function (v) { return v.value; }).join(','); }
        });
        // 값을 C#이 넣을 때(DataBind)도 change가 나므로, 사용자가 태그 입력란을 누르거나 키를 친 뒤의 change만 보낸다
        var byUser = false;
        var mark = function () { byUser = true; };
        tagify.DOM.scope.addEventListener('pointerdown', mark, true);
        tagify.DOM.scope.addEventListener('keydown', mark, true);
        tagify.on('change', function (e) {
            if (!byUser) return;
            byUser = false;
            dotNet.invokeMethodAsync(method, e.detail.value);
        });
    }
};
