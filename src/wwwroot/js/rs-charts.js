// 차트 컴포넌트(RsAmColumnChart, RsAmLineChart(v2), RsChartColumn/Line/Line2/Pareto/ParetoV2/Pareto2/Pie/
// SingleLine/Timeline/Timeline2, RsControlChart)가 호출하는 함수. apexcharts로 id 요소에 그린다.
// 한 요소에 차트 하나: 다시 그리면 이전 차트를 바꾸고, dispose/rschartDestroy가 지운다.
(function () {
    var charts = {};

    function destroy(id) {
        var chart = charts[id];
        if (chart) {
            delete charts[id];
            chart.destroy();
        }
    }

    function draw(id, options) {
        destroy(id);
        var el = document.getElementById(id);
        if (!el) return null;
        options.chart = Object.assign({ height: el.clientHeight || 350, toolbar: { show: false }, zoom: { enabled: false } }, options.chart);
        var chart = new ApexCharts(el, options);
        charts[id] = chart;
        chart.render();
        return chart;
    }

    function time(value) {
        return new Date(String(value).replace(' ', 'T')).getTime();
    }

    function defined(obj) {
        Object.keys(obj).forEach(function (k) { if (obj[k] == null) delete obj[k]; });
        return obj;
    }

    // RsChartSeries: 날짜 점(DateItem)이 있으면 그것을, 없으면 Data를 Labels 순서대로
    function toSeries(option, date) {
        return (option.series || []).map(function (s) {
            var points = s.dateItem && s.dateItem.length
                ? s.dateItem.map(function (p) { return { x: time(p.x), y: p.y }; })
                : s.data.map(function (y, i) { return { x: date ? time(option.labels[i]) : option.labels[i], y: y }; });
            return { name: s.name, type: s.type, data: points };
        });
    }

    // 선/막대 혼합 차트 (RsChartOption의 Title, Labels, Series, XAxis)
    function lineOptions(option, extra, date) {
        date = date || (option.series || []).some(function (s) { return s.dateItem && s.dateItem.length; });
        var xaxis = Object.assign({}, option.xAxis, { labels: { datetimeUTC: false } });
        if (date) xaxis.type = 'datetime';
        return {
            chart: { type: 'line' },
            title: { text: option.title || '' },
            series: toSeries(option, date).concat(extra || []),
            xaxis: xaxis,
            stroke: { width: 2 }
        };
    }

    // 비교 시리즈(RsCompareChartSeries: X가 날짜)를 더하고, 컴포넌트가 계산한 Yaxis를 비교 시리즈마다 하나씩 쓴다
    window.rschartRender = function (id, option, objects, compareSeries) {
        var extra = (compareSeries || []).filter(function (s) { return s.data.length > 0; }).map(function (s) {
            return { name: s.name, type: s.type, data: s.data.map(function (p) { return { x: time(p.x), y: p.y }; }) };
        });
        var o = lineOptions(option, extra, extra.length > 0);
        var own = o.series.length - extra.length, shown = {};
        o.yaxis = o.series.map(function (s, i) {
            if (i < own) return { seriesName: o.series[0].name, show: i === 0 };
            var y = option.yaxis[i - own] || {};
            var show = !shown[y.opposite];
            shown[y.opposite] = true;
            return defined({ seriesName: s.name, opposite: y.opposite, min: y.min, max: y.max, show: show });
        });
        draw(id, o);
    };

    // KPI 차트: 비교 시리즈(RsCompareChartSeries2: X가 문자열), Y축 하나(min~max), DotCount = 소수점 자리수
    window.rskpichartRender = function (id, option, objects, compareSeries) {
        var extra = (compareSeries || []).filter(function (s) { return s.data.length > 0; }).map(function (s) {
            return { name: s.name, type: s.type, data: s.data.map(function (p) { return { x: p.x, y: p.y }; }) };
        });
        var o = lineOptions(option, extra, false);
        var y = option.yaxis[0] || {};
        var format = function (v) { return v == null ? '' : Number(v).toFixed(option.dotCount || 0); };
        o.yaxis = defined({ min: y.min, max: y.max, labels: { formatter: format } });
        o.tooltip = { y: { formatter: format } };
        draw(id, o);
    };

    // 호출하는 쪽이 apexcharts 옵션을 직접 넘긴다: obj1에 obj2, obj3을 덧붙여 그린다
    window.rschart_render = function (id, obj1, obj2, obj3) {
        draw(id, Object.assign({}, obj1, obj2, obj3));
    };

    window.rsSinglechartRender = function (id, option) {
        draw(id, lineOptions(option));
    };

    // 관리도: 시리즈와 UCL/LCL 선(값이 있을 때), Y축은 한계선이 보이도록 넓힌다
    window.rsControlchartRender = function (id, option) {
        var o = lineOptions(option);
        var limits = [['UCL', option.ucl], ['LCL', option.lcl]].filter(function (l) { return l[1] != null; });
        var values = limits.map(function (l) { return l[1]; });
        o.annotations = {
            yaxis: limits.map(function (l) {
                return { y: l[1], borderColor: '#f1416c', strokeDashArray: 4, label: { text: l[0] + ' ' + l[1], style: { color: '#fff', background: '#f1416c' } } };
            })
        };
        o.yaxis = {
            min: function (min) { return Math.min.apply(null, [min].concat(values)); },
            max: function (max) { return Math.max.apply(null, [max].concat(values)); }
        };
        draw(id, o);
    };

    // 파레토: 카운트(막대, 왼쪽 축)와 백분율/점유율(선, 오른쪽 0~100% 축)
    window.rschartParetoRender = function (id, option) {
        var series = toSeries(option, false);
        draw(id, {
            chart: { type: 'line' },
            title: { text: option.title || '' },
            series: series,
            xaxis: Object.assign({}, option.xAxis),
            yaxis: series.map(function (s, i) {
                return i === 0 ? { seriesName: s.name } : { seriesName: series[1].name, opposite: true, min: 0, max: 100, show: i === 1 };
            }),
            stroke: { width: 2 }
        });
    };
    window.rschartParetoV2Render = window.rschartParetoRender;

    // RsChartPareto2: [{ title, count }] 순서대로 막대와 누적 백분율 선
    window.KTChartsWidget16 = {
        databind: function (id, items) {
            var total = items.reduce(function (a, i) { return a + i.count; }, 0), sum = 0;
            draw(id, {
                chart: { type: 'line' },
                series: [
                    { name: '카운트', type: 'column', data: items.map(function (i) { return { x: i.title, y: i.count }; }) },
                    { name: '백분율', type: 'line', data: items.map(function (i) { sum += i.count; return { x: i.title, y: total ? Math.round(sum / total * 100) : 0 }; }) }
                ],
                yaxis: [{}, { opposite: true, min: 0, max: 100 }],
                stroke: { width: 2 }
            });
        }
    };

    // 타임라인: 이름별 행에 FrDate~ToDate 막대, X축은 Min~Max
    function timeline(id, vm, v2) {
        var groups = {};
        vm.items.forEach(function (i) {
            var name = v2 ? i.workStatusName || '' : '';
            (groups[name] = groups[name] || []).push({
                x: i.name,
                y: [time(i.frDate), time(i.toDate)],
                fillColor: (v2 && i.colorOption) || (i.status ? '#50cd89' : '#f1416c')
            });
        });
        var min = time(vm.min), max = time(vm.max);
        draw(id, {
            chart: { type: 'rangeBar' },
            plotOptions: { bar: { horizontal: true, rangeBarGroupRows: true } },
            series: Object.keys(groups).map(function (name) { return { name: name, data: groups[name] }; }),
            xaxis: { type: 'datetime', min: min > 0 ? min : undefined, max: max > 0 ? max : undefined, labels: { datetimeUTC: false } },
            legend: { show: v2 }
        });
    }
    window.rschartTimelineRender = function (id, vm) { timeline(id, vm, false); };
    window.rschartTimelineRenderV2 = function (id, vm) { timeline(id, vm, true); };

    window.rschartDestroy = function (id) { destroy(id); };

    // RsChartColumn / RsChartPie: ViewModel { data: [{ category, value }], type }
    window.rsAmColumnChartRender = function (id, vm) {
        draw(id, { chart: { type: 'bar' }, series: [{ name: '', data: vm.data.map(function (d) { return { x: d.category, y: d.value }; }) }] });
    };
    window.rsAmPieChartRender = function (id, vm) {
        draw(id, {
            chart: { type: vm.type || 'pie' },
            series: vm.data.map(function (d) { return d.value; }),
            labels: vm.data.map(function (d) { return d.category; })
        });
    };

    // RsAmColumnChart(막대: ItemName별 ItemValue)와 RsAmLineChart(v2)(선: 시각별 ItemWeight, 없으면 ItemValue).
    // init/initLine이 빈 차트를 만들고 databind/dataAdd가 점을 채운다(최대 maxCount개).
    function amInit(id, option, type) {
        var chart = draw(id, {
            chart: { type: type },
            title: { text: option.title || '' },
            series: [{ name: option.title || '', data: [] }],
            xaxis: { type: 'category' },
            noData: { text: '' }
        });
        if (chart) {
            chart.rsLine = type === 'line';
            chart.rsData = [];
        }
    }

    function amPoints(chart) {
        return chart.rsData.map(function (d) {
            return chart.rsLine
                ? { x: d.createDateString, y: d.itemWeight != null ? d.itemWeight : d.itemValue }
                : { x: d.itemName != null ? d.itemName : d.category, y: d.itemValue };
        });
    }

    // RsAmChartCL의 Lcl/Avg/Ucl 선(0은 없는 값)
    function amLines(cl) {
        return [['LCL', cl.lcl, '#f1416c'], ['AVG', cl.avg, '#50cd89'], ['UCL', cl.ucl, '#f1416c']].filter(function (l) { return l[1]; });
    }

    window.RsAmColChart = {
        init: function (id, option) { amInit(id, option, 'bar'); },
        initLine: function (id, option) { amInit(id, option, 'line'); },
        databind: function (id, data, maxCount) {
            var chart = charts[id];
            if (!chart) return;
            chart.rsData = maxCount ? data.slice(-maxCount) : data.slice();
            chart.updateSeries([{ data: amPoints(chart) }]);
        },
        dataAdd: function (id, item, maxCount) {
            var chart = charts[id];
            if (!chart) return;
            chart.rsData.push(item);
            if (chart.rsData.length > maxCount) chart.rsData.splice(0, chart.rsData.length - maxCount);
            chart.updateSeries([{ data: amPoints(chart) }]);
        },
        // 막대 차트: 값에 가장 가까운 항목 위에 세로선
        updateDataXRange: function (id, cl) {
            var chart = charts[id];
            if (!chart) return;
            var names = amPoints(chart).map(function (p) { return p.x; }).filter(function (x) { return !isNaN(parseFloat(x)); });
            chart.updateOptions({
                annotations: {
                    xaxis: names.length === 0 ? [] : amLines(cl).map(function (l) {
                        var near = names.reduce(function (a, b) { return Math.abs(parseFloat(b) - l[1]) < Math.abs(parseFloat(a) - l[1]) ? b : a; });
                        return { x: near, borderColor: l[2], strokeDashArray: 4, label: { text: l[0] + ' ' + l[1] } };
                    })
                }
            });
        },
        // 선 차트: 가로선, Y축은 선이 보이도록 넓힌다
        updateDataYRange: function (id, cl) {
            var chart = charts[id];
            if (!chart) return;
            var lines = amLines(cl), values = lines.map(function (l) { return l[1]; });
            chart.updateOptions({
                annotations: {
                    yaxis: lines.map(function (l) { return { y: l[1], borderColor: l[2], strokeDashArray: 4, label: { text: l[0] + ' ' + l[1] } }; })
                },
                yaxis: {
                    min: function (min) { return Math.min.apply(null, [min].concat(values)); },
                    max: function (max) { return Math.max.apply(null, [max].concat(values)); }
                }
            });
        },
        dispose: function (id) { destroy(id); }
    };
})();
