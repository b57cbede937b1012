// Stand-in for the ViewerJsBlazor package's script: makes the image zoomable with viewer.js (loaded by the page).
export function init(image, options) {
    if (image && window.Viewer) new window.Viewer(image, options || {});
}
