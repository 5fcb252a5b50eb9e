// Bootstrap's collapse events on an accordion item's body, handed to the component's .NET methods.
const events = {
    "show.bs.collapse": "OnAccordionExpanding",
    "shown.bs.collapse": "OnAccordionExpanded",
    "hide.bs.collapse": "OnAccordionCollapsing",
    "hidden.bs.collapse": "OnAccordionCollapsed"
};
const listeners = new Map();

export function setupEventListeners(id, dotNetRef) {
    const collapse = document.getElementById(id)?.querySelector(".accordion-collapse");
    if (collapse) {
        const handlers = Object.entries(events).map(([event, method]) => [event, () => dotNetRef.invokeMethodAsync(method)]);
        handlers.forEach(([event, handler]) => collapse.addEventListener(event, handler));
        listeners.set(id, { collapse, handlers });
    }
}

export function removeEventListeners(id) {
    const item = listeners.get(id);
    item?.handlers.forEach(([event, handler]) => item.collapse.removeEventListener(event, handler));
    listeners.delete(id);
}
