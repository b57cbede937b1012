/*
 * Shows ItemsSource as a list of toggleable options. A toggle first applies the all-select rule,
 * then flips the item, re-renders and raises OnEvent with "Toggle". Selected values are read from
 * each item's Item through ValueMember.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Telerik.Blazor.Components;
using JalveTec.Common.AppCommon;
using RxMES.Core.Model.BS;
using JalveTec.Services;
using BlazorDownloadFile;
using JalveTec.Common.Services;
using JalveTec.RxComponents._keenthemes;
using JalveTec.RxComponents.C2024._01;
using System.Linq;
using JalveTec.RsComponent;
using Elvavo.RxControls.Data.Entity;

namespace JalveTec.RxComponents.C2024_01;
public partial class RwOptionList : RsComponentBase
{
    [Parameter] public List<RwListOptionItem> ItemsSource { get; set; }

    [Parameter] public string DisplayMember { get; set; }
    [Parameter] public string ValueMember { get; set; }

    [Parameter] public EventCallback<RwOptionListEvent> OnEvent { get; set; }
    
    
    public void DataBind()
    {
        StateHasChanged();
    }
    /// <summary>
    /// The all-select rule runs before the flip, so a toggled item is never cleared by its own
    /// rule. OnEvent is started without being awaited.
    /// </summary>
    private void ToggleSelect(RwListOptionItem item)
    {
        ToggleAllSelect(item);
        item.IsSelected = !item.IsSelected;
        StateHasChanged();

        if (OnEvent.HasDelegate) OnEvent.InvokeAsync(new RwOptionListEvent() { Event = "Toggle", Item = item });
    }
    /// <summary>
    /// ValueMember names the property that is read from each selected Item.
    /// </summary>
    public IEnumerable<Object> GetSelectedItems()
    {
        return ItemsSource.Where(x => x.IsSelected).Select(x => x.Item.GetPropValue(ValueMember));
    }
    /// <summary>
    /// Values are joined with commas and no escaping. For example, 3 and 7 give "3,7".
    /// </summary>
    public string GetSelectedValues()
    {
        return string.Join(",", GetSelectedItems());
    }

    /// <summary>
    /// Applies only when the first item is the all-select entry. Picking another item clears the
    /// first. Picking the all entry clears every other item. For example, with [All, A, B] and A
    /// selected, toggling All clears A, and then All itself is switched on. Errors are printed and
    /// ignored.
    /// </summary>
    private void ToggleAllSelect(RwListOptionItem item)
    {
        try
        {
            if (ItemsSource.FirstOrDefault()?.IsAllSelect ?? false)
            {
                if (!item.IsAllSelect)
                {
                    ItemsSource.FirstOrDefault().IsSelected = false;
                }
                else
                {
                    foreach (var x in ItemsSource.Where(x => x != item))
                    {
                        x.IsSelected = false;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    [Inject] private AppDataService AppDataSvc { get; set; } = null;
    [Inject] private IBlazorDownloadFileService DownFileService { get; set; } = null;
    [Inject] private NavigationManager NavManager { get; set; } = null;
    [Inject] private CommonJSRuntime JS { get; set; } = null;
    [Inject] private IKTTheme KTTheme { get; set; } = null;
   
}
