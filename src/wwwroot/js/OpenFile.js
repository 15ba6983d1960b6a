// Saves the bytes (a Uint8Array from .NET's byte[]) as a file with that name.
export function saveAsFile(fileName, bytes) {
    const url = URL.createObjectURL(new Blob([bytes], { type: "application/octet-stream" }));
    const enlace = document.createElement("a");
    enlace.href = url;
    enlace.download = fileName;
    document.body.appendChild(enlace);
    enlace.click();
    enlace.remove();
    URL.revokeObjectURL(url);
}
