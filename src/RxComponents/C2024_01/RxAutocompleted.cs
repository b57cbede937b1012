/*
 * A Blazor autocomplete control that lets the user pick one or more objects from ItemsSource,
 * shows them as tags, and keeps a bound property in step as a separator-joined string of their
 * ValueField values. When the string at ItemSource.Path changes, it is read into SelectedItems
 * through OnBaseParametersSetAsync, ItemValue_To_UI and SetValues. Every selection change goes the
 * other way through UI_To_ItemValue, which writes the string back and raises ValueChanged. Typing,
 * clicks and arrow keys drive a dropdown whose rows come from FilterItems and whose visibility is
 * the shared showLayer flag, which is only set while isFocusOut is false. Mode picks one of four
 * markup layouts, and an optional modal window opened with F3 lets the user stage grid rows before
 * committing the first one through the same SelectItem path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using RxMES.Core.Model.System;
using System.Linq;
using System.Text.Json;
using static JalveTec.Common.AppCommon.AppCommon;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.Services;
using JalveTec.Services;
using JalveTec.RxComponents.C2024._01;

namespace JalveTec.RxComponents.C2024_01
{
    /// <summary>
    /// Lifecycle work runs in the OnBaseAfterRenderAsync and OnBaseParametersSetAsync overrides of
    /// BaseComponent, and the markup is written by hand in BuildRenderTree.
    /// </summary>
    public class RxAutocompleted : BaseComponent
    {
        /// <summary>
        /// Runtime element type of ItemsSource, taken from its single generic argument.
        /// CreateCustomItem needs it to build new items and throws while it is null.
        /// </summary>
        private Type _itemType;
        /// <summary>
        /// Captured from the input container, or from the outer div in SingleSelector mode.
        /// UpdateLayerPosition measures it and HandleContainerClick passes it to findInputControl;
        /// before the first render it is the default value and UpdateLayerPosition returns early.
        /// </summary>
        private ElementReference containerRef;
        /// <summary>
        /// The text input of whichever layout renders one. It is used to set up key blocking after
        /// the first render and to refocus after a filter-window commit.
        /// </summary>
        private ElementReference _textInput;

        /// <summary>
        /// Renders one of four layouts chosen by Mode and, separately, the filter window. Dropdown
        /// rows use onmousedown rather than onclick because mousedown fires before the input loses
        /// focus, so SelectItem runs before HandleFocusOut hides the list. Each row gets the id
        /// autocomplete-item-N, where N is its index in filteredItems, which is the id
        /// MoveSelection scrolls to.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Single and Multiple share this markup. They differ only in SelectItem and
            // AddCustomItem, where Single clears the previous selection first.
            if (Mode == SelectionMode.Multiple || Mode == SelectionMode.Single)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "autocomplete-container " + Class);
                    if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", $"selected-tags {(IsSingleLine ? "single-line" : "multi-line")}");

                    foreach (var item in SelectedItems)
                        {
                        __builder.OpenElement(4, "span");
                        __builder.AddAttribute(5, "class", "tag");
                            __builder.OpenElement(6, "span");
                            __builder.AddAttribute(7, "class", "tag-text");
                            __builder.AddContent(8, GetDisplayText(item));
                        __builder.CloseElement();
                            if (!Readonly)
                            {
                            __builder.OpenElement(9, "button");
                                // Each lambda captures its own loop item, so a button removes
                                // exactly the tag it sits in.
                                __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (() => RemoveItem(item))));
                                __builder.AddMarkupContent(11, "×");
                            __builder.CloseElement();
                            }
                        __builder.CloseElement();
                        }
                    __builder.CloseElement();
                }
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", $"input-container {inputClass}");
                // focusin and focusout bubble from the input to this container. Focus anywhere
                // inside it clears isFocusOut, which is what lets the list open.
                __builder.AddAttribute(14, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocus));
                __builder.AddAttribute(15, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
                __builder.AddElementReferenceCapture(16, __value => this.containerRef = __value);
                if (!Readonly && UseInput)
                {
                    __builder.OpenElement(17, "input");
                        // Clicking the input opens and refilters the list with the current text,
                        // so rows appear before anything is typed.
                        __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (() =>
                        {
                            ShowLayer();
                            FilterItems();
                        })));
                    __builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                    __builder.AddAttribute(20, "placeholder", "Search items...");
                    __builder.AddAttribute(21, "class", "autocomplete-input");                    
                    __builder.AddAttribute(22, "value", BindConverter.FormatValue(this.inputValue));
                    // The binder copies the input's value into inputValue on each input event.
                    // Keydown fires before that event, which is why HandleKeyDown leaves filtering
                    // to DelayedSearch.
                    __builder.AddAttribute(23, "oninput", EventCallback.Factory.CreateBinder<string>(this, __value => this.inputValue = __value, this.inputValue));
                    __builder.SetUpdatesAttributeName("value");

                        __builder.AddElementReferenceCapture(24, __value => _textInput = __value);
                    __builder.CloseElement();
                }
                // showLayer decides whether the list exists in the DOM at all. isAbove, set by
                // UpdateLayerPosition, picks the above or below class.
                if (showLayer)
                {
                    __builder.OpenElement(25, "ul");
                    __builder.AddAttribute(26, "class", $"autocomplete-list {(isAbove ? "above" : "below")} {ListClass}");                    
                    if (filteredItems.Count > 0)
                    {
                        var key = 0;
                        foreach (var item in filteredItems)
                            {
                            __builder.OpenElement(27, "li");
                            __builder.AddAttribute(28, "id", "autocomplete-item-" + filteredItems.IndexOf(item).ToString());
                            __builder.AddAttribute(29, "class", item == selectedItem ? "selected" : "");
                            __builder.AddAttribute(30, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, (() => SelectItem(item))));
                            // Keys combine this instance's GUID with the row position, so the
                            // renderer matches rows by position when filteredItems changes.
                            __builder.SetKey($"rxautocompleted-{ComponentUniqueId}-item-{key++}");

                            // ItemTemplate, when supplied, replaces the plain DisplayField text of
                            // each row.
                            if (ItemTemplate != null)
                            {
                                __builder.AddContent(31, ItemTemplate(item));
                            }
                            else
                            {
                                __builder.AddContent(32, GetDisplayText(item));
                            }
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        // When filteredItems is empty, for example because every item is already
                        // selected or no keyword matched, a fixed row with no handler is shown.
                        __builder.AddMarkupContent(33, "<li class=\"no-results\">No results found</li>");
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (Mode == SelectionMode.SingleTagify|| Mode == SelectionMode.MultipleTagify)
            {
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", $"autocomplete-container autocomplete-tagify d-flex flex-row gap-1 flex-wrap align-items-center {this.Class}");
                // A plain string attribute, not an EventCallback, so the browser evaluates it as
                // script and calls findInputControl on the container without a round trip to .NET.
                __builder.AddAttribute(36, "onclick", "javascript:findInputControl(this);");
                
                // Kept nullable so the MaxCount test below treats a null SelectedItems as not
                // full.
                int? selectedCount = SelectedItems?.Count;
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    foreach (var item in SelectedItems)
                        {
                        // With DisplayContent set, each tag is the raw markup that
                        // RxEntityTemplateParser renders from that template and the item, and it
                        // has no built-in remove button.
                        if (!string.IsNullOrEmpty(this.DisplayContent))
                        {
                            string markup = RxEntityTemplateParser.RenderWithRazorEngine(DisplayContent, item, true, null, null, null);
                            __builder.AddContent(37, (MarkupString)markup);
                        }
                        else
                        {                      
                            __builder.OpenElement(38, "span");
                            __builder.AddAttribute(39, "class", "autocomplete-selected-tag d-flex tag " + this.TagClass);
                            __builder.OpenElement(40, "span");
                            __builder.AddAttribute(41, "class", "tag-text");
                            __builder.AddContent(42, GetDisplayText(item));
                            __builder.CloseElement();
                        if (!Readonly)
                        {
                            __builder.OpenElement(43, "button");
                                __builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (() => RemoveItem(item))));
                            __builder.AddMarkupContent(45, "×");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                        }
                }
                __builder.OpenElement(46, "div");
                // Hides the input once the tag count reaches MaxCount. With the default of 16, the
                // sixteenth selection hides it, and removing any tag brings it back on the next
                // render.
                __builder.AddAttribute(47, "class", $"input-container flex-grow-1 flex-shrink-1 w-100px {this.inputClass} {(selectedCount.GetValueOrDefault() >= this.MaxCount & selectedCount.HasValue ? "d-none" : "")}");
                __builder.AddAttribute(48, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocus));
                __builder.AddAttribute(49, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
                __builder.AddElementReferenceCapture(50, __value => this.containerRef = __value);
                if (!Readonly && UseInput)
                {
                    __builder.OpenElement(51, "input");
                        __builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (() =>
                        {
                            ShowLayer();
                            FilterItems();
                        })));
                    __builder.AddAttribute(53, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                    __builder.AddAttribute(54, "placeholder", "");
                    __builder.AddAttribute(55, "class", "autocomplete-input");                    
                    __builder.AddAttribute(56, "value", BindConverter.FormatValue(this.inputValue));
                    __builder.AddAttribute(57, "oninput", EventCallback.Factory.CreateBinder<string>(this, __value => this.inputValue = __value, this.inputValue));
                    __builder.SetUpdatesAttributeName("value");
                        __builder.AddElementReferenceCapture(58, __value => _textInput = __value);
                    __builder.CloseElement();
                }
                if (showLayer)
                {
                    __builder.OpenElement(59, "ul");
                    __builder.AddAttribute(60, "class", $"autocomplete-list {(isAbove ? "above" : "below")} {ListClass}");
                    __builder.AddAttribute(61, "style", $"z-index:11;");
                    
                    if (filteredItems.Count > 0)
                    {
                        var key = 0;
                        foreach (var item in filteredItems)
                        {
                            __builder.OpenElement(62, "li");
                            __builder.AddAttribute(63, "id", "autocomplete-item-" + filteredItems.IndexOf(item));
                            __builder.AddAttribute(64, "class", "autocomplete-item " + (item == selectedItem ? "selected" : ""));
                            __builder.AddAttribute(65, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, (() => SelectItem(item))));
                            __builder.SetKey($"rxautocompleted-{ComponentUniqueId}-item-{key++}");

                            if (ItemTemplate != null)
                            {
                                __builder.AddContent(66, ItemTemplate(item));
                            }
                            else
                            {
                                __builder.AddContent(67, GetDisplayText(item));
                            }
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        __builder.AddMarkupContent(68, "<li class=\"no-results\">No results found</li>");
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();                
                __builder.CloseElement();
            }
            
            // This is a separate if rather than an else-if, but Mode holds one value, so at most
            // one layout renders.
            if (Mode == SelectionMode.SingleSelector)
            {
                __builder.OpenElement(69, "div");
                __builder.AddAttribute(70, "class", $"autocomplete-container autocomplete-selector autocomplete-single-selector position-relative d-flex flex-column {Class} {(Readonly ? "disabled" : "")}");
                __builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleContainerClick));
                __builder.AddElementReferenceCapture(72, __value => containerRef = __value);
                
                // SingleSelector shows either the selected tag or the input container.
                // showInputContainer is true only while nothing is selected; then this tag is
                // skipped and the input div loses d-none.
                if (!showInputContainer && SelectedItems != null && SelectedItems.Count > 0)
                {
                    // Only the first selected item is shown, in line with single selection.
                    var item = SelectedItems.First();
                    __builder.OpenElement(73, "span");
                    __builder.AddAttribute(74, "class", "autocomplete-selected-tag d-flex tag " + this.TagClass);
                    // Clicking the tag itself runs ShowInputContainer, which refilters and opens
                    // the list if the control has focus.
                    __builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowInputContainer));
                    __builder.OpenElement(76, "span");
                    __builder.AddAttribute(77, "class", "tag-text");
                    __builder.AddContent(78, GetDisplayText(item));
                    __builder.CloseElement();
                    if (!Readonly)
                    {
                        __builder.OpenElement(79, "button");
                        // Stopping propagation keeps a remove click from also reaching the tag's
                        // ShowInputContainer handler and the container's HandleContainerClick.
                        __builder.AddEventStopPropagationAttribute(80, "onclick", true);
                        __builder.AddEventPreventDefaultAttribute(81, "onclick", true);
                        __builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(item)));
                        __builder.AddMarkupContent(83, @"
                        ×
                    ");
                        __builder.CloseElement();                        
                    }

                    __builder.CloseElement();
                    
                }
                // No element reference is captured here; in this mode containerRef is the outer
                // div.
                __builder.OpenElement(84, "div");
                __builder.AddAttribute(85, "class", $"input-container flex-grow-1 flex-shrink-1 {inputClass} {(showInputContainer ? "" : "d-none")}");
                __builder.AddAttribute(86, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocus));
                __builder.AddAttribute(87, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
                
                if (!Readonly && UseInput)
                {
                    __builder.OpenElement(88, "div");
                    __builder.AddAttribute(89, "class", $"dock-wpanel {BorderClass}");
                    __builder.OpenElement(90, "div");
                    __builder.AddAttribute(91, "class", "dock-content");
                    __builder.OpenElement(92, "input");
                    __builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleInputClick));
                    __builder.AddAttribute(94, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                    __builder.AddAttribute(95, "placeholder", Placeholder);
                    __builder.AddAttribute(96, "disabled", Readonly);
                    __builder.AddAttribute(97, "class", $"autocomplete-input {ItemsClass}");
                    __builder.AddAttribute(98, "value", BindConverter.FormatValue(inputValue));
                    __builder.AddAttribute(99, "oninput", EventCallback.Factory.CreateBinder<string>(this, __value => inputValue = __value, inputValue));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.AddElementReferenceCapture(100, __value => _textInput = __value);
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.AddMarkupContent(101, @"
                    ");
                    __builder.OpenElement(102, "div");
                    __builder.AddAttribute(103, "class", $"dock-right w-35px d-flex align-items-center justify-content-center w-cursor-pointer");

                    // The caret opens the list when it is closed and calls HideLayer when it is
                    // open.
                    __builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropdown));

                    // _isCarbon is only set after the first render, so the first render always
                    // uses the Font Awesome icon until OnBaseAfterRenderAsync re-renders.
                    if (_isCarbon)
                    {
                        __builder.OpenElement(105, "i");
                        __builder.AddAttribute(106, "class", $"carbon-icon carbon-icon--caret--down {(Readonly ? "icon-disabled" : "")}");
                        __builder.CloseElement();

                    }
                    else
                    {
                        __builder.OpenElement(107, "i");
                        // The caret points left while the list is open and down while it is
                        // closed.
                        __builder.AddAttribute(108, "class", $"{(showLayer ? "fa-solid fa-caret-left" : "fa-solid fa-caret-down")} text-gray-700 fs-9");
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (showLayer)
                {
                    __builder.OpenElement(109, "ul");
                    // In this layout HoverClass goes on the list and ListClass on each row, unlike
                    // the first two layouts.
                    __builder.AddAttribute(110, "class", $"autocomplete-list {(isAbove ? "above" : "below")} {HoverClass}");
                    if (filteredItems.Count > 0)
                    {
                        var key = 0;
                        foreach (var item in filteredItems)
                        {
                            __builder.OpenElement(111, "li");
                            __builder.AddAttribute(112, "id", $"autocomplete-item-{filteredItems.IndexOf(item)}");
                            __builder.AddAttribute(113, "class", $"{(item == selectedItem ? "selected" : "")} {ListClass}");
                            __builder.AddAttribute(114, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(item)));
                            __builder.SetKey($"rxautocompleted-{ComponentUniqueId}-item-{key++}");

                            if (ItemTemplate != null)
                            {
                                __builder.AddContent(115, ItemTemplate(item));
                            }
                            else
                            {
                                __builder.AddContent(116, GetDisplayText(item));
                            }
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        __builder.AddMarkupContent(117, "<li class=\"no-results\">No results found</li>");
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (Mode == SelectionMode.MultipleSelector)
            {
                __builder.OpenElement(118, "div");
                __builder.AddAttribute(119, "class", $"autocomplete-container autocomplete-selector autocomplete-multi-selector position-relative d-flex flex-column {Class} {(Readonly ? "disabled" : "")}");
                // This uses the same script-string click as the tagify layout, rather than
                // HandleContainerClick as SingleSelector does.
                __builder.AddAttribute(120, "onclick", "javascript:findInputControl(this);");
                __builder.OpenElement(121, "div");
                __builder.AddAttribute(122, "class", $"input-container flex-grow-1 flex-shrink-1 {inputClass}");
                __builder.AddAttribute(123, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocus));
                __builder.AddAttribute(124, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, HandleFocusOut));
                __builder.AddElementReferenceCapture(125, __value => containerRef = __value);
                
                // Rendered whenever UseInput is set; Readonly only disables the input here.
                if (UseInput)
                {
                    __builder.OpenElement(126, "div");
                    __builder.AddAttribute(127, "class", $"dock-wpanel {BorderClass}");
                    __builder.OpenElement(128, "div");
                    __builder.AddAttribute(129, "class", "dock-content");
                    __builder.OpenElement(130, "input");
                    __builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowLayer(); FilterItems(); }));
                    __builder.AddAttribute(132, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                    __builder.AddAttribute(133, "disabled", Readonly);
                    __builder.AddAttribute(134, "placeholder", Placeholder);
                    __builder.AddAttribute(135, "class", $"autocomplete-input {ItemsClass}");
                    __builder.AddAttribute(136, "value", BindConverter.FormatValue(inputValue));
                    __builder.AddAttribute(137, "oninput", EventCallback.Factory.CreateBinder<string>(this, __value => inputValue = __value, inputValue));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.AddElementReferenceCapture(138, __value => _textInput = __value);
                    __builder.CloseElement();
                    __builder.CloseElement();

                    // While the list is closed the caret opens it. While it is open the caret has
                    // no handler, so the list closes through focus-out or a selection.
                    if (!showLayer)
                    {
                        __builder.OpenElement(139, "div");
                        __builder.AddAttribute(140, "class", $"dock-right w-35px d-flex align-items-center justify-content-center w-cursor-pointer");
                        __builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowLayer(); FilterItems(); }));
                        if (_isCarbon)
                        {
                            __builder.OpenElement(142, "i");
                            __builder.AddAttribute(143, "class", $"carbon-icon carbon-icon--caret--down {(Readonly ? "icon-disabled" : "")}");
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.AddMarkupContent(144, "<i class=\"fa-solid fa-caret-down text-gray-700 fs-9\"></i>");
                        }
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(145, "div");
                        __builder.AddAttribute(146, "class", $"dock-right w-35px d-flex align-items-center justify-content-center w-cursor-pointer");
                        if (_isCarbon)
                        {
                            __builder.OpenElement(147, "i");
                            __builder.AddAttribute(148, "class", $"carbon-icon carbon-icon--caret--down {(Readonly ? "icon-disabled" : "")}");
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.AddMarkupContent(149, "<i class=\"fa-solid fa-caret-left text-gray-700 fs-9\"></i>");
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }

                if (showLayer)
                {
                    __builder.OpenElement(150, "ul");
                    __builder.AddAttribute(151, "class", $"autocomplete-list {(isAbove ? "above" : "below")}");
                    if (filteredItems.Count > 0)
                    {
                        var key = 0;
                        foreach (var item in filteredItems)
                        {
                            __builder.OpenElement(152, "li");
                            __builder.AddAttribute(153, "id", $"autocomplete-item-{filteredItems.IndexOf(item)}");
                            __builder.AddAttribute(154, "class", $"autocomplete-item {(item == selectedItem ? "selected" : "")} {ListClass}");
                            __builder.AddAttribute(155, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(item)));
                            __builder.SetKey($"rxautocompleted-{ComponentUniqueId}-item-{key++}");

                            if (ItemTemplate != null)
                            {
                                __builder.AddContent(156, ItemTemplate(item));
                            }
                            else
                            {
                                __builder.AddContent(157, GetDisplayText(item));
                            }
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        __builder.AddMarkupContent(158, "<li class=\"no-results\">No results found</li>");
                    }
                    __builder.CloseElement();
                }
                
                // Closes the input container. The tags below come after it in the flex-column
                // outer div, so they render under the input.
                __builder.CloseElement();

                // Selected tags in this mode always use GetDisplayText; DisplayContent is not
                // consulted here.
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    foreach (var item in SelectedItems)
                    {
                        __builder.OpenElement(159, "span");
                        __builder.AddAttribute(160, "class", "autocomplete-selected-tag d-flex tag " + this.TagClass);
                        __builder.OpenElement(161, "span");
                        __builder.AddAttribute(162, "class", "tag-text text-dark");
                        __builder.AddContent(163, GetDisplayText(item));
                        __builder.CloseElement();
                        if (!Readonly)
                        {
                            __builder.OpenElement(164, "button");
                            __builder.AddEventStopPropagationAttribute(165, "onclick", true);
                            __builder.AddEventPreventDefaultAttribute(166, "onclick", true);
                            __builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(item)));
                            __builder.AddMarkupContent(168, @"
                                    ×
                                ");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
            }

            // Rendered in any mode when UseFilterWindow is set. F3 in HandleKeyDown opens it, and
            // its content reads and writes ViewModel.
            if (UseFilterWindow)
            {
                __builder.OpenComponent<RwWindow>(169);
                __builder.AddComponentParameter(170, "Title", "■ 데이터 검색");
                __builder.AddComponentParameter(171, "Width", FilterWindowWidth);
                __builder.AddComponentParameter(172, "Height", FilterWindowHeight);
                __builder.AddComponentParameter(173, "OnOpen", EventCallback.Factory.Create<string>(this, OnFilterWindowOpen));
                __builder.AddComponentParameter(174, "Overlay", true);
                __builder.AddAttribute(175, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenElement(176, "div");
                    __builder2.AddAttribute(177, "class", "dock-vpanel p-5");
                    __builder2.OpenElement(178, "div");
                    __builder2.AddAttribute(179, "class", "dock-top border-top border-2 border-gray-900");
                    __builder2.OpenElement(180, "div");
                    __builder2.AddAttribute(181, "class", "border-bottom border-0 border-gray-900");
                    // The search box is bound to ViewModel.Search through ItemSource and Path.
                    // Each value change runs FiterWindowSearch, and its key handlers move the grid
                    // and stage rows.
                    __builder2.OpenComponent<RwTextBox>(182);
                    __builder2.AddComponentParameter(183, "Type", RwTextBoxType.TextBox);
                    __builder2.AddComponentParameter(184, "Class", "h-50px fw-900 w-fs-14");
                    __builder2.AddComponentParameter(185, "Placeholder", "검색하세요");
                    __builder2.AddComponentParameter(186, "ItemSource", ViewModel);
                    __builder2.AddComponentParameter(187, "Path", "Search");
                    __builder2.AddComponentParameter(188, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyDown));
                    __builder2.AddComponentParameter(189, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyUp));
                    __builder2.AddComponentParameter(190, "ValueChanged", EventCallback.Factory.Create<object>(this, FiterWindowSearch));
                    __builder2.AddComponentReferenceCapture(191, __value => { FilterTextBox = (RwTextBox)__value; });
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(192, "\r\n            ");
                    __builder2.OpenElement(193, "div");
                    __builder2.AddAttribute(194, "class", "dock-content bg-white border-bottom border-2 border-gray-900");
                    // The same key handlers sit on the grid wrapper, so arrows, Enter and Escape
                    // also work when focus is inside the grid.
                    __builder2.AddAttribute(195, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyDown));
                    __builder2.AddAttribute(196, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterTextBoxOnkeyUp));
                    // The main grid lists the whole ItemsSource, not filteredItems, in pages of
                    // 50. Its columns are loaded from FilterFieldName after the first render, and
                    // a cell click stages that row.
                    __builder2.OpenComponent<RwDataGrid>(197);
                    __builder2.AddComponentParameter(198, "ItemsSource", ItemsSource);
                    __builder2.AddComponentParameter(199, "CellClick", EventCallback.Factory.Create<CellClickEventArgs>(this, OnFilterDataGridClick));
                    __builder2.AddComponentParameter(200, "Columns", ViewModel.Columns);
                    __builder2.AddComponentParameter(201, "PageSize", 50);
                    __builder2.AddComponentParameter(202, "UsePager", true);
                    __builder2.AddComponentReferenceCapture(203, __value => { FilterGrid = (RwDataGrid)__value; });
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(204, "\r\n            ");
                    __builder2.AddMarkupContent(205, "<div class=\"dock-bottom pt-3\"><div class=\"ms-2 rounded-top w-100px bg-dark d-flex align-items-center justify-content-center h-26px\">선택 항목</div></div>\r\n            ");
                    __builder2.OpenElement(206, "div");
                    __builder2.AddAttribute(207, "class", "dock-bottom min-h-100px border-top border-bottom border-1 border-gray-900");
                    // The second grid shows the staged rows in ViewModel.SelectedItems with the
                    // same columns. Staging code calls its DataBind after each change so it
                    // refreshes.
                    __builder2.OpenComponent<RwDataGrid>(208);
                    __builder2.AddComponentParameter(209, "ItemsSource", ViewModel.SelectedItems);
                    __builder2.AddComponentParameter(210, "RowClass", "bg-light-primary");
                    __builder2.AddComponentParameter(211, "Columns", ViewModel.Columns);
                    __builder2.AddComponentReferenceCapture(212, __value => { FilterSelectedGrid = (RwDataGrid)__value; });
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(213, "\r\n            ");
                    __builder2.OpenElement(214, "div");
                    __builder2.AddAttribute(215, "class", "dock-bottom border-top border-1 border-gray-900 pt-5");
                    __builder2.OpenElement(216, "div");
                    __builder2.AddAttribute(217, "class", "d-flex justify-content-end");
                    // The apply button is wired to ApplyCode only when at least one row is staged.
                    // Otherwise a grey button with no OnClick is rendered.
                    if (ViewModel.SelectedItems.FirstOrDefault() != null)
                    {
                        __builder2.OpenComponent<Component.RsButton>(218);
                        __builder2.AddComponentParameter(219, "Class", "btn btn-min btn-primary");
                        __builder2.AddComponentParameter(220, "OnClick", EventCallback.Factory.Create(this, ApplyCode));
                        __builder2.AddAttribute(221, "ChildContent", (RenderFragment)(__builder3 =>
                        {

                            __builder3.AddMarkupContent(222, "적용");
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        __builder2.OpenComponent<Component.RsButton>(223);
                        __builder2.AddComponentParameter(224, "Class", "btn btn-min btn-gray-300");
                        __builder2.AddAttribute(225, "ChildContent", (RenderFragment)(__builder3 =>
                        {

                            __builder3.AddMarkupContent(226, "적용");
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                ));
                __builder.AddComponentReferenceCapture(227, __value => { FilterWindow = (RwWindow)__value; });
                __builder.CloseComponent();                
            }

        }

        /// <summary>
        /// True only in SingleSelector mode with nothing selected. It decides whether that layout
        /// shows the input container or the selected tag.
        /// </summary>
        private bool showInputContainer => Mode == SelectionMode.SingleSelector && (SelectedItems == null || SelectedItems.Count == 0);

        /// <summary>
        /// Mode chooses the layout in BuildRenderTree. The three Single values also make SelectItem
        /// and AddCustomItem replace the selection instead of appending to it.
        /// </summary>
        public enum SelectionMode
        {
            /// <summary>
            /// 하나의 선택항목만 입력
            /// </summary>
            Single = 0,
            /// <summary>
            /// 여러개를 선택항목만 입력
            /// </summary>
            Multiple = 1,
            /// <summary>
            /// 태그기능, 하나의 선택항목만 입력
            /// </summary>
            SingleTagify = 2,
            /// <summary>
            /// 태그기능, 여러개를 선택항목만 입력
            /// </summary>
            MultipleTagify = 3,
            /// <summary>
            /// Fomantic Ui와 유사
            /// </summary>
            SingleSelector = 4,
            /// <summary>
            /// Fomantic Ui와 유사
            /// </summary>
            MultipleSelector = 5
        }

        /// <summary>
        /// After the first render, a Class that contains cds-autocompleted switches the caret icons
        /// to Carbon classes.
        /// </summary>
        [Parameter]
        public string Class { get; set; }
        /// <summary>
        /// Applied to the input only in the two selector layouts.
        /// </summary>
        [Parameter]
        public string ItemsClass { get; set; }

        /// <summary>
        /// Applied to tags in the tagify and selector layouts.
        /// </summary>
        [Parameter]
        public string TagClass { get; set; }
        [Parameter]
        public string ListClass { get; set; }
        [Parameter]
        public string BorderClass { get; set; }
        /// <summary>
        /// Used only on the SingleSelector list element.
        /// </summary>
        [Parameter]
        public string HoverClass { get; set; }
        
        /// <summary>
        /// Property whose string form identifies an item. SetValues matches codes against it,
        /// GetSelectedValues joins it, and FilterItems compares it to leave already selected items
        /// out of the list.
        /// </summary>
        [Parameter]
        public string ValueField { get; set; }
        /// <summary>
        /// Used only by the selector layouts. The first layout has a fixed placeholder and the
        /// tagify layout an empty one.
        /// </summary>
        [Parameter]
        public string Placeholder { get; set; }
        
        /// <summary>
        /// Full candidate list read by FilterItems, SetValues and the filter grid. Its runtime type
        /// must have exactly one generic argument, such as List&lt;T&gt;, because
        /// OnBaseParametersSetAsync calls Single on its generic arguments.
        /// </summary>
        [Parameter]
        public IEnumerable<object> ItemsSource 
        {
            get => _ItemsSource;
            set => _ItemsSource = value;
        }

        /// <summary>
        /// Object that holds the bound value. Path names the property on it that stores the
        /// selection as one separator-joined string, and both must be set for selections to be
        /// written back.
        /// </summary>
        [Parameter]
        public object ItemSource { get; set; }
        [Parameter]
        public string Path { get; set; }

        [Parameter]
        public string DisplayContent { get; set; }

        /// <summary>
        /// Last value read from or written to ItemSource.Path. A parameter pass rebuilds
        /// SelectedItems only when the current value differs from it.
        /// </summary>
        private object _itemValue { get; set; }

        /// <summary>
        /// On the first render only, once _textInput and containerRef have been captured, it sets
        /// up key handling, loads filter columns and detects the Carbon style, then re-renders so
        /// the icons match.
        /// </summary>
        override protected async Task OnBaseAfterRenderAsync(bool firstRender)
        {
            await base.OnBaseAfterRenderAsync(firstRender);

            if (firstRender)
            {               
                // ArrowUp, ArrowDown and F3 are the keys HandleKeyDown gives their own meaning to.
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "window.rwPreventKeyInput", _textInput, new string[] { "ArrowUp", "ArrowDown", "F3" });

                if (this.UseFilterWindow && !FilterFieldName.IsNullOrEmpty())
                {
                    // Both filter grids take their columns from the field set named by
                    // FilterFieldName. Without it they get the empty default list.
                    this.ViewModel.Columns = await JalveTec.Common.AppCommon.AppCommon.GetFields(FilterFieldName);
                }

                if (Class != null)
                {
                    if (Class.Contains("cds-autocompleted"))
                    {
                        _isCarbon = true;
                    }
                }

                // Needed because _isCarbon and Columns change after markup was already produced.
                await InvokeAsync(StateHasChanged);
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
        }

        /// <summary>
        /// Runs on every parameter pass. It refreshes the item type and pulls the bound value into
        /// the selection when it has changed.
        /// </summary>
        protected override async Task OnBaseParametersSetAsync()
        {
            if (this.ItemsSource != null)
            _itemType = this.ItemsSource.GetType().GetGenericArguments().Single();

            // SetValues looks each code up in ItemsSource, so nothing is read while it is empty
            // and _itemValue stays as it was. For example, with a bound value of A,B and items
            // that arrive later, the first pass does nothing and the pass that brings the items
            // builds the selection.
            if (ItemsSource != null && ItemsSource.Any())
            {
                // Comparing against the last seen value means a value this component has just
                // written in UI_To_ItemValue does not trigger a rebuild.
                if (!_itemValue.AreValuesEqual(ItemSource.GetPropValue(Path)))
                {
                    _itemValue = ItemSource.GetPropValue(Path);
                    await ItemValue_To_UI();
                }
            }

            await InvokeAsync(StateHasChanged);
            await base.OnBaseParametersSetAsync();
        }

        [Parameter]
        public RenderFragment<object> ItemTemplate { get; set; }
        /// <summary>
        /// Raised after the bound value has been written, with the chosen item, including newly
        /// created custom items.
        /// </summary>
        [Parameter]
        public EventCallback<object> OnSelected { get; set; }
        /// <summary>
        /// Raised only when RemoveItem actually removed the item, after the bound value has been
        /// rewritten.
        /// </summary>
        [Parameter]
        public EventCallback<object> OnDeselected { get; set; }
        /// <summary>
        /// Raised with the current text by every FilterItems call, without being awaited.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnInputChange { get; set; }
        [Parameter]
        public EventCallback<RxAutocompletedEvent> ValueChanged { get; set; }
        /// <summary>
        /// Raised by every ShowLayer call, even when the list stayed closed because the control had
        /// no focus; HideLayer does not raise it.
        /// </summary>
        [Parameter]
        public EventCallback OnDropdownToggle { get; set; }
        /// <summary>
        /// Item에 Code, Id가 String 일때만 가능.
        /// </summary>
        [Parameter]
        public bool AllowCustomInput { get; set; }

        /// <summary>
        /// Turns typed text into a new selected item. Blank text and text equal to an already
        /// selected display value, which makes CreateCustomItem return null, are ignored.
        /// </summary>
        private async Task AddCustomItem(string customValue)
        {
            if (string.IsNullOrWhiteSpace(customValue)) return;

            var customItem = CreateCustomItem(customValue);
            if (customItem == null) return;

            if (this.Mode == SelectionMode.SingleTagify || Mode == SelectionMode.Single || Mode == SelectionMode.SingleSelector)
            {
                SelectedItems.Clear(); // Clear previous selections for single selection mode
            }

            SelectedItems.Add(customItem);
            await UI_To_ItemValue();
            await OnSelected.InvokeAsync(customItem);
            inputValue = string.Empty;
            showLayer = false;
            // The layer is closed and repositioned because the tag area may have grown with the
            // new item.
            await UpdateLayerPosition();
            StateHasChanged();
        }

        /// <summary>
        /// Builds a new item of _itemType from typed text. FilterItems also calls it on each search
        /// with AllowCustomInput set, so a fresh instance is made for the offered row every time.
        /// </summary>
        private object CreateCustomItem(string value)
        {
            if (_itemType == null)
            {
                throw new InvalidOperationException("ItemsSource is empty or null. Cannot determine item type.");            
            }

            // Display values of the selected items are compared ignoring case, so typing abc while
            // ABC is selected yields null.
            if (SelectedItems.Any(item => GetDisplayValue(item).Equals(value, StringComparison.OrdinalIgnoreCase)))
            {
                return null; // 중복 확인
            }

            // Activator.CreateInstance needs a public parameterless constructor. Both fields
            // receive the same text, so they must accept a string.
            var customItem = Activator.CreateInstance(_itemType);
            customItem.SetPropValue(DisplayField, value);
            customItem.SetPropValue(ValueField, value);

            return customItem;
        }

        /// <summary>
        /// Without ItemSource or Path nothing is written and ValueChanged is not raised, so the
        /// selection then lives only in SelectedItems.
        /// </summary>
        private async Task UI_To_ItemValue()
        {
            if (ItemSource != null && !Path.IsNullOrEmpty())
            {
                string values = GetSelectedValues();
                ItemSource.SetPropValue(Path, values);
                // Kept as the last known value, so the parameter pass that follows does not
                // rebuild the selection from ItemsSource and drop custom items.
                _itemValue = ItemSource.GetPropValue(Path);
                
                if (ValueChanged.HasDelegate)
                {
                    // Values is recomputed here and equals the string just written to Path.
                    await ValueChanged.InvokeAsync(new RxAutocompletedEvent()
                    {
                        Event = "ValueChanged",
                        Item = ItemSource,
                        SelectedItems = this.SelectedItems,
                        Values = GetSelectedValues()
                    }); 
                }
            }
        }

        /// <summary>
        /// Reads the bound value and rebuilds SelectedItems from it. A null or empty value clears
        /// the selection.
        /// </summary>
        private async Task<bool> ItemValue_To_UI()
        {
            try
            {
                if (ItemSource == null) return false;
                string values = ItemSource.GetPropValue(Path)?.ToString();
                SetValues(values);
                await InvokeAsync(StateHasChanged);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("RxAutocompleted ItemValue to UI Error" + ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Current search text, updated by the oninput binding, read by FilterItems and cleared
        /// after each selection.
        /// </summary>
        private string inputValue = string.Empty;
        /// <summary>
        /// Whether the dropdown is rendered. Only ShowLayer, FilterItems and ShowInputContainer set
        /// it, and only while the control has focus.
        /// </summary>
        private bool showLayer = false;
        /// <summary>
        /// Keyboard highlight: selectedIndex is -1 for none, and both are reset by FilterItems and
        /// SelectItem.
        /// </summary>
        private object selectedItem = null;
        private int selectedIndex = -1;
        private string lastSearchQuery = string.Empty;
        /// <summary>
        /// Holds focused while focus is inside the input container and is added to its class.
        /// </summary>
        private string inputClass = "";
        /// <summary>
        /// Not a parameter. It is filled from the bound string or by user actions in selection
        /// order, and that order is the order of the joined value.
        /// </summary>
        public List<object> SelectedItems { get; set; } = new List<object>();
        [Parameter]
        public int MaxCount { get; set; } = 16;
        [Parameter]
        public bool IsSingleLine { get; set; } = true;
        [Parameter]
        public bool Readonly { get; set; } = false;
        [Parameter]
        public bool UseInput { get; set; } = true;
        /// <summary>
        /// Splits the bound string, joins it back in GetSelectedValues, and also splits
        /// FilterFields.
        /// </summary>
        [Parameter]
        public char SetSeparator { get; set; } = ',';
        [Parameter]
        public SelectionMode Mode { get; set; } = SelectionMode.Multiple;
        [Parameter]
        public int FilterWindowWidth { get; set; } = 500;
        [Parameter]
        public int FilterWindowHeight { get; set; } = 700;
        
        /// <summary>
        /// Extra property names, separated by SetSeparator, that FilterItems searches besides
        /// DisplayField.
        /// </summary>
        [Parameter]
        public string FilterFields { get; set; }

        /// <summary>
        /// Rows currently offered in the dropdown, rebuilt by FilterItems. Its indexes are the ones
        /// used by selectedIndex and by the row ids.
        /// </summary>
        private List<object> filteredItems = new();
        /// <summary>
        /// True when the list should open upward; it is set by UpdateLayerPosition.
        /// </summary>
        private bool isAbove = false;
        /// <summary>
        /// Starts true, so nothing can open the list until HandleFocus runs. HandleFocusOut sets it
        /// back, and DelayedSearch polls it.
        /// </summary>
        private bool isFocusOut = true;
        private string ComponentUniqueId = Guid.NewGuid().ToString();
        
        private IEnumerable<object> _ItemsSource;

        private bool _isCarbon = false;
        /// <summary>
        /// Used for the geometry calls in UpdateLayerPosition; the JS property below is used for
        /// the void calls that take LoginInfo.
        /// </summary>
        [Inject]
        CommonJSRuntime JSRuntime { get; set; } = null;

        /// <summary>
        /// Decides whether the list opens above the control: it does when the control's bottom edge
        /// lies below 70 percent of the window height. For example, with a top of 600, a height of
        /// 40 and a window of 800, 640 is more than 560, so the list goes above.
        /// </summary>
        private async Task UpdateLayerPosition()
        {
            try
            {
                // Returns until an element has been captured, so calls before the first render
                // change nothing.
                if (containerRef.Equals(default(ElementReference))) { return; }

                // Get Bounding Client Rect
                var boundingRect = await JSRuntime.InvokeAsync<BoundingClientRect>("getBoundingClientRect", containerRef);
                if (boundingRect != null)
                {
                    var windowHeight = await JSRuntime.InvokeAsync<double>("getWindowHeight");
                    isAbove = boundingRect.Top + boundingRect.Height > windowHeight * 0.7;                    
                }
            }
            catch (Exception)
            {
            }
        }
                
        /// <summary>
        /// Replaces the selection with the items whose ValueField string matches each code in
        /// order. Empty entries are dropped, so A,,B yields A and B; unknown codes are skipped and
        /// a repeated code adds the same item twice.
        /// </summary>
        public void SetValues(string codes)
        {
            SelectedItems.Clear();            
            if (string.IsNullOrEmpty(codes)) return;
            var codeList = codes.Split(new[] { SetSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var code in codeList)
            {
                var item = ItemsSource.FirstOrDefault(x => x.GetPropValue(ValueField)?.ToString() == code);
                if (item != null)
                {
                    SelectedItems.Add(item);
                }
            }
            StateHasChanged();
        }

        /// <summary>
        /// Returns the ValueField value of each selected item in selection order, not the items
        /// themselves.
        /// </summary>
        public IEnumerable<object> GetSelectedItems()
        {
            return this.SelectedItems.Select(x => x.GetPropValue(ValueField));
        }

        /// <summary>
        /// Joins those values with SetSeparator; for items with values A and B and the default
        /// separator the result is A,B.
        /// </summary>
        public string GetSelectedValues()
        {
            return string.Join(SetSeparator, GetSelectedItems());
        }

        /// <summary>
        /// 선택한 값이 하나있을때 InputControl로 복귀함. 
        /// Single(Non Tagify)가 Selector로 변경됨.
        /// </summary>
        private async void ShowInputContainer()
        {
            // Same steps as ShowLayer followed by FilterItems, but without raising
            // OnDropdownToggle. The list only opens if focus is inside the control.
            Console.WriteLine("ShowInputContainer called");
            await UpdateLayerPosition();            
            if (!this.isFocusOut) this.showLayer = true;
            this.FilterItems();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clicking the SingleSelector container hands it to the script function findInputControl,
        /// the same function the other layouts call from an inline attribute.
        /// </summary>
        private async void HandleContainerClick()
        {
            await this.JS.TryInvokeVoidAsync(this.AppDataSvc.LoginInfo, "findInputControl", containerRef);
        }

        private void HandleInputClick()
        {
            Console.WriteLine("HandleInputClick called");
            ShowLayer();
            FilterItems();
        }

        /// <summary>
        /// Opening also refilters so the rows reflect the current text and selection; closing only
        /// hides.
        /// </summary>
        private void ToggleDropdown()
        {
            Console.WriteLine("ToggleDropdown called");
            if (this.showLayer == false)
            {
                ShowLayer();
                FilterItems();
            }
            else
            {
                HideLayer();
            }
        }

        /// <summary>
        /// Declared async void, so callers carry on without waiting. The FilterItems call that
        /// usually follows also sets showLayer when focused, so the list opens either way.
        /// </summary>
        private async  void ShowLayer()
        {
            await UpdateLayerPosition();

            if (!this.isFocusOut) this.showLayer = true;
            Console.WriteLine($"showLayer : {showLayer} ShowLayer()가 호출됨");
            await OnDropdownToggle.InvokeAsync();
        }

        private async void HideLayer()
        {
            this.showLayer = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Measures position first, then marks the control focused so later ShowLayer and
        /// FilterItems calls may open the list.
        /// </summary>
        private  async void HandleFocus()
        {
            await UpdateLayerPosition();

            inputClass = "focused";
            this.isFocusOut = false;
        }
        /// <summary>
        /// Closes the list at once and re-renders, then checks again after 200 ms.
        /// </summary>
        private async void HandleFocusOut(FocusEventArgs e)
        {
            this.isFocusOut = true;
            Console.WriteLine($"isFocusOut : {isFocusOut}, HandleFocusOut called");

            
            this.showLayer = false;            
            inputClass = "";

            await this.InvokeAsync(StateHasChanged);

            await Task.Delay(200);  // 비동기 작업 추가
            // If focus came back within the delay and something set showLayer again, the list is
            // left open; otherwise HideLayer re-renders it closed.
            if (showLayer)
            {
                Console.WriteLine($"showLayer : {showLayer} showLayer was set to true during delay");
            }
            else
            {
                HideLayer();
            }
        }

        /// <summary>
        /// Keyboard handling for the input. Arrows move the highlight or open the list, Enter
        /// commits, Backspace on empty text removes the last tag, and every other key opens the
        /// list and schedules a search.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            Console.WriteLine("HandleKeyDown called : " + e.Key);

            if (e.Key == "F3")
            {
                // FilterWindow is only set when UseFilterWindow renders the window, so F3 does
                // nothing otherwise.
                FilterWindow?.Open();
                return;
            }

            if (e.Key == "ArrowDown")
            {
                if (showLayer == false)
                {
                    ShowLayer();
                    FilterItems();
                }
                else
                {
                    // ArrowDown only opens a closed list; once the list is open it moves the
                    // highlight.
                    MoveSelection(1);
                }
            }
            else if (e.Key == "ArrowUp" && this.showLayer)
            {
                MoveSelection(-1);
            }
            else if (e.Key == "Enter" && this.showLayer)
            {
                // Select the first item if nothing is selected
                if (selectedIndex < 0 && filteredItems.Count > 0)
                {
                    await SelectItem(filteredItems[0]);
                }

                // After the SelectItem above, selectedIndex is back to -1 and inputValue is empty,
                // so neither branch runs again. A highlighted row is selected here, and with no
                // rows, AllowCustomInput turns the typed text into a new item.
                if (selectedIndex >= 0 && selectedIndex < filteredItems.Count)
                {
                    await SelectItem(filteredItems[selectedIndex]);
                }
                else if (this.AllowCustomInput && !string.IsNullOrWhiteSpace(this.inputValue))
                {
                    await AddCustomItem(this.inputValue);
                }                
            }
            else if (e.Key == "Backspace" && string.IsNullOrEmpty(inputValue) && SelectedItems?.Count() > 0)
            {
                RemoveItem(SelectedItems.Last());
            }
            else
            {
                // This includes keys such as Shift or Tab. Each keystroke starts its own
                // DelayedSearch, so several filters can run after a burst of typing.
                ShowLayer();
                DelayedSearch();
            }            
        }

        /// <summary>
        /// Moves the highlight with wrap-around. With 5 rows, Down from index 4 gives (4+1+5)%5=0
        /// and Up from index 0 gives (0-1+5)%5=4.
        /// </summary>
        private async void MoveSelection(int delta)
        {
            if (filteredItems.Count > 0)
            {
                selectedIndex = (selectedIndex + delta + filteredItems.Count) % filteredItems.Count;
                selectedItem = filteredItems[selectedIndex];

                // Scroll into view if the selected item is out of the visible area
                await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "scrollIntoViewIfNeeded", $"autocomplete-item-{selectedIndex}");
            }
        }

        /// <summary>
        /// Waits up to 500 ms, so the oninput binding has updated inputValue, then filters. It
        /// stops waiting as soon as focus leaves, and skips filtering in that case.
        /// </summary>
        private async void DelayedSearch()
        {
            Console.WriteLine($"isFocusOut : {isFocusOut}, DelayedSearch called");
            try
            {
                int waitSec = 500;
                DateTime startTime = DateTime.Now;

                // Polls every 50 ms instead of waiting once, so losing focus ends the wait early.
                while (!isFocusOut && (DateTime.Now - startTime).TotalMilliseconds < waitSec)
                {
                    await Task.Delay(50); // Check every 50ms
                }

                if (!isFocusOut)
                {
                    Console.WriteLine($"isFocusOut : {isFocusOut}, DelayedSearch called");
                    FilterItems();
                }
            }
            catch (TaskCanceledException)
            {
                // Task cancellation, do nothing
            }
        }

        /// <summary>
        /// Property shown in tags and rows, always searched by FilterItems, and matched against
        /// typed text for custom items.
        /// </summary>
        [Parameter]
        public string DisplayField { get; set; }

        /// <summary>
        /// String form of the ValueField value, used to compare items when leaving selected ones
        /// out of the list.
        /// </summary>
        private string GetValue(object item)
        {
            return Convert.ToString(item.GetPropValue(ValueField)) ?? string.Empty;
        }

        /// <summary>
        /// String form of the DisplayField value, used for the duplicate test in CreateCustomItem.
        /// </summary>
        private string GetDisplayValue(object item)
        {
            return Convert.ToString(item.GetPropValue(DisplayField)) ?? string.Empty;
        }

        /// <summary>
        /// Returns null when the DisplayField value is not a string, so such tags and rows show no
        /// text.
        /// </summary>
        private string GetDisplayText(object item)
        {
            return item.GetPropValue(DisplayField) as string;
        }

        /// <summary>
        /// Rebuilds filteredItems from ItemsSource and the current text, leaving out already
        /// selected items, then resets the highlight, opens the list if focused and re-renders.
        /// </summary>
        private void FilterItems()
        {
            Console.WriteLine($"isFocusOut : {isFocusOut}, PerformSearch called");            
            if (ItemsSource == null) return;

            lastSearchQuery = inputValue;

            // 필터링할 필드 목록
            var fieldsToFilter = (FilterFields ?? "").Split(SetSeparator, StringSplitOptions.RemoveEmptyEntries)
                .Select(field => field.Trim())
                .ToList();

            // DisplayField도 필터링에 포함
            if (!fieldsToFilter.Contains(DisplayField))
            {
                fieldsToFilter.Add(DisplayField);
            }

            // Space-separated keywords are all required, for example ab cd gives two keywords that
            // an item must both match.
            var keywords = inputValue.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                                 .Select(HangulHelper.ExtractInitials) // 키워드도 초성 추출
                                 .ToList();

            if (keywords.Count == 0)
            {
                // With no keywords every unselected item is offered.
                this.filteredItems = this.ItemsSource
                    .Where(item => !this.SelectedItems.Select(selected => GetValue(selected)).Contains(GetValue(item)))
                    .ToList();
            }
            else
            {
                // An item matches when every keyword is found, ignoring case, in the
                // HangulHelper.ExtractInitials form of at least one listed field. Fields whose
                // value is not a string never match.
                this.filteredItems = this.ItemsSource
                    .Where(item =>
                        keywords.All(keyword =>
                            fieldsToFilter.Any(field =>
                            {
                                var fieldValue = item.GetPropValue(field) as string;
                                if (fieldValue != null)
                                {
                                    string initials = HangulHelper.ExtractInitials(fieldValue);

                                    // `contains` 비교
                                    return initials.Contains(keyword, StringComparison.OrdinalIgnoreCase);
                                }

                                return false;
                            })
                        ))
                    .Where(item => !this.SelectedItems.Select(selected => GetValue(selected)).Contains(GetValue(item)))
                    .ToList();

                
                // With AllowCustomInput, unless a row's display text equals the input ignoring
                // case, a new item built from the text is appended as the last row so it can be
                // picked like any other.
                if (AllowCustomInput && !filteredItems.Any(item => string.Equals(GetDisplayText(item), inputValue, StringComparison.OrdinalIgnoreCase)))
                {
                    var customItem = CreateCustomItem(inputValue);
                    if (customItem != null)
                    {
                        filteredItems.Add(customItem);
                    }
                }
            }

            selectedItem = null;
            selectedIndex = -1;
            if (!this.isFocusOut) this.showLayer = true;
            // Not awaited, so handler errors are not observed here.
            this.OnInputChange.InvokeAsync(inputValue);
            this.StateHasChanged();

        }

        /// <summary>
        /// Commits an item from the list, the keyboard or the filter window. Single modes replace
        /// the selection, while the other modes append it unless the list already contains it.
        /// </summary>
        private async Task SelectItem(object item)
        {
            Console.WriteLine("SelectItem called");

            if (this.Mode == SelectionMode.SingleTagify || Mode == SelectionMode.Single || Mode == SelectionMode.SingleSelector)
            {
                SelectedItems.Clear(); // 단일 선택 모드에서는 기존 선택을 초기화
                SelectedItems.Add(item);                
            }
            else if (!SelectedItems.Contains(item))
            {
                SelectedItems.Add(item);
            }

            // The bound value is written before OnSelected runs, so handlers see the updated
            // value.
            await UI_To_ItemValue();
            await OnSelected.InvokeAsync(item);
            selectedItem = null;
            selectedIndex = -1;
            this.inputValue = string.Empty; // 검색어 초기화
            // Refilters before HideLayer so the rows drop the chosen item, then HideLayer leaves
            // the list closed even though FilterItems reopens it while focused.
            this.FilterItems();
            HideLayer();
            await UpdateLayerPosition();
            await this.InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Does nothing when the item is not in the selection. Otherwise it rewrites the bound
        /// value, raises OnDeselected and repositions the list.
        /// </summary>
        private async void RemoveItem(object item)
        {
            if (SelectedItems != null && SelectedItems.Remove(item))
            {
                await UI_To_ItemValue();
                await OnDeselected.InvokeAsync(item);
                await UpdateLayerPosition();
                await this.InvokeAsync(StateHasChanged);
            }
        }
        #region Main Item
        [Inject]
        AppDataService AppDataSvc { get; set; } = null;

        [Inject]
        private IBlazorDownloadFileService DownFileService { get; set; } = null;

        [Inject]
        private NavigationManager NavManager { get; set; } = null;

        [Inject]
        private CommonJSRuntime JS { get; set; } = null;

  

        [Inject]
        private JalveTec.RxComponents._keenthemes.IKTTheme KTTheme { get; set; } = null;

        /// <summary>
        /// Filter-window state: the search text, the grid columns and the staged rows.
        /// </summary>
        private ComponentViewMdoel ViewModel { get; set; } = new  ComponentViewMdoel();

        [Parameter]
        public bool UseFilterWindow
        {
            get { return _useFilterWindow; }
            set { _useFilterWindow = value; }
        }

        [Parameter]
        public string FilterFieldName { get; set; }

        /// <summary>
        /// Holds the filter window's state; the two grids and the search box bind to its members.
        /// </summary>
        class ComponentViewMdoel
        {
            public string FilterDataGridFieldName { get; set; }

            public string Search { get; set; }
            public List<EntityFieldDetail> Columns { get; set; } = new List<EntityFieldDetail>();
            public List<object> SelectedItems { get; set; } = new List<object>();
        }

        private bool _IsFilterSelected = false;
        
        #endregion Main Item

        #region Filter Window
        private bool _useFilterWindow = false;

        private RwWindow FilterWindow { get; set; }
        private RwDataGrid FilterGrid { get; set; }
        private RwDataGrid FilterSelectedGrid { get; set; }
        private RwTextBox FilterTextBox { get; set; }
       
        /// <summary>
        /// Rebinds the main grid with the current search text each time the search box value
        /// changes.
        /// </summary>
        private  async void FiterWindowSearch()
        {
            await FilterGrid.DataBind(new RwGridDataBindOptions() {FilterString = this.ViewModel.Search });
        }

        /// <summary>
        /// Waits half a second before focusing the search box and setting up the same ArrowUp,
        /// ArrowDown and F3 key handling on its element, so the arrows drive the grid.
        /// </summary>
        private async void OnFilterWindowOpen()
        {
            await Task.Delay(500);

            FilterTextBox.Focus();

            await this.JS.TryInvokeVoidAsync(this.AppDataSvc.LoginInfo, "window.rwPreventKeyInput", FilterTextBox.TextBoxElement, new string[] { "ArrowUp", "ArrowDown", "F3" });
        }

        /// <summary>
        /// Arrow keys move the grid's current row.
        /// </summary>
        private  async void FilterTextBoxOnkeyDown(KeyboardEventArgs e)
        {
            Console.WriteLine("FilterTextBoxOnkeyDown " + e.Key);

            if (e.Key == "ArrowDown")
            {
                this.FilterGrid.MoveDown();
            }
            else if (e.Key == "ArrowUp")
            {
                this.FilterGrid.MoveUp();
            }

            await this.InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Enter works in two steps: the first press stages the grid's current row, and a second
        /// press on the row that is staged first closes the window and commits it with SelectItem.
        /// Escape removes the last staged row.
        /// </summary>
        private async void FilterTextBoxOnkeyUp(KeyboardEventArgs e)
        {
            Console.WriteLine( " FilterTextBoxOnkeyUp " +e.Key);

            if (e.Key == "Enter")
            {
                if (this.FilterGrid?.SelectedItem != null)
                {
                    if (this.FilterGrid.SelectedItem == this.ViewModel.SelectedItems.FirstOrDefault())
                    {
                        this.FilterWindow.Close();
                        await SelectItem(this.ViewModel.SelectedItems.FirstOrDefault());
                        this._IsFilterSelected = true;
                        // Returns focus to the main input after the window closes.
                        await this.JS.TryInvokeVoidAsync("rwtext_setfocus", this._textInput, true);
                        return;
                    }
                    else
                    {
                        this.AddFilterSelectedItem(this.FilterGrid.SelectedItem);
                    }
                }
            }
            else if (e.Key == "Escape")
            {

                object last_item = this.ViewModel.SelectedItems.LastOrDefault();

                if (last_item != null)
                {
                    this.ViewModel.SelectedItems.Remove(last_item);
                    await this.FilterSelectedGrid.DataBind();
                    await this.InvokeAsync(StateHasChanged);
                }               
                
            }
        }

        /// <summary>
        /// Commits only the first staged row, in the same way as the second Enter in the search
        /// box.
        /// </summary>
        private async void ApplyCode()
        {
            if (this.ViewModel.SelectedItems.FirstOrDefault() != null)
            {
                this.FilterWindow.Close();
                await SelectItem(this.ViewModel.SelectedItems.FirstOrDefault());
                this._IsFilterSelected = true;
                await this.JS.TryInvokeVoidAsync("rwtext_setfocus", _textInput, true);
                return;
            }
        }

        /// <summary>
        /// In Single and SingleTagify modes the staged list is replaced, otherwise appended to. The
        /// row staged is FilterGrid.SelectedItem.
        /// </summary>
        private async void AddFilterSelectedItem(object item)
        {
            if (Mode == SelectionMode.SingleTagify || Mode == SelectionMode.Single)
            {
                this.ViewModel.SelectedItems.Clear();
                this.ViewModel.SelectedItems.Add(this.FilterGrid.SelectedItem);
                await this.FilterSelectedGrid.DataBind();
                await this.InvokeAsync(StateHasChanged);
            }
            else
            {
                this.ViewModel.SelectedItems.Add(this.FilterGrid.SelectedItem);
                await this.FilterSelectedGrid.DataBind();
                await this.InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// A cell click always replaces the staged list with that row, whatever the Mode.
        /// </summary>
        private async void OnFilterDataGridClick(CellClickEventArgs e)
        {
            this.ViewModel.SelectedItems.Clear();
            this.ViewModel.SelectedItems.Add(e.Item);
            await this.FilterSelectedGrid.DataBind();
            await this.InvokeAsync(StateHasChanged);        
        }
        #endregion Filter Window

    }
}
