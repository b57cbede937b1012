/*
 * Renders a labelled text input that page script turns into a tag editor, keeping a property of a
 * bound object in step with it. After the first render, RsTag.init receives the input's ID, the
 * Type and a DotNetObjectReference, and the script reports edits by calling Change_Value. That
 * callback stores the text in _Value, writes it to ItemSource at Path through DataUpdate, and
 * raises OnChagned. DataBind runs once, after init, to load the starting text from ItemSource.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.JSInterop;
using JalveTec.RsComponent;
using JalveTec.Services;

using JalveTec.Models;
using BlazorDownloadFile;
using JalveTec.Common;
using Toolbelt.Blazor.FileDropZone;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;

namespace JalveTec.RxComponents.Component
{
	public class RsTag : RsComponentBase
	{
		#region Inject
		[Inject] AppDataService AppDataSvc { get; set; } = null!;
		[Inject] IBlazorDownloadFileService DownFileService { get; set; } = null!;
		[Inject] NavigationManager NavManager { get; set; } = null!;
		[Inject] CommonJSRuntime JS { get; set; } = null!;
		[Inject] IKTTheme KTTheme { get; set; } = null!;
		#endregion

		#region Parameter
		[Parameter] public RsTextBoxTypes Type { get; set; }

		[Parameter] public object ItemSource { get; set; } = new object();
		[Parameter] public string Path { get; set; } = null!;
		[Parameter] public bool ReadOnly { get; set; } = false;
		[Parameter] public bool Enabled { get; set; }
		[Parameter] public EventCallback<RsTextBoxArgs> OnChagned { get; set; }
		[Parameter] public int DebounceDelay { get; set; }
		[Parameter] public string Class { get; set; } = null!;
		[Parameter] public string ContainerClass { get; set; } = "mb-8";
		[Parameter] public object Tag { get; set; } = null!;
		[Parameter] public string Placeholder { get; set; } = null!;

		/// <summary>
		/// Base CSS classes. OnInitialized appends rs-isrequired and the caller's Class only once,
		/// so later changes to IsRequired or Class do not show here.
		/// </summary>
		private string _Class { get; set; } = "form-control w-f-14 f-ns-normal ";

		private string _Value = "";
		[Parameter]
		public string Value
		{
			get { return _Value; }
			set
			{
				_Value = value;
			}
		}
		#endregion

		#region Building
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "fv-row " + ContainerClass);
			if (!string.IsNullOrEmpty(Title))
			{
				__builder.OpenElement(2, "label");
				__builder.AddAttribute(3, "for", ID);
				// IsRequired adds the "required" class to the label, in addition to rs-isrequired
				// on the input.
				__builder.AddAttribute(4, "class", (IsRequired ? "required" : "") + "  form-label");
				__builder.AddContent(5, Title);
				__builder.CloseElement();
			}
			__builder.OpenElement(6, "input");
			__builder.AddAttribute(7, "type", "text");
			__builder.AddAttribute(8, "id", ID);
			__builder.AddAttribute(9, "name", ID);
			__builder.AddAttribute(10, "class", _Class);
			__builder.AddAttribute(11, "autocomplete", "off");
			__builder.AddAttribute(12, "readonly", ReadOnly);
			__builder.AddAttribute(13, "placeholder", Placeholder);
			__builder.AddAttribute(14, "value", BindConverter.FormatValue(Value));
			// The binder only sets Value. An edit that arrives this way does not reach ItemSource
			// or OnChagned; those are updated only through JS_Change_Value.
			__builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, __value => Value = __value, Value));
			// Marks value as the attribute the onchange binder updates, so Blazor's diff keeps the
			// browser's current value in sync.
			__builder.SetUpdatesAttributeName("value");
			__builder.CloseElement();
			__builder.CloseElement();
		}
		#endregion

		#region Method

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// 필수 style 출력
			if (this.IsRequired)
			{
				this._Class += " rs-isrequired";
			}
			// Example: with IsRequired true and Class "w-100", the result is the base classes,
			// then " rs-isrequired", then " w-100".
			this._Class = _Class + " " + this.Class;
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				var dotNetReference = DotNetObjectReference.Create(this);
				// The reference is passed together with the method name "Change_Value", which must
				// match the JSInvokable name on JS_Change_Value.
				await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "RsTag.init", ID, Type, dotNetReference, "Change_Value");
				// Called after the script call, so the initial Value is loaded once the script has
				// set up the input.
				DataBind();
			}
		}

		/// <summary>
		/// ItemSource로 데이터 바인딩함
		/// </summary>
		public void DataBind()
		{
			try
			{
				if (ItemSource == null) return;
				// The property at Path must hold a string or null. Any other type makes this cast
				// throw InvalidCastException, which is rethrown below.
				this.Value = (string)ItemSource.GetPropValue(this.Path);
				StateHasChanged();
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
			}
		}

		/// <summary>
		/// ItemSource에 데이터 업데이트
		/// </summary>
		public void DataUpdate()
		{
			try
			{
				if (ItemSource == null) return;
				// Writes the current text into the property named by Path.
				ItemSource.SetPropValue(this.Path, this._Value);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				StateHasChanged();
			}

		}
		#endregion

		#region Event Method


		/// <summary>
		/// js에서 옴
		/// </summary>
		/// <param name="val"></param>
		///
		[JSInvokable("Change_Value")]
		public async Task JS_Change_Value(string val)
		{
			try
			{
				await Task.Delay(0);
				// The text from the script replaces _Value as it is, so an empty string also
				// clears the bound property through DataUpdate.
				this._Value = val;
				// 데이터 업데이트
				DataUpdate();
				// 이벤트함수 호출 
				if (OnChagned.HasDelegate)
					await OnChagned.InvokeAsync(new RsTextBoxArgs() { Text = val });
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// Re-renders even when the write or the event handler throws, so the input shows
				// the stored _Value.
				StateHasChanged();
			}
		}
		#endregion
	}
}
