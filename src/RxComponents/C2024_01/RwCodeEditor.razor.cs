/*
 * Edits a string property of an object in a Monaco C# editor shown inside a window, and writes the
 * text back on save. Show records the object and property path, loads that property into the
 * editor, then opens the window. Save reads the editor text, sets it on the same object through
 * EntityHelper, raises OnValueChanged and closes the window. The editor and window references are
 * captured while rendering, so they are only usable after the first render.
 */
namespace JalveTec.RxComponents.C2024_01;

using System;
using System.Threading.Tasks;
using BlazorDownloadFile;
using BlazorMonaco;
using BlazorMonaco.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.Component;
using JalveTec.Services;

[Route("/codeditor")]
public class RwCodeEditor : ComponentBase
{
	/// <summary>
	/// Raised after every save with an empty string, not the edited text, so a listener has to read
	/// the new value from the edited object itself.
	/// </summary>
	[Parameter] public EventCallback<string> OnValueChanged { get; set; }
	/// <summary>
	/// Assigned by the reference capture in the render tree and null until then, which is why each
	/// method that uses it checks for null first.
	/// </summary>
	StandaloneCodeEditor _editor = null;
	/// <summary>
	/// Property path handed to EntityHelper for both the read in OnEditorInit and the write in
	/// Save, so both touch the same property of ItemSource.
	/// </summary>
	string Path { get; set; }
	object ItemSource { get; set; }
	RwWindow Window { get; set; }

	[Inject] AppDataService AppDataSvc { get; set; } = null;
	[Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
	[Inject] NavigationManager NavManager { get; set; } = null;
	[Inject] CommonJSRuntime JS { get; set; } = null;
	[Inject] IKTTheme KTTheme { get; set; } = null;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<RwWindow>(0);
		builder.AddComponentParameter(1, "Title", "JalveTec :: 코드편집기");
		builder.AddComponentParameter(2, "Width", 800);
		builder.AddComponentParameter(3, "Height", 900);
		builder.AddComponentParameter(4, "UseEscKey", false);
		builder.AddComponentParameter(5, "ChildContent", new RenderFragment(content =>
		{
			content.OpenElement(6, "div");
			content.AddAttribute(7, "class", "dock-vpanel h-100");

			content.OpenElement(8, "div");
			content.AddAttribute(9, "class", "dock-content p-5");
			content.OpenComponent<StandaloneCodeEditor>(10);
			content.AddComponentParameter(11, "Id", "editor-1");
			content.AddComponentParameter(12, "CssClass", "rounded overflow-hidden");
			// The editor is created empty, and its text arrives later through OnEditorInit or
			// SetValue.
			content.AddComponentParameter(13, "ConstructionOptions", new Func<StandaloneCodeEditor, StandaloneEditorConstructionOptions>(EditorConstructionOptions));
			// If Show ran before the editor existed, this reload at init fills in the value that
			// Show could not set.
			content.AddComponentParameter(14, "OnDidInit", EventCallback.Factory.Create(this, OnEditorInit));
			content.AddComponentParameter(15, "OnDidChangeModelContent", EventCallback.Factory.Create<ModelContentChangedEvent>(this, OnDidChangeModelContent));
			content.AddComponentReferenceCapture(16, value => _editor = (StandaloneCodeEditor)value);
			content.CloseComponent();
			content.CloseElement();

			content.OpenElement(18, "div");
			content.AddAttribute(19, "class", "dock-bottom  d-flex justify-content-end px-5 pb-5");
			content.OpenComponent<RsButton>(20);
			content.AddComponentParameter(21, "Class", "btn btn-min w-100px btn-dark rounded");
			content.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, Save));
			content.AddComponentParameter(23, "ChildContent", new RenderFragment(label =>
			{
				label.AddMarkupContent(24, "<span>저장</span>");
			}));
			content.CloseComponent();
			content.CloseElement();

			content.CloseElement();
		}));
		builder.AddComponentReferenceCapture(25, value => Window = (RwWindow)value);
		builder.CloseComponent();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);
		if (firstRender)
		{
		
		}
	}

	StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
	{
		return new StandaloneEditorConstructionOptions
		{
			AutomaticLayout = true,
			Language = "csharp",
			Theme = "vs-dark",
			Value = string.Empty,
			ScrollBeyondLastLine = false,
			FontSize = 14,
			LineNumbers = "on",
			RoundedSelection = true,
			WordWrap = "on",
			Minimap = new EditorMinimapOptions
			{
				Enabled = true
			},
			AutoIndent = "advanced",
			QuickSuggestions = new QuickSuggestionsOptions
			{
				Other = "on",
				Comments = "on",
				Strings = "on"
			},
			MatchBrackets = "always"
		};
	}

	protected override async Task OnParametersSetAsync()
	{
		await base.OnParametersSetAsync();
	}

	/// <summary>
	/// Item and path must be assigned before OnEditorInit, because it reads them to load the
	/// editor.
	/// </summary>
	public async Task Show(object item, string path)
	{
		this.ItemSource = item;
		this.Path = path;

		await OnEditorInit();
		await InvokeAsync(StateHasChanged);
		Window?.Open();
	}

	async Task Save()
	{
		// Without an editor or item nothing is written, but the callback still fires and the
		// window still closes.
		if (_editor != null && ItemSource != null)
		{
			var edit_value = await _editor.GetValue();
			EntityHelper.SetPropValue(ItemSource, Path, edit_value);
		}
		await OnValueChanged.InvokeAsync(string.Empty);

		Window.Close();
		StateHasChanged();
	}

	async Task OnEditorInit()
	{
		if (_editor != null)
		{
			// The cast requires the property to hold a string or null; a value of any other type
			// throws InvalidCastException.
			var init_value = (string)EntityHelper.GetPropValue(ItemSource, Path);
			// An empty or null property empties the editor, so no text is left over from the
			// previous item.
			await _editor.SetValue(init_value ?? string.Empty);
		}

	}

	private async Task OnDidChangeModelContent(ModelContentChangedEvent e)
	{

	}

	/// <summary>
	/// Changes only the editor text; the item is not updated until Save.
	/// </summary>
	public async Task SetValue(string value)
	{
		if (_editor != null)
			await _editor.SetValue(value);
	}
}
