/*
 * Tests how input components and the entity helpers treat a bound record: dotted-path reads and
 * writes that convert to the property type, numeric textbox storage, single-date picker binding,
 * and logging of failed script calls. The component tests render through RxTestContext with an
 * ItemSource and Path. They call JS_Change_Value as the script would, then check the record. The
 * failure test makes JS interop throw and polls the error-log table for the rows.
 */
using Bunit;
using Elvavo.RxControls.Data.Entity;
using JalveTec.Common.AppCommon;
using JalveTec.RsComponent;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using RxMES.Core.Model.MM;
using RxMES.Core.Model.SD;
using RxMES.Core.Model.ST;
using Xunit;

namespace JalveTec.RxComponents.Tests.Rules;

/// <summary>The rules the input jobs rest on: paths on the bound record, numeric conversion, picker paths, script failures.</summary>
public class InputRuleTests
{
    [Fact]
    public void EntityHelper_ReadsAndWritesDottedPathsConvertingToThePropertyType()
    {
        // The row dictionary holds the item under the key "Item", so "Item.…" paths go through
        // that key and then into the object's properties.
        var item = new ItemMaster { ItemStockSummary = new ItemStockTotal { Qty = 500 } };
        var setting = new RsComponentSetting();
        var row = new Dictionary<string, object> { ["Item"] = item };

        Assert.Equal(500m, item.GetPropValue("ItemStockSummary.Qty"));
        Assert.Equal(500m, row.GetPropValue("Item.ItemStockSummary.Qty"));
        // A null intermediate (ItemStockSummary2 is never set) or an unknown property reads as
        // null instead of throwing.
        Assert.Null(item.GetPropValue("ItemStockSummary2.Qty"));
        Assert.Null(item.GetPropValue("NoSuchField"));

        // Values convert to the property type: "12.5" becomes 12.5m, int 3 becomes 3m, "true"
        // becomes true, and "solid" becomes RsControlStyle.Solid.
        item.SetPropValue("ItemStockSummary.Qty", "12.5");
        row.SetPropValue("Item.ItemSePrice", 3);
        item.SetPropValue("IsUse", "true");
        item.SetPropValue("ItemID", 7L);
        setting.SetPropValue("ControlStyles", "solid");
        // Writing through a null intermediate creates nothing, so ItemStockSummary2 is still null
        // at the end.
        item.SetPropValue("ItemStockSummary2.Qty", 1);
        // "abc" cannot convert, and the later assertion shows ItemSePrice keeps the 3m written
        // just before.
        item.SetPropValue("ItemSePrice", "abc");
        // A key the dictionary lacks is added with the raw value.
        row.SetPropValue("Memo", "비고");

        Assert.Equal(12.5m, item.ItemStockSummary.Qty);
        Assert.Equal(3m, item.ItemSePrice);
        Assert.True(item.IsUse);
        Assert.Equal(7, item.ItemID);
        Assert.Equal(RsControlStyle.Solid, setting.ControlStyles);
        Assert.Null(item.ItemStockSummary2);
        Assert.Equal("비고", row["Memo"]);
    }

    [Fact]
    public async Task RsTextbox_NumericKindStoresTheNumberInThePropertyTypeAndZeroForNone()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemSePrice = 120 };
        var total = new ItemStockTotal();
        var price = ctx.Render<RsTextbox>(p => p.Add(x => x.Type, RsTextBoxTypes.Numeric).Add(x => x.DecimalLength, 2)
            .Add(x => x.ItemSource, item).Add(x => x.Path, "ItemSePrice"));
        var qty = ctx.Render<RsTextbox>(p => p.Add(x => x.Type, RsTextBoxTypes.Numeric).Add(x => x.NumericType, "Int")
            .Add(x => x.ItemSource, total).Add(x => x.Path, "ItemID"));
        // DecimalLength 2 becomes this pattern, passed as the fifth argument of RsTextbox.init.
        Assert.Equal(@"^\d*(\.\d{0,2})?$", ctx.JsCalls("RsTextbox.init")[0][4]);

        // InvokeAsync runs the callback on the renderer's dispatcher, as a script-driven change
        // would.
        await price.InvokeAsync(() => price.Instance.JS_Change_Value("1500.25"));
        Assert.Equal(1500.25m, item.ItemSePrice);
        // An empty entry is stored as 0, not null.
        await price.InvokeAsync(() => price.Instance.JS_Change_Value(""));
        Assert.Equal(0m, item.ItemSePrice);
        await qty.InvokeAsync(() => qty.Instance.JS_Change_Value("42"));
        // With NumericType "Int", "42" is stored into the int-typed ItemID.
        Assert.Equal(42, total.ItemID);
    }

    [Fact]
    public async Task RsDatePicker_SingleBindsOnlyFrPathAndStartsFromToday()
    {
        using var ctx = new RxTestContext();
        var todo = new ProjectTodo { ToDate = new DateTime(2024, 1, 31) };
        var cut = ctx.Render<RsDatePicker>(p => p.Add(x => x.Type, RsDatePickerTypes.Single).Add(x => x.ItemSource, todo).Add(x => x.FrPath, "FrDate"));
        var init = ctx.JsCalls("RsDatePicker.init").Single();
        // Arguments 5 and 6 are both today even though ToDate is set, because only FrPath is
        // bound.
        Assert.Equal((RsDatePickerTypes.Single, DateTime.Today, DateTime.Today), (init[1], init[5], init[6]));

        // 단일 날짜는 스크립트가 같은 날을 시작과 끝으로 보낸다
        var day = new DateTime(2024, 5, 2, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
        // The date goes in as UTC for local midnight. FrDate gets 2024-05-02 back in local time,
        // and ToDate is left alone.
        await cut.InvokeAsync(() => cut.Instance.JS_Change_Value(day, day));

        Assert.Equal(new DateTime(2024, 5, 2), todo.FrDate);
        Assert.Equal(new DateTime(2024, 1, 31), todo.ToDate);
    }

    [Fact]
    public async Task CommonJSRuntime_TryFormsLogAFailedScriptCallAndGoOn()
    {
        using var ctx = new RxTestContext();
        var mark = Guid.NewGuid().ToString("N");
        // The unique mark lets the LIKE '%mark' query find only this run's log rows.
        ctx.JSInterop.SetupVoid("RsTextbox.init", _ => true).SetException(new JSException("init " + mark));
        ctx.JSInterop.Setup<bool>("RsValidation.validation", _ => true).SetException(new JSException("validation " + mark));
        var item = new ItemMaster { ItemName = "볼트" };

        var box = ctx.Render<RsTextbox>(p => p.Add(x => x.ItemSource, item).Add(x => x.Path, "ItemName"));
        var form = ctx.Render<RsValidation>();
        // A throwing validation script makes Validation return false instead of propagating.
        Assert.False(await form.InvokeAsync(() => form.Instance.Validation()));

        // 스크립트가 실패해도 기록의 값은 보이고 오류 로그에 사용자와 함께 남는다
        box.WaitForAssertion(() => Assert.Equal("볼트", box.Find("input").GetAttribute("value")), TimeSpan.FromSeconds(3));
        List<ErrorRow> rows = null;
        // The log is written in the background, so this polls for up to 5 s. The descending UserID
        // order puts the init row, with the logged-in UserID 1, before the validation row, which
        // is expected with -1.
        await RxTestContext.Until(async () => (rows = await AppCommon.CreateDac().ExecuteModels<ErrorRow>(
            "SELECT `UserID`, `Message` FROM `BASE_ErrorLog` WHERE `Message` LIKE @m ORDER BY `UserID` DESC",
            new Dictionary<string, object> { ["@m"] = "%" + mark })).Count == 2);
        Assert.Equal([(1, "init " + mark), (-1, "validation " + mark)], rows.Select(r => (r.UserID, r.Message)));
    }

    /// <summary>
    /// Receives the two columns the error-log query selects.
    /// </summary>
    public class ErrorRow
    {
        public int UserID { get; set; }
        public string Message { get; set; }
    }
}
