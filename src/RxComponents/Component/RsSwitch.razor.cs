/*
 * Renders a Bootstrap-style checkbox switch and writes each toggle back into a property of a bound
 * object. The checked state lives in _Value, fed by the Value parameter, and is rendered as both
 * the value and checked attributes. A change event that carries a bool updates _Value. DataUpdate
 * then stores it in ItemSource at Path, and OnChagned reports the new state. Enabled and Readonly
 * are applied once, in OnInitialized, by adding entries to InputAttributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Primitives;
using Elvavo.RxControls.Data.Entity;
using JalveTec.RsComponent;
using JalveTec.Services;
using JalveTec.RxComponents._keenthemes;
using BlazorDownloadFile;
using JalveTec.Common.Services;
using JalveTec.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalveTec.RxComponents.Component
{
	public class RsSwitch : RsComponentBase
	{
		#region Inject
		[Inject] AppDataService AppDataSvc { get; set; } = null!;
		[Inject] IBlazorDownloadFileService DownFileService { get; set; } = null!;
		[Inject] NavigationManager NavManager { get; set; } = null!;
		[Inject] CommonJSRuntime JS { get; set; } = null!;
		[Inject] IKTTheme KTTheme { get; set; } = null!;

		#endregion

		#region Parameter
		[Parameter] public object? ItemSource { get; set; }
		[Parameter] public string Path { get; set; } = null!;
		[Parameter] public bool Readonly { get; set; } = false;

		[Parameter] public EventCallback<RsCheckBoxArgs> OnChagned { get; set; }
		/// <summary>
		/// Attributes that match no parameter are collected here and spread onto the input after
		/// the fixed ones, so a duplicate name here takes precedence.
		/// </summary>
		[Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> InputAttributes { get; set; } = new Dictionary<string, object>();
		[Parameter] public int DebounceDelay { get; set; }
		[Parameter] public bool Enabled { get; set; } = true;
		[Parameter] public string ContainerClass { get; set; } = "form-check form-switch form-check-custom form-check-solid";
		[Parameter] public string Class { get; set; }
		[Parameter] public string Label { get; set; }
		
		[Parameter] public object Tag { get; set; }
		[Parameter] public string Placeholder { get; set; } = null!;

		private string _Class { get; set; } = null;
		public bool? _Value;
		[Parameter]
		public bool? Value
		{
			get { return _Value; }
			set
			{
				_Value = value;
			}
		}
		#endregion

		#region Building
		/// <summary>
		/// Sequence numbers are constants so Blazor can diff renders. The label block, 11 to 14, is
		/// simply absent when Label is empty.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", ContainerClass);
			__builder.OpenElement(2, "input");
			__builder.AddAttribute(3, "class", "form-check-input " + Class);
			__builder.AddAttribute(4, "type", "checkbox");
			__builder.AddAttribute(5, "id", ID);
			__builder.AddAttribute(6, "readonly", Readonly);
			__builder.AddAttribute(7, "value", _Value);
			// Blazor omits a bool attribute that is false or null, so the box is checked only when
			// _Value is true.
			__builder.AddAttribute(8, "checked", _Value);
			// Routes the native change event to _OnChanged instead of a bind, so the write to
			// ItemSource and the OnChagned event happen in one place.
			__builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _OnChanged));
			__builder.AddMultipleAttributes(10, InputAttributes);
			__builder.CloseElement();
			if (Label != null && !StringExtensions.IsNullOrEmpty(Label))
			{
				__builder.OpenElement(11, "label");
				// The label is linked to the input by its ID but carries d-none, so it is in the
				// markup without being displayed.
				__builder.AddAttribute(12, "class", "form-check-label d-none");
				__builder.AddAttribute(13, "for", ID);
				__builder.AddContent(14, Label);
				__builder.CloseElement();
			}
			__builder.CloseElement();
		}
		#endregion

		protected override void OnInitialized()
		{
			base.OnInitialized();

			_Class = _Class + " " + this.Class;
			if (!Enabled)
			{
				// Dictionary.Add throws on a duplicate key, so a caller must not pass its own
				// disabled attribute while Enabled is false. The same holds for onclick while
				// Readonly is true.
				InputAttributes.Add("disabled", "disabled");
			}
			if (Readonly)
			{
				// The HTML readonly attribute does not stop a checkbox from toggling, so a click
				// handler returning false is added to cancel the click.
				InputAttributes.Add("onclick", "return false");
			}
		}

		/// <summary>
		/// DataBind runs only after the first render. Later changes to ItemSource are picked up
		/// only if DataBind is called again.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				await Task.Delay(0);
				DataBind();
			}
		}

		#region Method
		/// <summary>
		/// ItemSource로 데이터 바인딩함
		/// </summary>
		public void DataBind()
		{
			try
			{
				// Only re-renders. The checked state comes from Value, not from ItemSource.
				if (ItemSource == null) return;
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
				// Writes _Value, which may be null, into the property named by Path.
				ItemSource.SetPropValue(Path, this._Value);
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
		/// 체크 상태 변경 이벤트
		/// </summary>
		/// <param name="e"></param>
		private async void _OnChanged(Microsoft.AspNetCore.Components.ChangeEventArgs e)
		{
			bool ischecked;
			try
			{
				await Task.Delay(0);
				// 이벤트 정보를 계산을 위한 파라메터로 전달한다.				
				switch (e.Value)
				{
					// source of event is radio or checkbox
					case bool ischk:
						// For a checkbox, Blazor supplies the checked state as a bool, so ischk is
						// true after checking and false after unchecking.
						ischecked = ischk;
						_Value = ischecked;
						// 데이터 업데이트
						DataUpdate();
						// 이벤트함수 호출 
						if (OnChagned.HasDelegate)
							await OnChagned.InvokeAsync(new RsCheckBoxArgs() { IsChecked = ischecked });
						break;
					// Change events whose value is not a bool write nothing and raise no event,
					// though the finally block still re-renders.
					default:
						break;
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
		#endregion
	}
}
