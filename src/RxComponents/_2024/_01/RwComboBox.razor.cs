/*
 * A Blazor combo box, built by hand through RenderTreeBuilder, that binds the property named by
 * Path on ItemSource to one entry chosen from ItemsSource. Typed text is captured on input,
 * refiltered on key-up against FilterFields plus DisplayField, and shown in pages of 100 in a
 * fixed-position list that is placed through JS interop; key-down moves the highlight, selects or
 * closes. Choosing an entry writes its ValueField into ItemSource and raises ValueChanged, while
 * blur either resolves free text to an exact display match or reverts it. Each parameter set pulls
 * the bound value back through UpdateInputValue. An optional F3 window offers a grid search whose
 * chosen row goes through the same SelectOption path.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using RxMES.Core.Model.System;
using System.Linq;
using System.Threading.Tasks;
using JalveTec.Common.AppCommon;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents.C2024_01;
using JalveTec.Services;
using Elvavo.RxControls.Data;
using Elvavo.RxControls.Data.Entity;

namespace JalveTec.RxComponents._2024._01
{
    public class RwComboBox : BaseComponent, IAsyncDisposable
    {
        [Parameter]
        public string Class { get; set; } = "";        // default value for Class

        [Parameter]
        public string InputClass { get; set; } = "";        // default value for InputClass

        [Parameter]
        public string ItemsClass { get; set; } = "";        // default value for ItemsClass

        [Parameter]
        public string TemplateClass { get; set; } = "";        // default value for TemplateClass

        [Parameter]
        public string DropDownButtonClass { get; set; } = "";// default value for DropDownButtonClass

        /// <summary>
        /// Bound model object: SelectOption and ClearSelection write the chosen value into its
        /// property named by Path, and UpdateInputValue reads that property back to find the
        /// current item.
        /// </summary>
        [Parameter]
        public object ItemSource { get; set; }
        /// <summary>
        /// The candidate entries; each is read by reflection-style GetPropValue for ValueField,
        /// DisplayField and the FilterFields names.
        /// </summary>
        [Parameter]
        public IEnumerable<object> ItemsSource { get; set; }
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }
        [Parameter]
        public string ValueField { get; set; }
        [Parameter]
        public string DisplayField { get; set; }
        [Parameter]
        public string DisplayContent { get; set; }
        [Parameter]
        public string FilterFields { get; set; }
        [Parameter]
        public string Placeholder { get; set; } = "";        // default value for Placeholder
        [Parameter]
        public EventCallback<RxComboBoxEvent> ValueChanged { get; set; }
        [Parameter]
        public bool UseFilter { get; set; } = true;        // default value for UseFilter
        [Parameter]
        public bool UseClearButton { get; set; } = true;        // default value for UseClearButton
        [Parameter]
        public bool UseDropdownButton { get; set; } = true;        // default value for UseDropdownButton
        [Parameter]
        public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }
        [Parameter]
        public bool UseFilterWindow { get; set; } = false;
        [Parameter]
        public string FilterFieldName { get; set; }
        [Parameter]
        public int FilterWindowWidth { get; set; } = 500;
        [Parameter]
        public int FilterWindowHeight { get; set; } = 700;
        [Parameter]
        public string PreventKeys { get; set; }
        [Parameter]
        public bool GridCellMode { get; set; } = false;

        [Inject]
        AppDataService AppDataSvc { get; set; } = null;
        [Inject]
        IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject]
        NavigationManager NavManager { get; set; } = null;
        [Inject]
        CommonJSRuntime JS { get; set; } = null;
        [Inject]
        IKTTheme KTTheme { get; set; } = null;
        [CascadingParameter]
        private BaseLayout MainLayout { get; set; }

        /// <summary>
        /// Drives whether the options list is rendered; cleared by InternalCloseOptions,
        /// CloseOptions, ToggleOptions and F3.
        /// </summary>
        private bool ShowOptions = false;

        string ComponentUniqueId = Guid.NewGuid().ToString();
        /// <summary>
        /// Backing state for the F3 filter window: the search text, grid columns and the single
        /// picked row.
        /// </summary>
        ComponentViewMdoel ViewModel { get; set; } = new ComponentViewMdoel();

        private RwWindow FilterWindow { get; set; }
        private ElementReference _textInput;
        private ElementReference _comboboxElement;
        private DotNetObjectReference<RwComboBox> _dotNetReference;

        /// <summary>
        /// True when rows exist past the current page, which renders the "Load more..." row.
        /// </summary>
        private bool _hasMoreOptions;
        private List<object>? _filteredOptions;     // Options matching the typed text (paged like ItemsSource); cleared when the list closes
        private readonly string _elementId = $"rwcombobox_{Guid.NewGuid():N}";
        /// <summary>
        /// The rows actually rendered: at most _pageSize entries taken from _filteredOptions, or
        /// from ItemsSource when no filter result is held.
        /// </summary>
        private List<object> _visibleOptions = [];
        private string _optionsStyle = "";
        /// <summary>
        /// Compared by reference in the render loop to mark the selected row, so a reloaded
        /// ItemsSource with equal but new objects shows no selected mark.
        /// </summary>
        private object? _selectedItem = null;
        private string _selectedDisplay = "";
        /// <summary>
        /// Last value synced with the model; starts as "" so UpdateInputValue resolves the item on
        /// first load unless the bound value equals "" under EntityHelper.ValueEquals.
        /// </summary>
        private object _selectedValue = "";
        /// <summary>
        /// Gates the "show" class so the list stays hidden until UpdateOptionsPosition has produced
        /// _optionsStyle; OnWindowResize resets it to force a recalculation.
        /// </summary>
        private bool _isOptionsPositionUpdated = false;
        private int _pageSize = 100;                // Number of items to load at once
        private int _currentPage = 0;               // Track the current "page" of options
        private int _selectedIndex = -1;        // Default: no selection
        private string? _previousDisplay = null; // 유효성 검사에 사용할 이전 값
        /// <summary>
        /// Snapshot of the text at focus time; blur and grid-mode key-up compare against it to tell
        /// whether the user actually edited the text.
        /// </summary>
        private string _focusedText = string.Empty;
        private bool _isCarbon = false;
        /// <summary>
        /// One-shot flag set after a filter-window pick so the refocus that follows does not reopen
        /// the list; TextBox_OnFocus consumes and clears it.
        /// </summary>
        private bool _IsFilterSelected = false;
        /// <summary>
        /// With UseFilter off the text cannot be typed, so a value can only come from the list, the
        /// filter window or the clear button.
        /// </summary>
        private bool _isInputReadOnly { get => IsReadOnly || !UseFilter; } // 읽기 전용 여부


        /// <summary>
        /// Sequence numbers are fixed per call site, as the diffing in RenderTreeBuilder requires,
        /// so branches keep distinct numbers even when they open the same element type.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", _elementId);
            __builder.AddAttribute(2, "class", "rw-combobox-container gap-3 d-flex align-items-center " + this.Class + " " + (IsReadOnly ? "disabled" : ""));
            __builder.AddAttribute(3, "tabindex", "0");
            __builder.AddElementReferenceCapture(4, __value => { this._comboboxElement = __value; });
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "dock-wpanel w-100");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "dock-content position-relative");
            // 입력창 스타일링
            bool showTemplate = false;
            // The template view replaces the input only when filtering is off and DisplayContent
            // is set; the input is then hidden with d-none but still rendered, so _textInput and
            // its handlers stay attached.
            string input_class = "";
            if (UseFilter)
            {
                showTemplate = false;
            }
            else
            {
                if (!string.IsNullOrEmpty(DisplayContent))
                {
                    input_class = "d-none";
                    showTemplate = true;
                }
                else
                    showTemplate = false;
            }

            // 입력문 컨테이너
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "style", "position: relative;");
            // 입력창
            __builder.OpenElement(11, "input");
            // Focus, blur, key-down and key-up together drive the whole open, filter, select and
            // close cycle; oninput below only updates _selectedDisplay.
            __builder.AddAttribute(12, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, TextBox_OnFocus));
            __builder.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, TextBox_OnBlur));
            __builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, TextBox_OnKeyDown));
            __builder.AddAttribute(15, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, TextBox_OnKeyUp));
            __builder.AddAttribute(16, "type", "text");
            __builder.AddAttribute(17, "class", "rw-textbox rw-textbox-input " + input_class + " " + InputClass + " " + (IsReadOnly ? "disabled" : ""));
            __builder.AddAttribute(18, "style", UseDropdownButton ? "" : "border-right: 1px solid rgba(var(--bs-gray-300-rgb), 1) !important");
            __builder.AddAttribute(19, "placeholder", Placeholder);     // Placeholder
            // Blazor renders a false boolean attribute by omitting it, so readonly appears only
            // when _isInputReadOnly is true.
            __builder.AddAttribute(20, "readonly", _isInputReadOnly);
            __builder.AddAttribute(21, "data-rw-type", "ComboBox");
            // _selectedDisplay Source
            __builder.AddAttribute(22, "value", _selectedDisplay);
            // The binder updates _selectedDisplay on every input event, before key-up runs
            // FilterItems, so filtering always sees the latest typed text.
            __builder.AddAttribute(23, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _selectedDisplay = __value, _selectedDisplay));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddElementReferenceCapture(24, __value => _textInput = __value);
            __builder.CloseElement();
            // The F3 badge is purely visual; pointer-events: none lets clicks fall through to the
            // input underneath.
            if (UseFilterWindow)
            {
                __builder.AddMarkupContent(25, @"<span style=""
                                        position: absolute;
                                        top: 4px;
                                        right: 20px;
                                        background-color: #ebebeb;
                                        color: #000000;
                                        font-size: 0.65rem;
                                        font-weight: bold;
                                        padding: 2px 5px;
                                        border-radius: 6px;
                                        box-shadow: 0 0 2px rgba(0,0,0,0.3);
                                        pointer-events: none;
                                "">
                            F3
                        </span>");
            }
            __builder.CloseElement();
            // 템플리트 스타일링
            // Template 사용하여 선택된 출력        
            // - Template 출력 폴백
            //     - 입력창을 숨기고 템플리트창 사용
            if (showTemplate == true)
            {
                __builder.OpenElement(26, "div");
                // Clicking the template runs the same handler as focusing the input, opening the
                // list (outside grid cell mode) even though the input itself is hidden.
                __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TextBox_OnFocus));
                __builder.AddAttribute(28, "class", "template-cotainer " + TemplateClass);
                // With no selection the placeholder text is shown in the template area instead of
                // rendering the template against null.
                if (_selectedItem != null)
                {
                    // Template 렌더링 처리
                    string razorContent = RxEntityTemplateParser.RenderWithRazorEngine(DisplayContent, _selectedItem, showTemplate, null, null);
                    __builder.AddContent(29, (MarkupString)razorContent);
                }
                else // 입력 템플릿으로 표시
                {
                    __builder.OpenElement(30, "div");
                    __builder.AddAttribute(31, "class", "template-item-container text-gray-400 fst-italic");
                    __builder.AddContent(32, this.Placeholder);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
            // The clear button appears only when there is text to clear and the control is
            // editable; clicking it clears the bound value and refocuses the input.
            if (!string.IsNullOrEmpty(_selectedDisplay) && !IsReadOnly && UseClearButton)
            {
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "w-20px d-flex align-items-center justify-content-center position-absolute h-100 cursor-pointer");
                __builder.AddAttribute(35, "style", "right:0;top:0");
                __builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearValue));
                // Stops the click from reaching enclosing elements such as the container, so
                // clearing does not also trigger their click handling.
                __builder.AddEventStopPropagationAttribute(37, "onclick", true); // JavaScript 이벤트 전파 방지
                __builder.AddMarkupContent(38, @"<i class=""fa-sharp fa-light fa-circle-xmark w-fs-10 pt-1""></i>");
                __builder.CloseElement();
            }
            __builder.CloseElement(); // dock-content

            // 오른쪽 도크: 드롭다운 버튼
            if (UseDropdownButton)
            {
                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "dock-right rx-combo-toggle w-35px d-flex align-items-center justify-content-center " + DropDownButtonClass + " " + (IsReadOnly ? "disabled" : ""));
                __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOptions));
                if (_isCarbon == true)
                {
                    // For Carbon
                    __builder.OpenElement(42, "i");
                    __builder.AddAttribute(43, "class", "carbon-icon carbon-icon--caret--down " + (IsReadOnly ? "icon-disabled" : ""));
                    __builder.CloseElement();
                }
                else
                {
                    // For Keenthemes
                    __builder.AddMarkupContent(44, "<i class=\"fa-duotone fa-solid fa-caret-down\"></i>");
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The list is never rendered while read-only, even if ShowOptions is left true.
            if (ShowOptions && !IsReadOnly)
            {
                __builder.OpenElement(45, "div");
                // Until the position is computed the container renders without "show", which keeps
                // it from flashing at an unpositioned spot.
                __builder.AddAttribute(46, "class", $"options-container {(_isOptionsPositionUpdated ? "show" : "")}");
                __builder.AddAttribute(47, "style", _optionsStyle);

                // Display visible options
                for (int i = 0; i < _visibleOptions.Count; i++)
                {
                    var option = _visibleOptions[i];
                    // Object == here is reference equality; _selectedIndex is the keyboard
                    // highlight and is independent of the selection.
                    bool isSelected = option == _selectedItem; // Check if this option is selected
                    bool isHighlighted = i == _selectedIndex; // Check if this option is highlighted
                    __builder.OpenElement(48, "div");        // Options starting
                    // These ids are what key-down passes to scrollIntoViewIfNeeded, so they must
                    // stay index-based to match _selectedIndex.
                    __builder.AddAttribute(49, "id", $"rwcombobox-item-{i}");
                    __builder.AddAttribute(50, "class", $"option-item {(showTemplate == true ? "option-template-item" : "")} {(isSelected ? "selected" : "")} {(isHighlighted ? "highlighted" : "")} " + ItemsClass);
                    // The lambda captures the local option per iteration, so each row selects its
                    // own entry.
                    __builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectOption(option)));
                    __builder.SetKey($"rwcombobox-{ComponentUniqueId}-item-{i}");

                    // Render the option content based on DisplayContent
                    if (!string.IsNullOrEmpty(DisplayContent))
                    {
                        string itemContent = RxEntityTemplateParser.RenderWithRazorEngine(DisplayContent, option, true, null, null);
                        __builder.AddContent(52, (MarkupString)itemContent);
                    }
                    else
                    {
                        __builder.AddContent(53, GetDisplayValue(option));
                    }
                    __builder.CloseElement();
                } // Ending for

                // Render "Load more..." if there are more options
                if (_hasMoreOptions)
                {
                    // PreventDefault and StopPropagation keep this click from acting like an
                    // option click or bubbling further; LoadMoreOptions then swaps in the next
                    // page.
                    __builder.OpenElement(54, "div");
                    __builder.AddAttribute(55, "class", "option-item load-more");
                    __builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadMoreOptions));
                    __builder.AddEventPreventDefaultAttribute(57, "onclick", true); // 기본 동작 차단
                    __builder.AddEventStopPropagationAttribute(58, "onclick", true); // 이벤트 전파 차단
                    __builder.AddMarkupContent(59, @"
                    Load more...
                ");
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Filter Window
            if (UseFilterWindow)
            {
                // The filter window is rendered only when UseFilterWindow is set; otherwise
                // FilterWindow stays null and F3 only hides the list.
                __builder.OpenComponent<RwWindow>(60);
                __builder.AddComponentParameter(61, "Title", "■ 데이터 검색");
                __builder.AddComponentParameter(62, "Width", FilterWindowWidth);
                __builder.AddComponentParameter(63, "Height", FilterWindowHeight);
                __builder.AddComponentParameter(64, "CssClass", "filter-window");
                __builder.AddComponentParameter(65, "OnOpen", EventCallback.Factory.Create<string>(this, OnFilterWindowOpen));
                __builder.AddComponentParameter(66, "Overlay", true);
                __builder.AddAttribute(67, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenElement(68, "div");
                    __builder2.AddAttribute(69, "class", "dock-vpanel p-5");
                    // Dock Top
                    __builder2.OpenElement(70, "div");
                    __builder2.AddAttribute(71, "class", "dock-top border-top border-2 border-gray-900");
                    __builder2.OpenElement(72, "div");
                    __builder2.AddAttribute(73, "class", "border-bottom border-0 border-gray-900");
                    __builder2.OpenComponent<RwTextBox>(74);
                    __builder2.AddComponentParameter(75, "Type", RwTextBoxType.TextBox);
                    __builder2.AddComponentParameter(76, "Class", "h-50px fw-900 w-fs-14");
                    __builder2.AddComponentParameter(77, "Placeholder", "검색하세요");
                    // Two-way binding goes through ViewModel.Search via Path; FiterWindowSearch
                    // reads that property when the text box reports a change.
                    __builder2.AddComponentParameter(78, "ItemSource", ViewModel);
                    __builder2.AddComponentParameter(79, "Path", "Search");
                    __builder2.AddComponentParameter(80, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyDown));
                    __builder2.AddComponentParameter(81, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyUp));
                    __builder2.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<object>(this, FiterWindowSearch));
                    __builder2.AddComponentReferenceCapture(83, __value => FilterTextBox = (RwTextBox)__value);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(84, "\r\n            ");
                    // Dock Content
                    __builder2.OpenElement(85, "div");
                    __builder2.AddAttribute(86, "class", "dock-content bg-white border-bottom border-2 border-gray-900");
                    __builder2.AddAttribute(87, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyDown));
                    __builder2.AddAttribute(88, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyUp));
                    __builder2.OpenComponent<RwDataGrid>(89);
                    __builder2.AddComponentParameter(90, "ItemsSource", ItemsSource);
                    __builder2.AddComponentParameter(91, "CellClick", EventCallback.Factory.Create<CellClickEventArgs>(this, OnFilterDataGridClick));
                    // Columns are filled once on first render from FilterFieldName; until then
                    // both grids get an empty column list.
                    __builder2.AddComponentParameter(92, "Columns", ViewModel.Columns);
                    __builder2.AddComponentParameter(93, "PageSize", 50);
                    __builder2.AddComponentParameter(94, "UsePager", true);
                    __builder2.AddComponentReferenceCapture(95, __value => FilterGrid = (RwDataGrid)__value);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(96, "\r\n            ");
                    __builder2.AddMarkupContent(97, "<div class=\"dock-bottom pt-3\"><div class=\"ms-2 rounded-top w-100px bg-dark d-flex align-items-center justify-content-center h-26px\">선택 항목</div></div>\r\n            ");
                    __builder2.OpenElement(98, "div");
                    __builder2.AddAttribute(99, "class", "dock-bottom min-h-100px border-top border-bottom border-1 border-gray-900");
                    // Shows ViewModel.SelectedItems, which holds at most one row because every
                    // writer clears it before adding.
                    __builder2.OpenComponent<RwDataGrid>(100);
                    __builder2.AddComponentParameter(101, "ItemsSource", ViewModel.SelectedItems);
                    __builder2.AddComponentParameter(102, "RowClass", "bg-light-primary");
                    __builder2.AddComponentParameter(103, "Columns", ViewModel.Columns);
                    __builder2.AddComponentReferenceCapture(104, __value => FilterSelectedGrid = (RwDataGrid)__value);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(105, "\r\n            ");
                    __builder2.OpenElement(106, "div");
                    __builder2.AddAttribute(107, "class", "dock-bottom border-top border-1 border-gray-900 pt-5");
                    __builder2.OpenElement(108, "div");
                    __builder2.AddAttribute(109, "class", "d-flex justify-content-end");
                    // The apply button gets an OnClick only when a row is picked; the gray variant
                    // below has no handler, so clicking it does nothing.
                    if (ViewModel.SelectedItems.FirstOrDefault() != null)
                    {
                        __builder2.OpenComponent<JalveTec.RxComponents.Component.RsButton>(110);
                        __builder2.AddComponentParameter(111, "Class", "btn btn-min btn-primary");
                        __builder2.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create(this, ApplyCode));
                        __builder2.AddAttribute(113, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            __builder3.AddMarkupContent(114, "적용");
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        __builder2.OpenComponent<JalveTec.RxComponents.Component.RsButton>(115);
                        __builder2.AddComponentParameter(116, "Class", "btn btn-min btn-gray-300");
                        __builder2.AddAttribute(117, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            __builder3.AddMarkupContent(118, "적용");
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                ));
                __builder.AddComponentReferenceCapture(119, __value => FilterWindow = (RwWindow)__value);
                __builder.CloseComponent();
            }
        }

        #region Save ComponentId
        private RwDataGrid? FilterGrid { get; set; }
        private RwDataGrid? FilterSelectedGrid { get; set; }
        private RwTextBox? FilterTextBox { get; set; }

        /// <summary>
        /// Rebinds the search grid with the current search text as its filter string whenever the
        /// filter text box reports a value change.
        /// </summary>
        private async void FiterWindowSearch()
        {
            await FilterGrid.DataBind(new RwGridDataBindOptions() { FilterString = ViewModel.Search });
        }

        /// <summary>
        /// Waits before using FilterTextBox, whose reference and element come from the window's
        /// rendered content, then focuses it and registers arrow keys and F3 with
        /// rwPreventKeyInput.
        /// </summary>
        private async void OnFilterWindowOpen()
        {
            await Task.Delay(500);
            FilterTextBox.Focus();
            await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "window.rwPreventKeyInput", FilterTextBox.TextBoxElement, new[] { "ArrowUp", "ArrowDown", "F3" });
        }

        /// <summary>
        /// Arrow keys move the grid's current row while focus stays in the search box; the
        /// re-render reflects the moved highlight.
        /// </summary>
        private async void FilterTextBoxOnkeyDown(KeyboardEventArgs e)
        {
            Console.WriteLine("FilterTextBoxOnkeyDown " + e.Key);
            if (e.Key == "ArrowDown")
            {
                FilterGrid.MoveDown();
            }
            else if (e.Key == "ArrowUp")
            {
                FilterGrid.MoveUp();
            }
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Enter works in two steps: the first copies the grid's current row into SelectedItems,
        /// and a second Enter on that same row applies it. Escape empties the picked row.
        /// </summary>
        private async void FilterTextBoxOnkeyUp(KeyboardEventArgs e)
        {
            Console.WriteLine(" FilterTextBoxOnkeyUp " + e.Key);
            if (e.Key == "Enter")
            {
                if (FilterGrid?.SelectedItem != null)
                {
                    // 기존 대상이 아니면 선택된 대상을 다시 검색대상으로 넘기고
                    // 원하는 대상이 발견되면 Enter를 치면 대상이 선택되며 종료
                    if (FilterGrid.SelectedItem == ViewModel.SelectedItems.FirstOrDefault())
                    {
                        // Closes the window before selecting so the refocus below lands on the
                        // combo box input; the flag set next suppresses the list that focus would
                        // open.
                        FilterWindow.Close();
                        await SelectOption(ViewModel.SelectedItems.FirstOrDefault());

                        // KeyUp가 발생하고 있으므로 다음 KeyUp을 방지하기 위해 플래그 설정
                        _IsFilterSelected = true;
                        // Focus 설정
                        await JS.TryInvokeVoidAsync("rwtext_setfocus", this._textInput, true);

                    }
                    else
                    {
                        // A different row was highlighted, so it replaces the picked row and the
                        // bottom grid is rebound to show it.
                        ViewModel.SelectedItems.Clear();
                        ViewModel.SelectedItems.Add(FilterGrid.SelectedItem);
                        await FilterSelectedGrid.DataBind(null);
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }
            else if (e.Key == "Escape")
            {
                // Escape only clears the picked row; the window itself stays open.
                ViewModel.SelectedItems.Clear();
                await FilterSelectedGrid.DataBind(null);
                await InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// Same apply sequence as the second Enter: close the window, select the picked row, set
        /// the one-shot focus flag, then refocus the input.
        /// </summary>
        private async void ApplyCode()
        {
            if (this.ViewModel.SelectedItems.FirstOrDefault() != null)
            {
                FilterWindow.Close();
                await SelectOption(ViewModel.SelectedItems.FirstOrDefault());
                _IsFilterSelected = true;
                // Focus 설정
                await JS.TryInvokeVoidAsync("rwtext_setfocus", this._textInput, true);
                return;
            }
        }

        /// <summary>
        /// Clicking any cell picks its row for the bottom grid; applying still needs the button or
        /// a second Enter.
        /// </summary>
        private async void OnFilterDataGridClick(CellClickEventArgs e)
        {
            ViewModel.SelectedItems.Clear();
            ViewModel.SelectedItems.Add(e.Item);
            await FilterSelectedGrid.DataBind(null);
            await InvokeAsync(StateHasChanged);
        }
        #endregion
        #region Load
        /// <summary>
        /// Skips everything once after a filter-window pick; otherwise records the text for later
        /// edit detection, positions the list and opens it unless GridCellMode is set.
        /// </summary>
        private async System.Threading.Tasks.Task TextBox_OnFocus()
        {
            // 값을 선택하고 Focus가 발생하면 Focus를 무시함
            if (_IsFilterSelected)
            {
                // Consumed here so only the single focus caused by the pick is ignored.
                _IsFilterSelected = false;
                return;
            }
            // Blur and grid-mode key-up treat any later difference from this snapshot as a user
            // edit.
            _focusedText = _selectedDisplay;
            // show the options container unless in grid cell mode
            await UpdateOptionsPosition();
            // In grid cell mode the list opens only from key-up once text is typed, so entering a
            // cell does not pop it open.
            if (!GridCellMode)
            {
                ShowOptions = true;
            }
            _selectedIndex = -1; // Reset selected index
            StateHasChanged();
        }

        private async Task OnInputChange(Microsoft.AspNetCore.Components.ChangeEventArgs e)
        {

            _selectedDisplay = e.Value?.ToString() ?? "";
            await FilterItems();
            ShowOptions = true;
            Console.WriteLine($" OnInputChange {_selectedDisplay}, ShowOptions {ShowOptions}");
        }
        /// <summary>
        /// Builds the keyword list, matches each item by requiring every keyword to appear in at
        /// least one filter field, then resets paging to the first 100 results. Example: 250
        /// matches show 0–99 and set _hasMoreOptions.
        /// </summary>
        private async Task FilterItems()
        {
            // With no ItemsSource the previous options and paging are left unchanged.
            if (ItemsSource == null) return;
            // **검색 조건 준비**
            var keywords = new List<string>();
            // A space fails the initials check, so this branch only sees text without spaces and
            // yields one keyword of its initials, or none when the text is empty; no keywords
            // means All returns true and every item passes.
            if (IsInitialOnly(_selectedDisplay)) // 입력된 텍스트의 초성일 경우 대상 리스트를 초성으로 변환
            {
                // 각 단어를 초성으로 변환하여 키워드에 추가
                keywords = _selectedDisplay
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(keyword => HangulHelper.ExtractInitials(keyword))
                    .ToList();
            }
            else
            {
                // 초성이 아닌 경우 일반 텍스트 검색
                keywords.Add(_selectedDisplay);
            }
            // **필드 필터링 준비**
            var fieldsToFilter = (FilterFields ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(field => field.Trim())
                .ToList();

            // DisplayField를 추가 (중복 방지)
            if (!fieldsToFilter.Contains(DisplayField))
            {
                // DisplayField is always searched, so with FilterFields unset the filter matches
                // on the displayed text alone.
                fieldsToFilter.Add(DisplayField);
            }

            // 필터링된 옵션 리스트 생성
            var filteredOptions = ItemsSource.Where(item =>
                keywords.All(keyword => fieldsToFilter.Any(field =>
                {
                    // Fields that are missing or not strings yield null and never match, so
                    // numeric fields listed in FilterFields are effectively ignored.
                    var fieldValue = item.GetPropValue(field) as string;
                    return fieldValue != null &&
                           (IsInitialOnly(keyword)
                               ? HangulHelper.ExtractInitials(fieldValue)
                                   .Contains(keyword, StringComparison.OrdinalIgnoreCase)
                               : fieldValue.Contains(keyword, StringComparison.OrdinalIgnoreCase));
                }))
            ).ToList();
            // Reset pagination
            _currentPage = 0;
            // The full result is kept so UpdateVisibleOptions and LoadMoreOptions page through it
            // rather than through ItemsSource; _selectedIndex is not reset, so a highlight moved
            // on key-down survives the refilter from the same key's key-up.
            _filteredOptions = filteredOptions;
            _visibleOptions = [.. filteredOptions.Take(_pageSize)];
            _hasMoreOptions = filteredOptions.Count > _pageSize;
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// True when every character lies in the range the inline comment calls initial consonants;
        /// an empty string is also true because All over no characters succeeds.
        /// </summary>
        private static bool IsInitialOnly(string word)
        {
            return word.All(c => c >= 0x3131 && c <= 0x314E); // 모든 문자가 초성인지 확인
        }
        /// <summary>
        /// After a short wait closes the list, then settles the text: unchanged or already matching
        /// text is kept, blank text clears the value, exact display matches are selected, anything
        /// else reverts.
        /// </summary>
        private async Task TextBox_OnBlur()
        {
            // Blur 발생함 옵션 메뉴가 출력되지 않게 처리함
            await Task.Delay(200);

            // The wait above lets a click on an option, which arrives after blur, run SelectOption
            // before the list is removed here.
            InternalCloseOptions();
            // If the text is unchanged since focus, or is the display of the item just chosen
            // (a click or Enter on an option), the current selection is kept without re-matching.
            if (_focusedText == _selectedDisplay || (_selectedItem != null && _selectedDisplay == GetDisplayValue(_selectedItem)))
            {
                // 이전 값과 비교하여서 입력된 값이 있는지 확인함
                return;
            }
            // Whitespace-only text counts as clearing the value, which resets the model property
            // to null and raises ValueChanged with null.
            if (string.IsNullOrWhiteSpace(_selectedDisplay))
            {
                // Spece Bar만 입력된 경우 Clear 처리함
                await ClearSelection();
            }
            else
            {
                // Matching ignores case, so typing "apple" selects an item displayed as "Apple"; a
                // partial entry like "App" has no match and falls through to revert.
                var exactMatch = FindExactMatch(_selectedDisplay);
                if (exactMatch != null)
                {
                    // 선택된 대상이 없는 경우 리스트에서 값을 찾아 정확히 일치하면 선택함
                    await SelectOption(exactMatch);
                }
                else
                {
                    // DataSource에서 선택된 대상이 없는 경우
                    // 기존에 선택된 대상을 텍스트로 설정함
                    // 기존 DataSource에 값이 없고 사용자가 입력한 경우에 해당
                    _selectedDisplay = GetDisplayValue(_selectedItem);
                }

            }
            StateHasChanged();
        }

        /// <summary>
        /// Key-up is where refiltering happens, since by now oninput has written the new text into
        /// _selectedDisplay.
        /// </summary>
        private async Task TextBox_OnKeyUp(KeyboardEventArgs e)
        {
            Console.WriteLine("RxComboxBox OnKeyUp " + e.Key);

            // Grid cell mode opens the list only once text is typed and refilters on every key-up,
            // even when the list stays closed.
            if (GridCellMode)
            {
                if (e.Key == "Enter")
                {
                    Console.WriteLine($"** RwComboBox {e.Key} this._selectedDisplay : {this._selectedDisplay}");
                }
                // 선택된 대상이 발견되고 TextBox에 값이 변경된 경우 OnKeyDown을 진행하지 않음
                // 현재 텍스트 값이 포커스시 저장해 놓은 값과 같은 경우 KeyUp을 수행하지 않음
                if (_selectedItem != null && _focusedText == _selectedDisplay)
                {
                    // With an item chosen and the text as it was at focus, key-up does nothing,
                    // leaving navigation keys to the grid.
                    return;
                }
                // 텍스트에 값이 있으면 드롭다운 표시
                if (e.Key != "Enter" && e.Key != "Escape" && e.Key != "F3" && this.ShowOptions == false && !StringExtensions.IsNullOrEmpty(_selectedDisplay))
                {
                    // Typing into an empty-list state opens it; Enter, Escape and F3 are left to
                    // key-down.
                    this.ShowOptions = true;
                }
                else if (e.Key == "Enter" && this._focusedText == string.Empty) // 엔터인 경우 항목 수정 안할경우는 
                {
                    // Enter on a cell focused with no text closes the list instead of acting on
                    // it.
                    this.ShowOptions = false;
                }
                await FilterItems();
            }
            else
            {
                // Enter, Escape and F3 are excluded because key-down has already handled them
                // (selection, closing the list, the filter window). Refiltering then would reopen
                // the list.
                if (e.Key != "Enter" && e.Key != "Escape" && e.Key != "F3" && UseFilter)
                {
                    await FilterItems();
                    this.ShowOptions = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles list navigation and actions, then forwards the key to the parent OnKeyDown only
        /// if the list ended up closed, so arrows and Enter used inside the list stay internal.
        /// </summary>
        private async Task TextBox_OnKeyDown(KeyboardEventArgs e)
        {
            switch (e.Key)
            {
                case "ArrowDown":
                    // Clamped to the last row; with zero rows Min(0, -1) keeps the index at -1,
                    // meaning no highlight.
                    if (ShowOptions) _selectedIndex = Math.Min(_selectedIndex + 1, _visibleOptions.Count - 1);
                    await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "scrollIntoViewIfNeeded", $"rwcombobox-item-{_selectedIndex}");
                    break;
                case "ArrowUp":
                    // Stepping up from the first row returns to -1, the no-highlight state.
                    if (ShowOptions) _selectedIndex = Math.Max(_selectedIndex - 1, -1);
                    await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "scrollIntoViewIfNeeded", $"rwcombobox-item-{_selectedIndex}");
                    break;
                case "Enter":
                    // Enter with the list open but nothing highlighted selects nothing and leaves
                    // the list open.
                    if (ShowOptions)
                    {
                        // A valid highlight selects that row; SelectOption closes the list, so the
                        // Enter is then forwarded to OnKeyDown.
                        if (_selectedIndex >= 0 && _selectedIndex < _visibleOptions.Count)
                            await SelectOption(_visibleOptions[_selectedIndex]);
                    }
                    else
                    {
                        // Display 필드에서 공백만 입력된경우 Clear 처리
                        if (_selectedDisplay == string.Empty)
                        {
                            // Enter on empty text with the list closed clears the bound value.
                            await ClearSelection();
                        }
                    }
                    break;
                case "Escape":
                    // Escape also drops the filtered results and highlight through
                    // InternalCloseOptions.
                    if (ShowOptions) InternalCloseOptions();
                    break;
                case "F3":
                    // F3 opens the filter window when one is rendered and always hides the
                    // dropdown, so the key is then forwarded to OnKeyDown.
                    if (FilterWindow is not null) FilterWindow.Open();
                    ShowOptions = false; // 일단 드롭다운 표시는 숨김
                    break;
                default:
                    break;
            }

            // Re-render happens before the forward so the highlight and list state are current
            // when the parent handles the key.
            StateHasChanged();
            if (ShowOptions == false)
                await this.OnKeyDown.InvokeAsync(e);
        }
        /// <summary>
        /// Advances one page and replaces the visible options with that page of the filtered
        /// options, or of ItemsSource when nothing was typed. It does not append them.
        /// </summary>
        private async Task LoadMoreOptions()
        {
            // Nothing stops the page from advancing beyond the data; the button is only shown
            // while _hasMoreOptions is true.
            _currentPage++;
            UpdateVisibleOptions();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Null items, missing fields or null values all produce an empty string, which blur and
        /// the clear button treat as no text.
        /// </summary>
        private string GetDisplayValue(object? item)
        {
            return item?.GetPropValue(DisplayField)?.ToString() ?? "";
        }
        /// <summary>
        /// Updates selection, display text and value, writes the value into ItemSource at Path,
        /// raises ValueChanged with all three, then closes the list.
        /// </summary>
        private async Task SelectOption(object option)
        {
            _selectedItem = option;
            _selectedDisplay = GetDisplayValue(option);
            _selectedValue = option.GetPropValue(this.ValueField);
            // Because _selectedValue is set first, the next UpdateInputValue sees the model equal
            // to it and keeps this selection without a lookup.
            ItemSource.SetPropValue(Path, _selectedValue);
            // 선택된 값 처리
            await ValueChanged.InvokeAsync(new RxComboBoxEvent()
            {
                Display = _selectedDisplay,
                Item = option,
                Event = "ValueChanged",
                Value = _selectedValue
            });
            // Closing after the callback means a handler that re-renders still sees the list open
            // until this step.
            InternalCloseOptions();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears the value, then returns focus to the input so the user can type a new entry
        /// straight away.
        /// </summary>
        private async Task ClearValue(MouseEventArgs e)
        {
            await ClearSelection();
            await _textInput.FocusAsync();
        }
        /// <summary>
        /// _selectedValue is left untouched; UpdateInputValue later sees the null model value
        /// differ from it and resyncs it to null.
        /// </summary>
        private async Task ClearSelection()
        {
            _selectedIndex = -1;
            _selectedItem = null!;
            _selectedDisplay = "";
            ItemSource.SetPropValue(Path, null);
            // Handlers of ValueChanged must accept a null event argument on clear.
            await ValueChanged.InvokeAsync(null!);
            await InvokeAsync(StateHasChanged);
        }
        private object? FindExactMatch(string input)
        {
            // Returns the first entry whose display text equals the input ignoring case;
            // duplicates beyond the first are never chosen this way.
            return ItemsSource?.FirstOrDefault(o =>
                string.Equals(GetDisplayValue(o), input, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Resetting _filteredOptions means the next paging reads from the full ItemsSource again;
        /// _currentPage is left as it is.
        /// </summary>
        private void InternalCloseOptions()
        {
            ShowOptions = false;
            _filteredOptions = null;
            _selectedIndex = -1; // Reset selected index
        }
        #region Module Utilities

        /// <summary>
        /// Resolves the initial selected item and display text from the bound model before the
        /// first render.
        /// </summary>
        protected override async Task OnBaseInitializedAsync()
        {
            await base.OnBaseInitializedAsync();
            UpdateInputValue();
        }
        protected override async Task OnBaseParametersSetAsync()
        {
            await base.OnBaseParametersSetAsync();
            // Re-pages from the current source so a replaced ItemsSource shows up, then resyncs
            // the selection from the model.
            UpdateVisibleOptions();
            UpdateInputValue();
        }
        /// <summary>
        /// First render wires up script and theme state; every render then positions a freshly
        /// opened list once.
        /// </summary>
        protected override async Task OnBaseAfterRenderAsync(bool firstRender)
        {
            await base.OnBaseAfterRenderAsync(firstRender);
            if (firstRender == true)
            {
                // This reference lets script call the JSInvokable members CloseOptions and
                // OnWindowResize; it is released in OnBaseDisposeAsync.
                _dotNetReference = DotNetObjectReference.Create(this);
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rwComboBox.initComboBox", _dotNetReference, _elementId);

                if (_textInput.Context == null)
                {
                    Console.WriteLine("** _textInput == null **");
                }

                // These keys are registered with rwPreventKeyInput on the input, the same set used
                // for the filter text box.
                var preview_key = new[] { "ArrowUp", "ArrowDown", "F3" };
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "window.rwPreventKeyInput", _textInput, preview_key);

                // Columns for both filter grids come from the field list named by FilterFieldName.
                if (UseFilterWindow && !FilterFieldName.IsNullOrEmpty())
                {
                    ViewModel.Columns = await AppCommon.GetFields(FilterFieldName);
                }

                // The icon choice depends on Class, but it is only checked after the first render,
                // so the explicit re-render below is needed to show the Carbon caret.
                if (Class.Contains("cds-combobox"))
                {
                    _isCarbon = true;
                }

                await InvokeAsync(StateHasChanged);
            }

            // Handles lists opened by paths that skip UpdateOptionsPosition, such as typing or a
            // resize after OnWindowResize reset the flag.
            if (ShowOptions && !_isOptionsPositionUpdated)
            {
                await UpdateOptionsPosition();
                _isOptionsPositionUpdated = true; // 위치 설정 완료
            }
        }


        /// <summary>
        /// Cleanup is best effort: a failing script call is logged, the .NET reference is disposed
        /// regardless, and base disposal still runs.
        /// </summary>
        protected override async ValueTask OnBaseDisposeAsync()
        {
            try
            {
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rwComboBox.cleanupComboBox", _elementId);
            }
            catch (Exception ex)
            {
                // 예외 무시 (컴포넌트 DOM 제거 중 오류 발생하면 무시됨)
                Console.Error.WriteLine("Error during RwComboBox cleanup: " + ex.Message);
            }
            finally
            {
                _dotNetReference?.Dispose();
            }
            await base.OnBaseDisposeAsync();
        }
        /// <summary>
        /// Re-resolves the selected item only when the bound value differs from the last known one,
        /// so typed text is not overwritten on every parameter set.
        /// </summary>
        private void UpdateInputValue()
        {
            // 선택된 대상을 찾고 selectedItem을 설정,ControlLabel
            var source_selectedvalue = ItemSource.GetPropValue(this.Path);
            if (EntityHelper.ValueEquals(source_selectedvalue, _selectedValue) == false)
            {
                // A value with no matching entry yields a null item, which leaves empty display
                // text while _selectedValue still holds the bound value.
                var selectedItem = FindItemByValue(source_selectedvalue);
                this._selectedItem = selectedItem;
                this._selectedValue = source_selectedvalue;
                this._selectedDisplay = GetDisplayValue(_selectedItem);
            }
        }
        private object? FindItemByValue(object value)
        {
            // Returns the first entry whose ValueField equals value under
            // EntityHelper.ValueEquals; null input or no source gives null.
            if (ItemsSource == null || value == null) return null;
            return ItemsSource.FirstOrDefault(item => EntityHelper.ValueEquals(item.GetPropValue(ValueField), value));
        }
        /// <summary>
        /// Shows one page, replacing the previous one. Example with 250 entries: page 1 starts at
        /// 100, shows 100–199 and 200 &lt; 250 keeps more; page 2 shows 200–249 and 300 &lt; 250
        /// ends it.
        /// </summary>
        private void UpdateVisibleOptions()
        {
            // The filter result takes precedence over the full list; with neither, an empty page
            // is shown.
            var source = _filteredOptions ?? ItemsSource?.ToList() ?? new List<object>();
            var startIndex = _currentPage * _pageSize;
            _visibleOptions = [.. source.Skip(startIndex).Take(_pageSize)];
            _hasMoreOptions = startIndex + _pageSize < source.Count;
        }

        /// <summary>
        /// Same reset as InternalCloseOptions plus a re-render, since no Blazor event triggers one
        /// when script calls this.
        /// </summary>
        [JSInvokable]
        public void CloseOptions()
        {
            // Logic to close options
            ShowOptions = false;
            _filteredOptions = null;
            _selectedIndex = -1; // Reset selected index
            StateHasChanged();
        }

        [JSInvokable]
        public async Task OnWindowResize()
        {
            // Only an open list needs repositioning; the re-render makes OnBaseAfterRenderAsync
            // recompute the position because the flag is now false.
            if (ShowOptions)
            {
                _isOptionsPositionUpdated = false; // Reset flag
                await InvokeAsync(StateHasChanged); // Defer position recalculation
            }
        }

        /// <summary>
        /// Opening computes the position and clears the highlight; closing only hides the list and
        /// keeps _filteredOptions.
        /// </summary>
        private async Task ToggleOptions()
        {
            ShowOptions = !ShowOptions;
            if (ShowOptions)
            {
                await UpdateOptionsPosition();
                _selectedIndex = -1; // Reset selected index
            }
            StateHasChanged();
        }

        /// <summary>
        /// Places the list below the box, or above it when space below is short, using viewport
        /// coordinates with position fixed; one retry after 200 ms covers a box that is not laid
        /// out yet.
        /// </summary>
        private async Task UpdateOptionsPosition()
        {
            var comboboxRect = await JS.TryInvokeAsync<BoundingClientRect>(
                AppDataSvc.LoginInfo, "rwComboBox.getBoundingClientRect", _comboboxElement);

            // The negated comparison treats a width of 0 or NaN as invalid, not just a null
            // result.
            if (comboboxRect == null || !(comboboxRect.Width > 0)) // 유효하지 않은 경우
            {
                Console.WriteLine("ComboboxRect is invalid, retrying after delay...");
                await Task.Delay(200);  // Retry after 200ms

                comboboxRect = await JS.TryInvokeAsync<BoundingClientRect>(AppDataSvc.LoginInfo, "rwComboBox.getBoundingClientRect", _comboboxElement);
            }

            // If the retry also fails, _optionsStyle and the position flag are left as they were.
            if (comboboxRect == null || comboboxRect.Width == 0)
            {
                Console.WriteLine("Failed to retrieve valid comboboxRect after retries.");
                return; // If still invalid, exit
            }

            var windowHeight = await JS.TryInvokeAsync<int>(AppDataSvc.LoginInfo, "rwComboBox.getWindowHeight");

            // Example with window height 800: a box with bottom 300 has 500 below, so the list
            // opens below at top 300 with max-height 200; a box with top 670 and bottom 700 has
            // 100 below and 670 above, so it opens above at bottom 130 with max-height 200.
            const int optionsHeight = 200;
            double spaceBelow = windowHeight - comboboxRect.Bottom;
            double spaceAbove = comboboxRect.Top;

            if (spaceBelow >= optionsHeight || spaceBelow >= spaceAbove)
            {
                // 아래쪽에 공간 확보
                _optionsStyle = $"position: fixed; top: {comboboxRect.Bottom}px; left: {comboboxRect.Left}px; max-height: {Math.Min(spaceBelow, optionsHeight)}px; width: {comboboxRect.Width}px;";
            }
            else
            {
                // 공간 부족 페널 위치 위로 변경
                _optionsStyle = $"position: fixed; bottom: {windowHeight - comboboxRect.Top}px; left: {comboboxRect.Left}px; max-height: {Math.Min(spaceAbove, optionsHeight)}px; width: {comboboxRect.Width}px;";
            }
            // Marks the position as current, so after-render does not compute it again until
            // OnWindowResize clears the flag.
            _isOptionsPositionUpdated = true; // 위치 설정 완료 플래그
        }
        /// <summary>
        /// Shape that the result of rwComboBox.getBoundingClientRect is deserialized into; only
        /// Top, Bottom, Left and Width are read.
        /// </summary>
        private class BoundingClientRect
        {
            public double Top { get; set; }
            public double Bottom { get; set; }
            public double Left { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
        }

        /// <summary>
        /// Held for the component's lifetime, so the search text and picked row persist across
        /// openings of the filter window unless Escape or a new pick clears them.
        /// </summary>
        private class ComponentViewMdoel
        {
            public string FilterDataGridFieldName { get; set; }
            public string Search { get; set; }
            public List<EntityFieldDetail> Columns { get; set; } = new List<EntityFieldDetail>();
            public List<object> SelectedItems { get; set; } = new List<object>();
        }
        #endregion
    }
}
