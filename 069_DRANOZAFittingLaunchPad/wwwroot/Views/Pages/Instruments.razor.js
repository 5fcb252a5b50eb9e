// The catalog's order button: the product's order page in a new window.
export function openOrderUrl(url) {
    window.open(url, "_blank");
}
