/*
 * Renders a filterable combo box of item master records next to three numeric boxes bound to
 * ItemsSource's quantity, unit price and price. OnInitialized builds a SqlDac and then loads the
 * item list through dbItemMaster, calling StateHasChanged so the combo is drawn with the loaded
 * data. The chosen ItemCode is written to SelectedItemCode by the combo's ValueChanged callback.
 * Each numeric box writes back through a ContentModel setter, which raises a property-change
 * notification only when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Elvavo.RxEntityFramework;
using Elvavo.RxEntityFramework.DbDac;
using Elvavo.RxControls.Data.Entity;
using Elvavo.RxControls.Data;

using JalveTec.Services;
using JalveTec.RsComponent;
using JalveTec.Common.AppCommon;
using JalveTec.RxComponents._keenthemes;
using RxMES.Core.Model.SD;
using RxMES.Core.Model.System;
using RxMES.Core.Model.MM;




namespace JalveTec.RxComponents.Component
{

	public class SelectItem : ComponentBase
	{
		/// <summary>
		/// Repository that InitColumn reads ItemMaster rows from; its Dac is set from
		/// AppCommon.CreateDac when the component is constructed.
		/// </summary>
		public EntityRepository<ItemMaster> dbItemMaster = new EntityRepository<ItemMaster>()
		{
			Dac = AppCommon.CreateDac()
		};
		/// <summary>
		/// Assigned in OnInitialized, with AppCommon.Mesnstr as its connection string.
		/// </summary>
		private SqlDac dac = null;

		// 기본 객체를 생성

		public ContentModel ItemsSource { get; set; } = new ContentModel();
		/// <summary>
		/// Holds no list until InitColumn assigns one; the combo is bound to whatever this holds at
		/// render time.
		/// </summary>
		private List<ItemMaster> ItemMasterList { get; set; }
		private SelectItem selectitem { get; set; }
		/// <summary>
		/// Two-way bound to the combo's Value; it starts empty, so no item is selected.
		/// </summary>
		private string SelectedItemCode = "";

		#region Render

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "d-flex flex-row w-540 justify-content-between pb-2");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "w-form");
			builder.AddAttribute(4, "style", "width : 200px;");
			// The type arguments match the bindings below: items are ItemMaster and the value is
			// the string ItemCode.
			builder.OpenComponent<TelerikComboBox<ItemMaster, string>>(5);
			builder.AddAttribute(6, "Data", ItemMasterList);
			builder.AddAttribute(7, "TextField", "ItemName");
			builder.AddAttribute(8, "ValueField", "ItemCode");
			// Typed text matches anywhere in ItemName, not only at its start.
			builder.AddAttribute(9, "FilterOperator", StringFilterOperator.Contains);
			// OnChange only triggers a re-render; the selected code itself reaches
			// SelectedItemCode through ValueChanged below.
			builder.AddAttribute(10, "OnChange", EventCallback.Factory.Create<object>(this, OnChangeHandler));
			builder.AddAttribute(11, "Placeholder", "제품을 선택하세요.");
			builder.AddAttribute(12, "Class", "searchCombo2");
			builder.AddAttribute(13, "Filterable", true);
			builder.AddAttribute(14, "Value", SelectedItemCode);
			builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedItemCode = value));
			builder.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => SelectedItemCode));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "d-flex flex-row justify-content-end");
			// The quantity box passes null, so the Arrows attribute is never set and the
			// component's default applies; the two price boxes pass false to hide the spin arrows.
			RenderAmountBox(builder, 19, "w-ms w-form me-3", null,
				ItemsSource.Qty, value => ItemsSource.Qty = value, () => ItemsSource.Qty);
			RenderAmountBox(builder, 20, "w-ms w-form  me-3", false,
				ItemsSource.UnitPrice, value => ItemsSource.UnitPrice = value, () => ItemsSource.UnitPrice);
			RenderAmountBox(builder, 21, "w-ms w-form me-3", false,
				ItemsSource.Price, value => ItemsSource.Price = value, () => ItemsSource.Price);
			builder.CloseElement();

			builder.CloseElement();
		}

		// 금액 입력 박스
		private void RenderAmountBox(RenderTreeBuilder builder, int sequence, string wrapperClass, bool? arrows,
			decimal value, Action<decimal> setValue, Expression<Func<decimal>> valueExpression)
		{
			// The region gives the helper's inner sequence numbers 0–8 their own scope, so one
			// helper can be called three times under the same parent without clashing.
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", wrapperClass);
			builder.OpenComponent<TelerikNumericTextBox<decimal>>(2);
			// Whole numbers with group separators: 1234567.8 is shown as "1,234,568".
			builder.AddAttribute(3, "Format", "#,0");
			// Sequence 4 is added only when a value is given; leaving it out is allowed because
			// frames are matched by sequence.
			if (arrows.HasValue)
				builder.AddAttribute(4, "Arrows", arrows.Value);
			builder.AddAttribute(5, "Class", "h-28 w-border-gray");
			builder.AddAttribute(6, "Value", value);
			builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<decimal>(this, setValue));
			builder.AddAttribute(8, "ValueExpression", valueExpression);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseRegion();
		}

		#endregion

		#region Lifecycle

		protected override async void OnInitialized()
		{
			this.dac = new SqlDac();
			this.dac.ConnectionString = AppCommon.Mesnstr;
			await InitColumn();
		}

		// 초기 컬럼 세팅 작업
		async Task InitColumn()
		{
			try
			{
				await Task.Delay(0);
				// Only rows whose IsRemove equals false are loaded.
				ItemMasterList = await dbItemMaster.SetFilter(x => x.IsRemove, FilterTypes.Equal, false).SelectListAsync();
				// 첫 렌더 뒤에 읽혀도 콤보가 목록을 받도록 다시 그림
				StateHasChanged();
			}
			catch (Exception ex)
			{
				// On failure only the message is written to the console, and ItemMasterList keeps
				// its earlier value.
				Console.WriteLine(ex.Message);
			}
		}
        #endregion


        public void OnChangeHandler()
		{
		   this.StateHasChanged();
        }
		#region Inject

		[Inject]
		private IKTTheme KTTheme { get; set; } = null;

		[Inject] private AppDataService AppDataSvc { get; set; } = null;
		[Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
		[Inject] private NavigationManager NavManager { get; set; } = null;
		[Inject] private Common.Services.CommonJSRuntime JS { get; set; } = null;

		#endregion
		/// <summary>
		/// Each setter returns early when the new value equals the stored one, so OnPropertyChanged
		/// fires only on a real change.
		/// </summary>
		public class ContentModel : BaseEntity
		{
			private decimal _Qty;
			private decimal _UnitPrice;
			private decimal _Price;
			public decimal Qty
			{
				get { return _Qty; }
				set
				{
					// decimal.Equals compares by value, so 1.0 replacing 1.00 counts as equal and
					// raises nothing.
					if (decimal.Equals(_Qty, value))
						return;
					_Qty = value;
					OnPropertyChanged(nameof(Qty));
				}
			}
			public decimal UnitPrice
			{
				get { return _UnitPrice; }
				set
				{
					if (decimal.Equals(_UnitPrice, value))
						return;
					_UnitPrice = value;
					OnPropertyChanged(nameof(UnitPrice));
				}
			}
			public decimal Price
			{
				get { return _Price; }
				set
				{
					if (decimal.Equals(_Price, value))
						return;
					_Price = value;
					OnPropertyChanged(nameof(Price));
				}
			}
		}
	}
}
