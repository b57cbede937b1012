/*
 * Renders a checkbox input with a label tied to it by the component ID, and keeps its state in
 * _Value. A change event carrying a bool updates _Value and writes it into ItemSource at Path
 * through DataUpdate. It then raises OnChagned with the new state, and the component re-renders
 * afterwards. The Value parameter reads and writes _Value directly, so whenever the parent passes
 * Value again on a re-render, that value replaces the local state. On first render DataBind forces
 * a re-render only when ItemSource is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using BlazorDownloadFile;
using Elvavo.RxControls.Data.Entity;
using Faker;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RsComponent;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.Component
{
    public class RsCheckBox : RsComponentBase
    {
        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] NavigationManager NavManager { get; set; } = null;
        [Inject] CommonJSRuntime JS { get; set; } = null;
        [Inject] IKTTheme KTTheme { get; set; } = null;

        /// <summary>
        /// The fixed classes always come first and ContainerClass is appended after a space; a null
        /// ContainerClass adds nothing, leaving a trailing space.
        /// </summary>
        public string _ContainerClass = "form-check form-check-custom form-check-solid";

        /// <summary>
        /// Attributes that match no parameter are collected here and added to the input after the
        /// built-in ones, so a same-named attribute here takes precedence.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> InputAttributes { get; set; }

        [Parameter] public object ItemSource { get; set; }
        [Parameter] public string Path { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool Enabled { get; set; }

        [Parameter] public EventCallback<RsCheckBoxArgs> OnChagned { get; set; }

        [Parameter] public int DebounceDelay { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string ContainerClass { get; set; }
        [Parameter] public string Label { get; set; }
        [Parameter] public object Tag { get; set; }
        [Parameter] public string Placeholder { get; set; }

        private string _Class { get; set; }
        public bool _Value = false;
        [Parameter] 
        public bool Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", _ContainerClass + " " + ContainerClass);
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-check-input");
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "id", ID);
            builder.AddAttribute(6, "value", _Value);
            // Blazor writes a boolean attribute only when it is true, so false leaves checked and
            // disabled off the input.
            builder.AddAttribute(7, "checked", _Value);
            builder.AddAttribute(8, "disabled", Disabled);
            // Created with this component as receiver, so the component re-renders after the
            // handler runs.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _OnChanged));
            builder.AddMultipleAttributes(10, InputAttributes);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n    ");
            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "form-check-label");
            builder.AddAttribute(14, "for", ID);
            builder.AddContent(15, Label);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            _Class = _Class + " " + Class;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);
                DataBind();
            }
        }

        public void DataBind()
        {
            try
            {
                if (ItemSource == null) return;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void DataUpdate()
        {
            try
            {
                // Without ItemSource there is nothing to write to, but the finally block still
                // re-renders.
                if (ItemSource == null) return;
                ItemSource.SetPropValue(Path, _Value);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                StateHasChanged();
            }
        }

        async void _OnChanged(ChangeEventArgs e)
        {
            try
            {
                await Task.Delay(0);
                // Blazor supplies a bool for checkbox change events; any other value is ignored,
                // with no write-back and no callback.
                if (e.Value is bool)
                {
                    bool ischecked = (bool)e.Value;
                    // _Value is set first because DataUpdate reads it when writing to ItemSource.
                    _Value = ischecked;
                    DataUpdate();

                    // Skipped when the parent bound no handler.
                    if (OnChagned.HasDelegate)
                    {
                        await OnChagned.InvokeAsync(new RsCheckBoxArgs()
                        {
                            IsChecked = ischecked,
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                StateHasChanged();
            }
        }
    }

}
