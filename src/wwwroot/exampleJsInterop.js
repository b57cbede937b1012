// JavaScript module that ExampleJsInterop imports on demand from ./_content/JalveTec.RxComponents/exampleJsInterop.js.
export function showPrompt(message) {
    return prompt(message);
}
