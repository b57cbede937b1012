// Stand-in for the Toolbelt.Blazor.FileDropZone package's script: files dropped on the zone go to its file input.
export function init(zone) {
    zone.addEventListener('dragover', e => e.preventDefault());
    zone.addEventListener('drop', e => {
        const input = zone.querySelector('input[type=file]');
        if (!input) return;
        e.preventDefault();
        input.files = e.dataTransfer.files;
        input.dispatchEvent(new Event('change', { bubbles: true }));
    });
}
