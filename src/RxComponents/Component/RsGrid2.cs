/*
 * Renders a Telerik grid whose columns come from a list of EntityFieldDetail settings rather than
 * from TItem itself. BuildRenderTree adds one GridColumn per visible setting and gives each a cell
 * template from GetColumnTemplate2. That template reads the cell value by reflection along a
 * dotted FieldName path and picks a text box, combo box, date input or formatted number by
 * Gc_Type. Edits go to EntityHelper.SetPropValue with the row and field path. Row clicks and
 * selection changes are kept in SelectedItemss and passed to the parent through callback
 * parameters. Initialization loads active ItemMaster records, and after the first render a page
 * script is started with GridName.
 */
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Elvavo.RxEntityFramework;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.ST;
using RxMES.Core.Model.System;
using JalveTec.Services;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using Microsoft.AspNetCore.Components.Web;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Collections.ObjectModel;
using System.Dynamic;
using RxMES.Core.Model.BS;


namespace JalveTec.RxComponents.Component
{
    /// <summary>
    /// Nothing constrains TItem, so every value lookup is done by reflection on the runtime type of
    /// each row.
    /// </summary>
    public class RsGrid2<TItem> : ComponentBase
    {
		/// <summary>
		/// When true, Text, ComboBox and DateTime cells render input controls that write back to
		/// the row; when false they render read-only markup or a disabled combo.
		/// </summary>
		[Parameter]
		public bool EditMode { get; set; } = false;

		/// <summary>
		/// Passed to the grid's Pageable parameter; pages hold 20 rows.
		/// </summary>
		[Parameter]
		public bool IsPageable { get; set; } = true;

		/// <summary>
		/// Used both as the grid's CSS class and as the argument to rsGrid_init, so the two must
		/// match.
		/// </summary>
		[Parameter] public string GridName { get; set; } = "";
		/// <summary>
		/// Row data bound to the grid; OnRowClick and StockChangeHandler also index into it, so
		/// positions here must match CurrentIdx and the rows the grid reports.
		/// </summary>
		[Parameter] public ObservableCollection<TItem> ItemsSource { get; set; }
		/// <summary>
		/// Read on every render; a null list throws when the columns fragment enumerates it.
		/// </summary>
		[Parameter] public List<EntityFieldDetail> ColumnsSource { get; set; }

		[Parameter] public Action<string> ChangeItemCode { get; set; }
		[Parameter] public Action<decimal, string, object> StockChangeHandler_Event { get; set; }
		/// <summary>
		/// Raised from the grid's SelectedItemsChanged callback with the new selection;
		/// AddToSelectedCollection changes the selection without raising it.
		/// </summary>
		[Parameter] public Action<IEnumerable<TItem>> SelectedItemChangedEvent { get; set; }
		/// <summary>
		/// Only read in OnInitializedAsync, where it chooses GridSelectMode.
		/// </summary>
		[Parameter] public bool IsGridSelectionMulti { get; set; } = false;
		[Parameter] public Action<TItem> OnRowClick_Event { get; set; }
		/// <summary>
		/// Fired by KeyHandlerTb without awaiting the returned task.
		/// </summary>
		[Parameter] public EventCallback ChangeCellValue_Event { get; set; }
		[Parameter] public Action<TItem> OnRowDoubleClick_Event { get; set; }
		[Parameter] public Action DeleteHander { get; set; }
		/// <summary>
		/// Bound to the grid's SelectedItems; replaced by the grid callback, by OnRowClick and by
		/// EditHandler.
		/// </summary>
		[Parameter] public IEnumerable<TItem> SelectedItemss { get; set; } = new List<TItem>();
		/// <summary>
		/// Used with CurrentIdx by StockChangeHandler, which puts CurrentItem back into ItemsSource
		/// at CurrentIdx; a CurrentIdx of -1 means nothing is written.
		/// </summary>
		[Parameter] public TItem CurrentItem { get; set; }
		[Parameter] public int CurrentIdx { get; set; } = -1;


		/// <summary>
		/// Active item masters, loaded once in OnInitializedAsync and searched by item code in
		/// OnValueChanged; null until that load finishes.
		/// </summary>
		IEnumerable<ItemMaster> ItemMasterList { get; set; }
		/// <summary>
		/// Each component instance builds its own repositories, each with a fresh Dac from
		/// AppCommon.CreateDac().
		/// </summary>
		EntityRepository<GroupCodeItem> RepositoryGroupCdoeItem { get; set; } = new EntityRepository<GroupCodeItem> { Dac = JalveTec.Common.AppCommon.AppCommon.CreateDac() };
		EntityRepository<ItemMaster> dbItemMaster { get; set; } = new EntityRepository<ItemMaster> { Dac = JalveTec.Common.AppCommon.AppCommon.CreateDac() };

		/// <summary>
		/// The output is built by hand: the grid first, then a style block. Sequence numbers stay
		/// fixed per call site so the renderer can match frames between renders.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<TelerikGrid<TItem>>(0);
			builder.AddComponentParameter(1, "Data", ItemsSource);
			builder.AddComponentParameter(2, "ScrollMode", GridScrollMode.Scrollable);
			// With a fixed 100px height and Scrollable mode, rows beyond that height scroll inside
			// the grid.
			builder.AddComponentParameter(3, "Height", "100px");
			builder.AddComponentParameter(4, "Sortable", true);
			builder.AddComponentParameter(5, "Pageable", IsPageable);
			builder.AddComponentParameter(6, "Resizable", true);
			builder.AddComponentParameter(7, "Reorderable", false);
			builder.AddComponentParameter(8, "PageSize", 20);
			builder.AddComponentParameter(9, "OnRowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowDoubleClickHandler));
			builder.AddComponentParameter(10, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowClick));
			builder.AddComponentParameter(11, "Groupable", false);
			builder.AddComponentParameter(12, "SelectionMode", GridSelectionMode.Single);
			builder.AddComponentParameter(13, "FilterMode", GridFilterMode.None);
			builder.AddComponentParameter(14, "Class", GridName);
			// OnUpdate goes to UpdateItem and OnEdit to EditHandler, which makes the edited row
			// the single selection.
			builder.AddComponentParameter(15, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, UpdateItem));
			builder.AddComponentParameter(16, "OnEdit", EventCallback.Factory.Create<GridCommandEventArgs>(this, EditHandler));
			builder.AddComponentParameter(17, "Navigable", true);
			builder.AddComponentParameter(18, "ShowColumnMenu", true);
			builder.AddComponentParameter(19, "SelectedItems", SelectedItemss);
			// This keeps the local SelectedItemss in step with the grid's selection and tells the
			// parent through SelectedItemChangedEvent.
			builder.AddComponentParameter(20, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<TItem>>(this, (Action<IEnumerable<TItem>>)(value => { SelectedItemss = value; SelectedItemChangedEvent?.Invoke(value); })));
			// The columns fragment is rebuilt from ColumnsSource on each render, so changing that
			// list and re-rendering changes the columns.
			builder.AddComponentParameter(21, "GridColumns", (RenderFragment)(columnsBuilder =>
			{
				foreach (var column in ColumnsSource)
				{
					var width = "";
					// A zero Gc_Width gets 200px; any other value is used as stored, e.g. 150
					// gives "150px".
					if (column.Gc_Width == 0)
					{
						width = 200.ToString() + "px";
					}
					else
					{
						width = column.Gc_Width.ToString() + "px";
					}

					// Hidden columns add no GridColumn at all rather than a hidden one.
					if (!column.Gc_Hide)
					{
						var textAlign = ColumnTextAlign.Center;
						// Gc_Align is compared case-sensitively: only exactly "Left" or "Right"
						// change the alignment, anything else centers, and a null Gc_Align throws
						// here.
						if (column.Gc_Align.Equals("Left"))
						{
							textAlign = ColumnTextAlign.Left;
						}
						else if (column.Gc_Align.Equals("Right"))
						{
							textAlign = ColumnTextAlign.Right;
						}

						var editable = false;
						// Any non-null Remark, even an empty one, makes the column non-editable,
						// and GetColumnTemplate2 also shows such Text cells read-only.
						if (column.Remark == null)
						{
							editable = true;
						}

						columnsBuilder.OpenComponent<GridColumn>(22);
						// The Template takes over cell rendering, so the cell shows what
						// GetColumnTemplate2 builds for Gc_Type instead of the grid's own display
						// of Field.
						columnsBuilder.AddComponentParameter(23, "Template", GetColumnTemplate2(column));
						columnsBuilder.AddComponentParameter(24, "Field", column.FieldName);
						columnsBuilder.AddComponentParameter(25, "MinResizableWidth", (decimal)column.Gc_MinWidth);
						columnsBuilder.AddComponentParameter(26, "MaxResizableWidth", (decimal)column.Gc_MaxWidth);
						columnsBuilder.AddComponentParameter(27, "Title", column.DisplayColumnName);
						columnsBuilder.AddComponentParameter(28, "TextAlign", (ColumnTextAlign?)textAlign);
						columnsBuilder.AddComponentParameter(29, "Editable", editable);
						columnsBuilder.AddComponentParameter(30, "Width", width);
						columnsBuilder.CloseComponent();
					}
				}
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(31, "\r\n\r\n");
			// Combo boxes in cells carry btn-d-none, which hides their drop-down button;
			// rxEditCombo shows it again while the pointer is over the combo.
			builder.AddMarkupContent(32, "<style>\r\n\t.btn-d-none > button {\r\n\t\tdisplay: none;\r\n\t}\r\n\r\n\t.rxEditCombo:hover > button {\r\n\t\tdisplay: block;\r\n\t}\r\n</style>");
		}

		/// <summary>
		/// Returns a cell template bound to one column setting; the grid invokes it per row with
		/// that row as context. The row's value is found by reflection first, then Gc_Type selects
		/// the control.
		/// </summary>
		public RenderFragment<object> GetColumnTemplate2(EntityFieldDetail column)
		{
			var propName = column.FieldName;
			return context => builder =>
			{
				// The path is split on every cell render: "Qty" reads row.Qty directly, while
				// "Item.Name" reads row.Item and then its Name.
				var properties = propName.Split('.').ToList();
				PropertyInfo propertyInfo = null;
				var typeName = "";
				var controlName = "";
				object propValue = null;
				var FieldName = "";
				var remakrks = "";
				// rowContext keeps the row itself, because context is reassigned to the leaf value
				// on dotted paths and edits must still be written to the row.
				var rowContext = context;
				var bLess0 = false;

				if (properties.Count == 1)
				{
					// GetProperty returns null for a name the row type lacks, and GetValue on it
					// then throws.
					propertyInfo = context.GetType().GetProperty(propName);
					typeName = column.Gc_Type;
					propValue = propertyInfo.GetValue(context);
					FieldName = column.FieldName;
					remakrks = column.Remark;
				}
				else
				{
					object tmpContext = context;
					int i = 0;
					// Each step reads the next property from the previous value. If a value along
					// the way is null, the walk stops and propValue stays null, so the cell shows
					// empty text, or 0.00 for Decimal.
					foreach (var prpPath in properties)
					{
						propertyInfo = tmpContext.GetType().GetProperty(prpPath);

						tmpContext = propertyInfo.GetValue(tmpContext);
						if (tmpContext == null)
						{
							break;
						}

						if (FieldName.Equals("투입원료") || FieldName.Equals("생산수량") || FieldName.Equals("상품") || FieldName.Equals("샘플") || FieldName.Equals("재고이동") || (FieldName.Equals("재고조사")))
						{
							bLess0 = true;
						}
						i++;
					}
					context = tmpContext;
					typeName = column.Gc_Type;
					controlName = column.Gc_Background;
					FieldName = column.FieldName;
					remakrks = column.Remark;


					if (context != null)
					{
						propValue = context;
					}
				}

				// Types are matched case-sensitively; a Gc_Type other than Text, ComboBox,
				// DateTime or Decimal renders an empty cell.
				if (typeName.Equals("Text"))
				{
					if (EditMode)
					{
                        // A Remark keeps the field read-only even in edit mode, matching the
                        // Editable flag set in BuildRenderTree.
                        if (remakrks == null)
                        {
                            builder.OpenComponent<TelerikTextBox>(0);
                            builder.AddComponentParameter(1, "Value", propValue?.ToString());
                            builder.AddComponentParameter(2, "Class", "rxEditCell");
                            // The value is written into the row through the whole FieldName path,
                            // since for a dotted path context already holds the leaf value.
                            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(rowContext, FieldName, value)));
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.OpenElement(0, "div");
                            builder.AddContent(1, propValue);
                            builder.CloseElement();
                        }
                    }
					else
					{
						builder.OpenElement(0, "div");
						builder.AddContent(1, propValue);
						builder.CloseElement();
					}
				}
				else if (typeName.Equals("ComboBox"))
				{
					// Options are the shared CodeItems whose GroupCode equals the column's
					// Gc_Code_Value; the combo shows CodeName and binds CodeValue.
					var groupCode = column.Gc_Code_Value;
					var comboDatas = JalveTec.Common.AppCommon.AppCommon.CodeItems.Where(x => x.GroupCode == groupCode);

					if (EditMode)
					{
						builder.OpenElement(0, "span");
						builder.OpenComponent<TelerikComboBox<GroupCodeItem, object>>(0);
						builder.AddComponentParameter(1, "Data", comboDatas);
						builder.AddComponentParameter(2, "TextField", "CodeName");
						builder.AddComponentParameter(3, "ValueField", "CodeValue");
						builder.AddComponentParameter(4, "class", "rxEditCell btn-d-none  rxEditCombo");
						builder.AddComponentParameter(5, "Value", propValue);
						// The new selection is written back to the row.
						builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<object>(this, __value => Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(rowContext, FieldName, __value)));
						// ValueExpression is built over the local propValue copy, not over the
						// row's property.
						builder.AddComponentParameter(7, "ValueExpression", (System.Linq.Expressions.Expression<Func<object>>)(() => propValue));
						builder.CloseComponent();
						builder.CloseElement();
					}
					else
					{
						// Read mode still renders a combo, only disabled, so a stored code is
						// displayed through its matching CodeName.
						builder.OpenElement(0, "span");
						builder.OpenComponent<TelerikComboBox<GroupCodeItem, object>>(0);
						builder.AddComponentParameter(1, "Data", comboDatas);
						builder.AddComponentParameter(2, "Enabled", false);
						builder.AddComponentParameter(3, "TextField", "CodeName");
						builder.AddComponentParameter(4, "ValueField", "CodeValue");
						builder.AddComponentParameter(5, "Value", propValue);
						builder.AddComponentParameter(6, "class", "btn-d-none w-combo rxEditCell rxEditCombo");
						builder.CloseComponent();
						builder.CloseElement();
					}
				}
				else if (typeName.Equals("DateTime"))
				{
					if (EditMode)
					{
						builder.OpenElement(0, "span");
						builder.OpenComponent<TelerikDateInput<object>>(0);
						builder.AddComponentParameter(1, "Value", propValue);
						builder.AddComponentParameter(2, "Class", "rxEditCell");
						builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<object>(this, __value => Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(rowContext, FieldName, __value)));
						builder.CloseComponent();
						builder.CloseElement();
					}
					else
					{
						builder.OpenElement(0, "div");
						builder.AddAttribute(1, "class");
						builder.AddAttribute(2, "style", "text-align: left;");
						builder.AddContent(3, propValue);
						builder.CloseElement();
					}

				}
				else if (typeName.Equals("Decimal"))
				{
					var dvalue = Convert.ToDouble(propValue);
					var svalue = string.Format("{0:0.00}", dvalue);

					builder.OpenElement(0, "div");
					builder.AddAttribute(1, "style", $"text-align:right !important; ");

					// bLess0 can only be set on the dotted-path branch; when set, the cell gets
					// the highlightCellBackGroud class.
					if (bLess0)
					{
						builder.AddAttribute(2, "class", "highlightCellBackGroud");
					}
					else
					{
						builder.AddAttribute(2, "class", "");
					}

					builder.AddContent(3, svalue);
					builder.CloseElement();
				}
			};
		}
		/// <summary>
		/// Same lookup and the same Text, ComboBox and DateTime rendering as GetColumnTemplate2,
		/// without the highlight check. The Decimal branch instead renders a numeric box whose
		/// changes go to StockChangeHandler.
		/// </summary>
		public RenderFragment<object> GetColumnEditTemplate(EntityFieldDetail column)
		{
			var propName = column.FieldName;
			return context => builder =>
			{
				var properties = propName.Split('.').ToList();
				PropertyInfo propertyInfo = null;
				var typeName = "";
				object propValue = null;
				var FieldName = "";
				var remarks = "";
				var rowContext = context;

				if (properties.Count == 1)
				{
					propertyInfo = context.GetType().GetProperty(propName);
					typeName = column.Gc_Type;
					propValue = propertyInfo.GetValue(context);
					FieldName = column.FieldName;
					remarks = column.Remark;
				}
				else
				{
					object tmpContext = context;
					int i = 0;
					foreach (var prpPath in properties)
					{
						propertyInfo = tmpContext.GetType().GetProperty(prpPath);
						tmpContext = propertyInfo.GetValue(tmpContext);
						if (tmpContext == null)
						{
							break;
						}
						i++;
					}
					context = tmpContext;
					typeName = column.Gc_Type;
					FieldName = column.FieldName;
					remarks = column.Remark;

					if (context != null)
					{
						propValue = context;
					}
				}

				if (typeName.Equals("Text"))
				{
					if (EditMode)
					{
						if (remarks == null)
						{
							builder.OpenComponent<TelerikTextBox>(0);
							builder.AddComponentParameter(1, "Value", propValue?.ToString());
							builder.AddComponentParameter(2, "Class", "rxEditCell");
							builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(rowContext, FieldName, value)));
							builder.CloseComponent();
						}
						else
						{
							builder.OpenElement(0, "div");
							builder.AddContent(1, propValue);
							builder.CloseElement();
						}
					}
					else
					{
						builder.OpenElement(0, "div");
						builder.AddContent(1, propValue);
						builder.CloseElement();
					}
				}
				else if (typeName.Equals("ComboBox"))
				{
					var groupCode = column.Gc_Code_Value;
					var comboDatas = JalveTec.Common.AppCommon.AppCommon.CodeItems.Where(x => x.GroupCode == groupCode);

					if (EditMode)
					{
						builder.OpenElement(0, "span");
						builder.OpenComponent<TelerikComboBox<GroupCodeItem, object>>(0);
						builder.AddComponentParameter(1, "Data", comboDatas);
						builder.AddComponentParameter(2, "TextField", "CodeName");
						builder.AddComponentParameter(3, "ValueField", "CodeValue");
						builder.AddComponentParameter(4, "class", "rxEditCell btn-d-none  rxEditCombo");
						builder.AddComponentParameter(5, "Value", propValue);
						builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<object>(this, __value => Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(rowContext, FieldName, __value)));
						builder.AddComponentParameter(7, "ValueExpression", (System.Linq.Expressions.Expression<Func<object>>)(() => propValue));
						builder.CloseComponent();
						builder.CloseElement();
					}
					else
					{
						builder.OpenElement(0, "span");
						builder.OpenComponent<TelerikComboBox<GroupCodeItem, object>>(0);
						builder.AddComponentParameter(1, "Data", comboDatas);
						builder.AddComponentParameter(2, "Enabled", false);
						builder.AddComponentParameter(3, "TextField", "CodeName");
						builder.AddComponentParameter(4, "ValueField", "CodeValue");
						builder.AddComponentParameter(5, "Value", propValue);
						builder.AddComponentParameter(6, "class", "btn-d-none w-combo rxEditCell rxEditCombo");
						builder.CloseComponent();
						builder.CloseElement();
					}
				}
				else if (typeName.Equals("DateTime"))
				{
					if (EditMode)
					{
						builder.OpenElement(0, "span");
						builder.OpenComponent<TelerikDateInput<object>>(0);
						builder.AddComponentParameter(1, "Value", propValue);
						builder.AddComponentParameter(2, "Class", "rxEditCell");
						builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<object>(this, __value => Elvavo.RxControls.Data.Entity.EntityHelper.SetPropValue(rowContext, FieldName, __value)));
						builder.CloseComponent();
						builder.CloseElement();
					}
					else
					{
						builder.OpenElement(0, "div");
						builder.AddAttribute(1, "class");
						builder.AddAttribute(2, "style", "text-align: left;");
						builder.AddContent(3, propValue);
						builder.CloseElement();
					}

				}
				else if (typeName.Equals("Decimal"))
				{
					var dvalue = Convert.ToDouble(propValue);
					var FieldName_Edit = propertyInfo.Name;

					// N2 shows two decimals with group separators, e.g. 1234.5 as 1,234.50 under
					// an en-US culture; the box is rendered with Enabled false.
					builder.OpenComponent<TelerikNumericTextBox<double>>(0);
					builder.AddComponentParameter(1, "Value", dvalue);
					builder.AddComponentParameter(2, "ValueExpression", (System.Linq.Expressions.Expression<Func<double>>)(() => dvalue));
					builder.AddComponentParameter(3, "Class", "rxEditCell EditDecimalCell");
					builder.AddComponentParameter(4, "Format", "N2");
					builder.AddComponentParameter(5, "Enabled", false);
					builder.AddComponentParameter(6, "ShowSpinButtons", true);
					// A change does not write the number into the row; StockChangeHandler only
					// puts CurrentItem back at CurrentIdx.
					builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v => StockChangeHandler(v, FieldName, rowContext)));
					builder.CloseComponent();
				}
			};
		}
		protected override async Task OnInitializedAsync()
		{
			await Task.Delay(0);
			// The page script needs a CSS class to find the grid. When GridName is empty a fixed
			// default is used, set before the first render so the grid is drawn with it.
			if(GridName == "") GridName = "abcd1234";
			// Only items with IsUse equal to true are loaded, so OnValueChanged resolves an
			// inactive item code to null.
			ItemMasterList = await dbItemMaster.SetFilter(x => x.IsUse, Elvavo.RxControls.Data.Entity.FilterTypes.Equals, true).SelectListAsync();
			// Set once here, so a later change of IsGridSelectionMulti does not update
			// GridSelectMode.
			if(IsGridSelectionMulti == true)
			{
				GridSelectMode = Telerik.Blazor.GridSelectionMode.Multiple;
			}
			else
			{
				GridSelectMode = Telerik.Blazor.GridSelectionMode.Single;
			}
		}
		/// <summary>
		/// The script runs only after the first render, once the element with the GridName class
		/// exists in the page; later renders do not call it again.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				// The login info from AppDataSvc is passed along with the function name and
				// GridName.
				await JS.TryInvokeVoidAsync(AppDataSvc.LoginInfo, "rsGrid_init", new object[] { GridName });
			}
		}
		GridSelectionMode GridSelectMode { get; set; } = GridSelectionMode.Single;
		/// <summary>
		/// Logs the key for a keyboard event or the pointer coordinates for a mouse event; nothing
		/// else is done with the row.
		/// </summary>
		private async Task OnRowClickHandler(GridRowClickEventArgs args)
		{
			await Task.Delay(0);
			object model = args.Item;

			EventArgs e = args.EventArgs;
			if (e is KeyboardEventArgs keyboardEventArgs)
				Console.WriteLine("The user clicked " + keyboardEventArgs.Key + " on row ...");

			e = args.EventArgs;
			if (e is MouseEventArgs mouseEventArgs)
				Console.WriteLine($"The user clicked {mouseEventArgs.ClientX} {mouseEventArgs.ClientY} on row ...");
		}


		//_______  Handling Cell Focus
		private void OnCellFocus(FocusEventArgs e)
		{
			Console.WriteLine("OnCellFocus");
		}
		//_______ Handling Cell Render
		private void OnCellRender(GridCellRenderEventArgs e)
		{
		}

		//_______Handling Keyboard Input
		void KeyHandlerTb(KeyboardEventArgs e)
		{
			// The parent callback is started without awaiting, so the log line below can run
			// before an asynchronous callback finishes.
			ChangeCellValue_Event.InvokeAsync();

			var msg = "Textbox: " + e.Type + ", key: " + e.Key;
			Console.WriteLine(msg);
		}

		//_______Handling Keyboard Input
		void KeyHandlerNtb(KeyboardEventArgs e)
		{
			var msg = "Numeric: " + e.Type + ", key: " + e.Key;
			Console.WriteLine(msg);
		}

		//_______ Handling Row Render
		private void OnRowRender(GridRowRenderEventArgs args)
		{
		}
		private void MyOnChangeHandler(object theUserInput)
		{
		}

		//_______ Handling Row Events
		private void ShowDetail(GridRowClickEventArgs args)
		{
		}
		/// <summary>
		/// The value is cast, not converted: null passes through as null, and any non-string value
		/// throws InvalidCastException.
		/// </summary>
		void ItemCodeOnChangeHandler(object itemcode)
		{
			ChangeItemCode?.Invoke((string)itemcode);
		}
		int SelectedRowIndex { get; set; } = -1;
		/// <summary>
		/// Records the clicked row's position, tells the parent, then makes that row the only
		/// selection. IndexOf gives -1 when no equal row is in ItemsSource.
		/// </summary>
		void OnRowClick(GridRowClickEventArgs args)
		{
			TItem model = (TItem)args.Item;
			SelectedRowIndex = ItemsSource.IndexOf(model);
			OnRowClick_Event?.Invoke(model);
			AddToSelectedCollection(model);
		}
		void OnRowDoubleClickHandler(GridRowClickEventArgs args)
		{
			TItem model = (TItem)args.Item;
		}

		/// <summary>
		/// Deletion is left entirely to the parent's DeleteHander; with none set, nothing happens.
		/// </summary>
		public void DeleteRow()
		{
			DeleteHander?.Invoke();
		}

		/// <summary>
		/// Assigning through the ObservableCollection indexer raises a Replace change; a CurrentIdx
		/// at or past the count throws ArgumentOutOfRangeException.
		/// </summary>
		void StockChangeHandler(double userInput, string FieldName, object row_context)
		{
			Task.Delay(2000);
			if (CurrentIdx > -1)
				ItemsSource[CurrentIdx] = CurrentItem;
		}
		/// <summary>
		/// Replaces an object inside a row by item code. The code is looked up in ItemMasterList,
		/// and the path in columnz is walked up to its second-to-last segment, where the found
		/// ItemMaster, or null, is assigned. For ["Detail","Item","ItemCode"], step 1 moves to
		/// row.Detail and step 2 sets row.Detail.Item. With a one-segment path the count test never
		/// matches, so nothing is set.
		/// </summary>
		private object OnValueChanged(object val, List<string> columnz, object row_context)
		{
			var item_code = Convert.ToString(val);

			var item = ItemMasterList.Where(x => x.ItemCode == item_code).FirstOrDefault();

			var counter = 0;
			PropertyInfo propInfo = null;
			var tmpContext = row_context;

			foreach (var column in columnz)
			{
				counter += 1;
				propInfo = tmpContext.GetType().GetProperty(column);
				if (counter == columnz.Count - 1)
				{
					propInfo.SetValue(tmpContext, item);
					break;
				}

				tmpContext = propInfo.GetValue(tmpContext);
			}
			// Re-renders so that cells reading through the replaced object show its values.
			StateHasChanged();
			return val;
		}
		/// <summary>
		/// Makes the row whose edit command fired the single selection.
		/// </summary>
		public void EditHandler(GridCommandEventArgs args)
		{
			TItem item = (TItem)args.Item;
			AddToSelectedCollection(item);
		}
		/// <summary>
		/// Replaces the selection with a one-row list. SelectedItemChangedEvent is not raised from
		/// here, so the parent only hears about selections the grid itself reports.
		/// </summary>
		public void AddToSelectedCollection(TItem item)
		{
			List<TItem> selection = new List<TItem>();
			selection.Add(item);
			SelectedItemss = new List<TItem>();
			SelectedItemss = selection;
		}

		public void UpdateItem(GridCommandEventArgs args)
		{
			// The cast throws InvalidCastException when the row is not a BaseEntity; nothing else
			// is done with it.
			Elvavo.RxControls.Data.Entity.BaseEntity item = (Elvavo.RxControls.Data.Entity.BaseEntity)args.Item;
		}
		/// <summary>
		/// Formats a signed change with two decimals: -1.5 gives "-1.50", 2 gives "+2.00" and 0
		/// gives an empty string.
		/// </summary>
		private string GetNPNumber(decimal qty)
		{
			string fmtString = "";
			var fmtQty = string.Format("{0:0.00}", qty);
			if (qty < 0)
			{
				fmtString = fmtQty;
			}
			else if (qty > 0)
			{
				fmtString = "+" + fmtQty;
			}
			else
			{
				fmtString = "";
			}

			return fmtString;

		}
		public List<ItemStockTotal> GridData { get; set; } = new List<ItemStockTotal>();
		/// <summary>
		/// JS and AppDataSvc are used in OnAfterRenderAsync; the framework fills these injected
		/// properties before OnInitializedAsync runs, replacing the null defaults.
		/// </summary>
		[Inject] CommonJSRuntime JS { get; set; } = null;
		[Inject] AppDataService AppDataSvc { get; set; } = null;
		[Inject] IBlazorDownloadFileService DownFileService { get; set; } = null;
		[Inject] NavigationManager NavManager { get; set; } = null;
		[Inject] IKTTheme KTTheme { get; set; } = null;
	}
}
