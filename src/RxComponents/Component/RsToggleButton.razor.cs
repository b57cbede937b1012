/*
 * A labelled wrapper around TelerikToggleButton that shows one of two fragments depending on its
 * selected state. The component keeps its own state, which Telerik's SelectedChanged updates, and
 * takes the parent's value only when that value differs from the one the parent last gave. A click
 * passes the current state to OnClick, then, if ShowIndicator is set, asks script to turn off the
 * button's indicator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;
using System.Linq.Expressions;
using Telerik.Blazor.Components;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components.Authorization;
using RxMES.Core.Model.System;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common;

using Telerik.Blazor;
using Telerik.DataSource.Extensions;
using Microsoft.JSInterop;
using System.Net.Http;
using System.Net.Http.Json;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using JalveTec.RsComponent;
using JalveTec.Services;

namespace JalveTec.RxComponents.Component
{
    public class RsToggleButton : RsComponentBase
    {
        [Parameter] public string Class { get; set; } = "btn";
        [Parameter] public string ContainerClass { get; set; } = "";
        [Parameter] public RsButtonTypes Type { get; set; } = RsButtonTypes.Button;

        /// <summary>
        /// The parent's value is taken only when it changes, so a parent that re-renders with the
        /// value it gave before does not undo a click.
        /// </summary>
        [Parameter] public bool IsSelected { get => _IsSelected; set { if (value != _GivenSelected) _IsSelected = _GivenSelected = value; } }
        /// <summary>
        /// _IsSelected is the state shown; _GivenSelected is the parent's last value. Example: the
        /// parent gives false and a click makes the state true. If the parent re-renders with
        /// false, that matches _GivenSelected and is ignored; if it later gives true, both fields
        /// become true. Both fields start false.
        /// </summary>
        private bool _IsSelected, _GivenSelected;
        [Parameter] public bool ShowIndicator { get; set; } = true;
        [Parameter] public bool Disabled { get; set; } = false;
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> InputAttributes { get; set; }

        private string _indicator = "off";
        private Dictionary<string, object> Attrs = new Dictionary<string, object>();

        /// <summary>
        /// Adds the indicator entry only when _indicator is empty, so with its initial "off" the
        /// dictionary stays empty. Dictionary.Add throws on a key already present, so with an empty
        /// _indicator a second call throws.
        /// </summary>
        private Dictionary<string, object> Attributes()
        {
            if (string.IsNullOrEmpty(_indicator)) Attrs.Add("data-kt-indicator", "off");
            return Attrs;
        }
        [Parameter] public EventCallback<bool> OnClick { get; set; }

        /// <summary>
        /// Set in OnInitializedAsync: _Type becomes "reset" only for RsButtonTypes.Reset and
        /// otherwise stays null.
        /// </summary>
        public string _Type { get; set; }
        public string _Class { get; set; }

        [Parameter] public RenderFragment SelectedChildContent { get; set; }
        [Parameter] public RenderFragment UnSelectedChildContent { get; set; }


        [Inject] private AppDataService AppDataSvc { get; set; } = null;
        [Inject] private BlazorDownloadFile.IBlazorDownloadFileService DownFileService { get; set; } = null;
        [Inject] private NavigationManager NavManager { get; set; } = null;
        [Inject] private Common.Services.CommonJSRuntime JS { get; set; } = null;
        [Inject] private _keenthemes.IKTTheme KTTheme { get; set; } = null;

        private DotNetObjectReference<RsButton> DotNet { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-100 " + ContainerClass);
            if (!string.IsNullOrEmpty(Title))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", ID);
                builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + " " + TitleClass);
                builder.AddContent(5, Title);
                builder.CloseElement();
            }
            builder.OpenComponent<TelerikToggleButton>(6);
            builder.AddComponentParameter(7, "Class", Class);
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickHandler));
            builder.AddComponentParameter(9, "Selected", IsSelected);
            // Updates only _IsSelected and not _GivenSelected, so the next differing value from
            // the parent still wins.
            builder.AddComponentParameter(10, "SelectedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _IsSelected = value; }));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
            {
                // The fragment is chosen from IsSelected at the time the child content renders.
                if (IsSelected)
                {
                    content.AddContent(12, SelectedChildContent);
                }
                else
                {
                    content.AddContent(13, UnSelectedChildContent);
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await Task.Delay(0);

            // For example, ID "btn1" with the default Class gives "btn1 btn overflow-hidden".
            this._Class = ID + " " + Class + " overflow-hidden";
            if (Type == RsButtonTypes.Reset)
            {
                this._Type = "reset";
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(0);
            }
        }

        /// <summary>
        /// Passes IsSelected as it stands when the handler runs.
        /// </summary>
        public async Task OnClickHandler(MouseEventArgs e)
        {
            try
            {
                if (this.OnClick.HasDelegate)
                {
                    await OnClick.InvokeAsync(this.IsSelected);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Runs even when an OnClick handler throws; the exception still propagates after
                // the indicator call.
                if (this.ShowIndicator)
                {
                    await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsButton.indicatorOff", this.ID);
                }
            }

        }
    }
}
