// 083's AccordionItem.razor.js: node accordion.mjs <case>, by tests/DRANOZA.Tests/WebScriptsTests.cs.
import assert from 'node:assert/strict';
import { dotNetObject, input, page, run, settle } from './browser.mjs';
import * as js from '../../083_DRANOZAWebCommonComponents/wwwroot/AccordionItem.razor.js';

await run({
    // The item's markup (input: the component's markup and its setupEventListeners arguments) opened and
    // closed through its header: the component hears each collapse event, and nothing once its listeners
    // are removed. Prints the methods called.
    async toggle() {
        const dotNet = dotNetObject({});
        const { body, args: [id] } = input(dotNet);
        page(`<div id="parent">${body}</div>`);
        js.setupEventListeners(id, dotNet);
        const header = document.querySelector(`#${id} .accordion-button`);
        header.click();
        await settle();
        header.click();
        await settle();
        js.removeEventListeners(id);
        header.click();
        await settle();
        js.removeEventListeners('none');
        js.setupEventListeners('none', dotNet);
        console.log(JSON.stringify(dotNet.calls.map(([method]) => method)));
    }
});
