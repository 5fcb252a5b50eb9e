// The common components' browser side: Bootstrap's modal and tooltip on an element by its id, and the
// audiogram chart, drawn as SVG, that the audiogram pages show and edit. Bootstrap's bundle is loaded
// by the host page (the global bootstrap).

const element = id => (id ? document.getElementById(id) : null);

export function showModal(id) {
    const modal = element(id);
    if (!modal) {
        return false;
    }

    bootstrap.Modal.getOrCreateInstance(modal).show();
    return true;
}

export function hideModal(id) {
    bootstrap.Modal.getInstance(element(id))?.hide();
}

export function dispose(id) {
    bootstrap.Modal.getInstance(element(id))?.dispose();
}

export function initializeTooltip(id, title, placement) {
    const target = element(id);
    if (target) {
        bootstrap.Tooltip.getInstance(target)?.dispose();
        new bootstrap.Tooltip(target, { title, placement });
    }
}

export function hasTooltip(id) {
    return !!bootstrap.Tooltip.getInstance(element(id));
}

export function disposeTooltip(id) {
    bootstrap.Tooltip.getInstance(element(id))?.dispose();
}

// Audiogram charts by their element's id. The chart is square (its view box), frequency on a log axis
// from 125 Hz to 8 kHz, hearing level from -10 dB HL at the top to 120 at the bottom.
const charts = new Map();
const size = 400;
const frequencies = [125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000];
// AudiogramCurveType: the audiogram's curve of each type the charts show.
const curveNames = { 0: 'airConduction', 1: 'boneConduction', 2: 'unComfortableLevel', 8: 'mostComfortable' };
// The marker of each curve type, [right, left], unmasked then masked.
const markers = { 0: [['O', 'X'], ['\u25B3', '\u25A1']], 1: [['<', '>'], ['[', ']']], 2: [['U', 'U']], 8: [['M', 'M']] };
// EarSide: Left 1, Right 2.
const colors = { 1: '#1565c0', 2: '#c62828' };

function area(info) {
    const margin = info.margin ?? { top: 20, right: 20, bottom: 20, left: 20 };
    return { left: margin.left + 40, right: size - margin.right, top: margin.top, bottom: size - margin.bottom - 40 };
}

const octaves = frequency => Math.log2(frequency / 125) + 0.5;
const x = (plot, frequency) => plot.left + octaves(frequency) / 7 * (plot.right - plot.left);
const y = (plot, level) => plot.top + (level + 10) / 130 * (plot.bottom - plot.top);

function curvesOf(audiogram, side) {
    const points = {};
    for (const [type, name] of Object.entries(curveNames)) {
        points[type] = (audiogram?.[name]?.curvePoints ?? []).filter(p => Number.isFinite(p.intensity)).map(p => ({ ...p }));
    }
    return { side: audiogram?.side ?? side, points };
}

function add(parent, name, attributes, text) {
    const node = document.createElementNS('http://www.w3.org/2000/svg', name);
    for (const [key, value] of Object.entries(attributes)) {
        node.setAttribute(key, value);
    }
    if (text !== undefined) {
        node.textContent = text;
    }
    parent.append(node);
    return node;
}

function draw(chart) {
    const { svg, info } = chart;
    const plot = area(info);
    svg.replaceChildren();
    add(svg, 'rect', { x: plot.left, y: plot.top, width: plot.right - plot.left, height: plot.bottom - plot.top, fill: 'none', stroke: '#999' });
    for (const frequency of frequencies) {
        add(svg, 'line', { x1: x(plot, frequency), x2: x(plot, frequency), y1: plot.top, y2: plot.bottom, stroke: '#ddd' });
        if (Number.isInteger(Math.log2(frequency / 125))) {
            add(svg, 'text', { x: x(plot, frequency), y: plot.bottom + 16, 'text-anchor': 'middle', 'font-size': 12 },
                frequency < 1000 ? frequency : `${frequency / 1000}k`);
        }
    }
    for (let level = -10; level <= 120; level += 10) {
        add(svg, 'line', { x1: plot.left, x2: plot.right, y1: y(plot, level), y2: y(plot, level), stroke: '#ddd' });
        add(svg, 'text', { x: plot.left - 6, y: y(plot, level) + 4, 'text-anchor': 'end', 'font-size': 12 }, level);
    }
    add(svg, 'text', { x: (plot.left + plot.right) / 2, y: plot.bottom + 34, 'text-anchor': 'middle', 'font-size': 13 }, info.xLabel);
    add(svg, 'text', { transform: `translate(${plot.left - 32} ${(plot.top + plot.bottom) / 2}) rotate(-90)`, 'text-anchor': 'middle', 'font-size': 13 }, info.yLabel);

    const ranges = [...chart.ranges].sort((a, b) => a.frequency - b.frequency);
    if (ranges.length) {
        const edge = (range, level) => `${x(plot, range.frequency)},${y(plot, level)}`;
        const points = [...ranges.map(r => edge(r, r.minimum)), ...ranges.reverse().map(r => edge(r, r.maximum))];
        add(svg, 'polygon', { class: 'fitting-range', points: points.join(' '), fill: '#888', 'fill-opacity': 0.25 });
    }

    for (const audiogram of chart.audiograms) {
        const color = colors[audiogram.side] ?? '#333';
        const right = audiogram.side === 2 ? 0 : 1;
        for (const [type, curve] of Object.entries(audiogram.points)) {
            const sorted = [...curve].sort((a, b) => a.frequency - b.frequency);
            if (type === '0' && sorted.length > 1) {
                const line = sorted.map(p => `${x(plot, p.frequency)},${y(plot, p.intensity)}`).join(' ');
                add(svg, 'polyline', { points: line, fill: 'none', stroke: color });
            }
            for (const point of sorted) {
                const marker = markers[type][point.isMasked && markers[type][1] ? 1 : 0][right];
                add(svg, 'text', {
                    class: 'point', 'data-curve-type': type, 'data-frequency': point.frequency, 'data-intensity': point.intensity,
                    x: x(plot, point.frequency), y: y(plot, point.intensity) + 5, 'text-anchor': 'middle', 'font-size': 14, fill: color
                }, marker + (point.isNoResponse ? '\u2193' : ''));
            }
        }
    }
}

function setPoint(audiogram, point, curveType, remove) {
    const curve = (audiogram.points[curveType] ??= []);
    const index = curve.findIndex(p => p.frequency === point.frequency);
    if (index >= 0) {
        curve.splice(index, 1);
    }
    if (!remove) {
        curve.push({ ...point });
    }
}

// A click on an editable chart plots the current curve type's point at the nearest audiogram frequency
// and 5 dB step, or removes the point already there, once the page allows it.
async function plot(chart, event) {
    const { info, svg } = chart;
    const bounds = svg.getBoundingClientRect();
    const scale = Math.min(bounds.width, bounds.height) / size;
    const plotArea = area(info);
    const px = (event.clientX - bounds.left - (bounds.width - size * scale) / 2) / scale;
    const py = (event.clientY - bounds.top - (bounds.height - size * scale) / 2) / scale;
    if (!scale || px < plotArea.left || px > plotArea.right || py < plotArea.top || py > plotArea.bottom) {
        return;
    }

    const octave = (px - plotArea.left) / (plotArea.right - plotArea.left) * 7;
    const frequency = frequencies.reduce((best, f) => (Math.abs(octaves(f) - octave) < Math.abs(octaves(best) - octave) ? f : best));
    const level = Math.round(((py - plotArea.top) / (plotArea.bottom - plotArea.top) * 130 - 10) / 5) * 5;
    const dotNet = info.dotNetObjectReference;
    if (!await dotNet.invokeMethodAsync('CanPlotAudiogram')) {
        return;
    }

    const curveType = chart.curveType;
    const audiogram = chart.audiograms[0];
    const checked = id => element(id)?.checked ?? false;
    const point = { frequency, intensity: level, isMasked: checked(info.maskedCheckBoxId), isNoResponse: checked(info.noResponseCheckBoxId) };
    const remove = (audiogram.points[curveType] ?? []).some(p => p.frequency === frequency && p.intensity === level);
    setPoint(audiogram, point, curveType, remove);
    draw(chart);
    await dotNet.invokeMethodAsync('ChartUpdated', info.side, point, curveType, remove);
}

export function makeAudiogramChart(info) {
    disposeAudiogram(info.elementId);
    const host = element(info.elementId);
    if (!host) {
        return;
    }

    const svg = add(host, 'svg', { viewBox: `0 0 ${size} ${size}`, width: info.explicitWidth ?? '100%', height: info.explicitHeight ?? '100%' });
    const chart = {
        info,
        svg,
        curveType: 0,
        audiograms: info.audiograms.map(data => curvesOf(data.audiogram, info.side)),
        ranges: info.audiograms.flatMap(data => data.fittingRanges ?? [])
    };
    if (info.isEditable) {
        svg.addEventListener('click', event => plot(chart, event));
    }
    charts.set(info.elementId, chart);
    draw(chart);
}

export function setFittingRanges(chartId, ranges) {
    const chart = charts.get(chartId);
    if (chart) {
        chart.ranges = ranges ?? [];
        draw(chart);
    }
}

export function addPointToChart(chartId, point, curveType) {
    const chart = charts.get(chartId);
    if (chart) {
        setPoint(chart.audiograms[0], point, curveType, false);
        draw(chart);
    }
}

export function setCurveType(chartId, curveType) {
    const chart = charts.get(chartId);
    if (chart) {
        chart.curveType = curveType;
    }
}

// The audiogram takes the place of the chart's audiogram of the same side.
export function addAudiogramToChart(chartId, audiogram) {
    const chart = charts.get(chartId);
    if (chart) {
        const curves = curvesOf(audiogram, chart.info.side);
        chart.audiograms = [...chart.audiograms.filter(a => a.side !== curves.side), curves];
        draw(chart);
    }
}

export function clearChart(chartId) {
    const chart = charts.get(chartId);
    if (chart) {
        chart.audiograms.forEach(audiogram => (audiogram.points = {}));
        draw(chart);
    }
}

export function disposeAudiogram(chartId) {
    charts.get(chartId)?.svg.remove();
    charts.delete(chartId);
}
