// The patient export: the stream .NET hands over, saved by the browser under the given file name.
export async function downloadFile(fileName, streamRef) {
    const url = URL.createObjectURL(new Blob([await streamRef.arrayBuffer()]));
    const anchor = document.createElement("a");
    anchor.href = url;
    anchor.download = fileName ?? "";
    anchor.click();
    URL.revokeObjectURL(url);
}
