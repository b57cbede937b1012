// Stand-in for the BlazorDownloadFile package's script: saves the bytes as a file through a blob link.
export function downloadFile(fileName, bytes, contentType) {
    const url = URL.createObjectURL(new Blob([bytes], { type: contentType || 'application/octet-stream' }));
    const a = document.createElement('a');
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    setTimeout(() => URL.revokeObjectURL(url), 1000);
}
