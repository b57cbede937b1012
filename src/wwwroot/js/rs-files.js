// Browser side of the file components: file inputs (RsFileUpload, RwFileUpload, RwImageUpload), the camera of
// RsFileUpload (startVideo, stopVideo, getFrame, changeVideo), RwReportViewer (rwReportViewer_*) and
// BaseComponent.LoadScript (loadScript). Plain script, global names.
(function () {
    'use strict';

    window.triggerClick = function (el) {
        if (el && el.click) el.click();
        return null;
    };
    window.triggerFileInputClick = function (id) {
        const el = document.getElementById(id);
        if (el) el.click();
    };

    // ---- camera: <video id="videoFeed"> and <canvas id="currentFrame">
    const streams = {};
    const cameras = async () => (await navigator.mediaDevices.enumerateDevices()).filter(d => d.kind === 'videoinput');
    async function element(id) {
        for (let i = 0; i < 20 && !document.getElementById(id); i++) await new Promise(r => setTimeout(r, 50));
        return document.getElementById(id);
    }
    // Resolves true when camera number idx plays in the video element, false without a camera or permission.
    window.startVideo = async function (videoId, idx) {
        try {
            const video = await element(videoId);
            if (!video || !navigator.mediaDevices) return false;
            window.stopVideo(videoId);
            const device = (await cameras())[idx || 0];
            const stream = await navigator.mediaDevices.getUserMedia({ video: device && device.deviceId ? { deviceId: { exact: device.deviceId } } : true, audio: false });
            streams[videoId] = stream;
            video.srcObject = stream;
            await video.play();
            return true;
        } catch (e) {
            console.warn('startVideo', e);
            return false;
        }
    };
    window.stopVideo = function (videoId) {
        const stream = streams[videoId];
        if (stream) stream.getTracks().forEach(t => t.stop());
        delete streams[videoId];
        const video = document.getElementById(videoId);
        if (video) video.srcObject = null;
        return true;
    };
    // The camera button (data-camera-idx) switches to the next camera.
    window.changeVideo = async function (button, videoId) {
        const count = (await cameras()).length;
        if (count < 2) return;
        const idx = ((+button.dataset.cameraIdx || 0) + 1) % count;
        button.dataset.cameraIdx = idx;
        await window.startVideo(videoId, idx);
    };
    // The current frame as a PNG data URL, handed to ProcessImage.
    window.getFrame = function (videoId, canvasId, ref) {
        const video = document.getElementById(videoId), canvas = document.getElementById(canvasId);
        if (!video || !canvas) return null;
        canvas.getContext('2d').drawImage(video, 0, 0, canvas.width, canvas.height);
        const url = canvas.toDataURL('image/png');
        ref.invokeMethodAsync('ProcessImage', url);
        return url;
    };

    // ---- RwReportViewer: the report arrives as base64 (PDF or xlsx)
    function blobOf(base64, type) {
        const bin = atob(base64), bytes = new Uint8Array(bin.length);
        for (let i = 0; i < bin.length; i++) bytes[i] = bin.charCodeAt(i);
        return new Blob([bytes], { type });
    }
    const XLSX = 'application/vnd.openxmlformats-officedocument.spreadsheetml.sheet';
    window.rwReportViewer_show = function (frameId, base64, print) {
        const frame = document.getElementById(frameId);
        if (!frame || !base64) return;
        if (frame.__rwUrl) URL.revokeObjectURL(frame.__rwUrl);
        frame.__rwUrl = URL.createObjectURL(blobOf(base64, base64.startsWith('JVBER') ? 'application/pdf' : XLSX));
        if (print) frame.addEventListener('load', () => window.rwReportViewer_print(frameId), { once: true });
        frame.src = frame.__rwUrl;
    };
    window.rwReportViewer_print = function (frameId) {
        const frame = document.getElementById(frameId);
        if (!frame || !frame.contentWindow) return;
        frame.contentWindow.focus();
        frame.contentWindow.print();
    };
    window.rwReportViewer_download = function (fileName, base64) {
        if (!base64) return;
        const url = URL.createObjectURL(blobOf(base64, /\.pdf$/i.test(fileName) ? 'application/pdf' : XLSX));
        const a = document.createElement('a');
        a.href = url;
        a.download = fileName;
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(() => URL.revokeObjectURL(url), 10000);
    };

    // ---- BaseComponent.LoadScript: true once the script is loaded (or was already on the page)
    window.loadScript = function (path) {
        return new Promise(resolve => {
            if (Array.from(document.scripts).some(s => s.getAttribute('src') === path)) return resolve(true);
            const s = document.createElement('script');
            s.src = path;
            s.onload = () => resolve(true);
            s.onerror = () => { s.remove(); resolve(false); };
            document.head.appendChild(s);
        });
    };
})();
