// 083's components.js: node components.mjs <case>, by tests/DRANOZA.Tests/WebScriptsTests.cs.
import assert from 'node:assert/strict';
import { dotNetObject, input, page, run, settle } from './browser.mjs';
import * as js from '../../083_DRANOZAWebCommonComponents/wwwroot/js/components.js';

await run({
    // A dialog's modal shown and hidden, a tooltip made and disposed; an id no element has does nothing.
    async bootstrap() {
        page('<div class="modal fade" id="dialog" tabindex="-1"><div class="modal-dialog"></div></div><button id="info">i</button>');
        const modal = document.getElementById('dialog');
        assert.equal(js.showModal('dialog'), true);
        await settle();
        assert.ok(modal.classList.contains('show') && document.body.classList.contains('modal-open'));
        js.hideModal('dialog');
        await settle();
        assert.ok(!modal.classList.contains('show'));
        js.dispose('dialog');
        assert.equal(bootstrap.Modal.getInstance(modal), null);

        js.initializeTooltip('info', 'Hint', 'right');
        assert.equal(js.hasTooltip('info'), true);
        document.getElementById('info').dispatchEvent(new window.MouseEvent('mouseover'));
        await settle();
        assert.equal(document.querySelector('.tooltip[data-popper-placement=right]').textContent, 'Hint');
        js.disposeTooltip('info');
        assert.equal(js.hasTooltip('info'), false);

        assert.equal(js.showModal('none'), false);
        js.hideModal('none');
        js.dispose('none');
        js.initializeTooltip('none', 'Hint', 'top');
        js.disposeTooltip('none');
        assert.equal(js.hasTooltip('none'), false);
    },

    // The audiogram page's chart (input: the page's markup and its makeAudiogramChart arguments): made
    // twice, the patient's point shown masked, a point added, ranges shaded, a click plotting the curve
    // type's point with the check boxes' flags, a second click removing it, a third refused by the page
    // plotting nothing; unknown or disposed ids do nothing. Prints the ChartUpdated arguments of the
    // first click.
    async chart() {
        const answers = { CanPlotAudiogram: true };
        const dotNet = dotNetObject(answers);
        const { body, args: [info] } = input(dotNet);
        page(body);
        const id = info.elementId;
        const points = () => document.querySelectorAll(`#${id} svg .point`).length;
        js.makeAudiogramChart(info);
        js.makeAudiogramChart(info);
        assert.equal(document.querySelectorAll(`#${id} svg`).length, 1);
        assert.equal(points(), 1);
        // The patient's stored point, masked: the left ear's masked air conduction marker.
        assert.equal(document.querySelector(`#${id} .point`).textContent, '\u25A1');
        js.addPointToChart(id, { frequency: 1000, intensity: 40, isMasked: false, isNoResponse: false }, 1);
        js.setFittingRanges(id, [{ frequency: 500, minimum: 10, maximum: 60 }, { frequency: 4000, minimum: 30, maximum: 90 }]);
        assert.equal(points(), 2);
        assert.equal(document.querySelectorAll(`#${id} .fitting-range`).length, 1);

        const svg = document.querySelector(`#${id} svg`);
        svg.getBoundingClientRect = () => ({ left: 0, top: 0, width: 400, height: 400 });
        // Where the axes' labels 2k (Hz) and 50 (dB HL) stand.
        const tick = (label, axis) => +[...svg.querySelectorAll('text')].find(t => t.textContent === label).getAttribute(axis);
        const click = () => svg.dispatchEvent(new window.MouseEvent('click', { clientX: tick('2k', 'x'), clientY: tick('50', 'y') }));
        document.getElementById(info.maskedCheckBoxId).checked = true;
        js.setCurveType(id, 0);
        click();
        await settle();
        assert.deepEqual(dotNet.calls, [['CanPlotAudiogram'], ['ChartUpdated', 1, { frequency: 2000, intensity: 50, isMasked: true, isNoResponse: false }, 0, false]]);
        assert.equal(points(), 3);
        click();
        await settle();
        assert.deepEqual(dotNet.calls[3].slice(3), [0, true]);
        assert.equal(points(), 2);
        answers.CanPlotAudiogram = false;
        click();
        await settle();
        assert.equal(dotNet.calls.length, 5);
        assert.equal(points(), 2);

        js.clearChart(id);
        assert.equal(points(), 0);
        js.addAudiogramToChart(id, info.audiograms[0].audiogram);
        assert.equal(points(), 1);
        js.disposeAudiogram(id);
        assert.equal(document.querySelector(`#${id} svg`), null);
        js.disposeAudiogram(id);
        js.clearChart(id);
        js.setCurveType(id, 0);
        js.setFittingRanges(id, []);
        js.addPointToChart(id, { frequency: 1000, intensity: 40 }, 0);
        js.addAudiogramToChart(id, info.audiograms[0].audiogram);
        js.makeAudiogramChart({ ...info, elementId: 'none' });
        console.log(JSON.stringify(dotNet.calls[1].slice(1)));
    }
});
