// A page in jsdom with Bootstrap's bundle loaded, as the host pages load it. The modules under test run
// in node against it through the globals a browser gives (window, document, bootstrap).
import { readFileSync } from 'node:fs';
import { createRequire } from 'node:module';
import { JSDOM } from 'jsdom';

export function page(body) {
    const dom = new JSDOM(`<!DOCTYPE html><body>${body}</body>`, { runScripts: 'outside-only', pretendToBeVisual: true });
    dom.window.eval(readFileSync(createRequire(import.meta.url).resolve('bootstrap/dist/js/bootstrap.bundle.js'), 'utf8'));
    Object.assign(globalThis, { window: dom.window, document: dom.window.document, bootstrap: dom.window.bootstrap });
    return dom.window;
}

// Bootstrap ends a modal's or tooltip's transition on a timer.
export const settle = () => new Promise(resolve => setTimeout(resolve, 50));

// A .NET object as Blazor hands it to JS: invokeMethodAsync records each call and answers from answers.
export function dotNetObject(answers) {
    const calls = [];
    return { calls, invokeMethodAsync: async (method, ...args) => (calls.push([method, ...args]), answers[method]) };
}

// What the test gives on standard input (JSON); a .NET object reference in it becomes dotNet.
export function input(dotNet) {
    const text = readFileSync(0, 'utf8');
    return text ? JSON.parse(text, (key, value) => (value?.__dotNetObject ? dotNet : value)) : {};
}

// Runs the case named by the first argument.
export async function run(cases) {
    await cases[process.argv[2]]();
}
