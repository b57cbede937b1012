using Bunit;
using JalveTec.RxComponents.C2024._01;
using JalveTec.RxComponents.C2024_01;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using RxMES.Core.Model.BS;
using RxMES.Core.Model.MM;
using Xunit;

namespace JalveTec.RxComponents.Tests.Jobs;

public class Input2024JobTests
{
    internal static List<GroupCodeItem> Codes(params string[] pairs)
        => pairs.Select(p => p.Split(':')).Select(p => new GroupCodeItem { CodeValue = p[0], CodeName = p[1] }).ToList();

    [Fact]
    public async Task J26_RxAutocompleted_ArrowKeysMoveToAnIdentifiedRowAndEnterBindsTheCode()
    {
        using var ctx = new RxTestContext();
        var item = new ItemMaster { ItemType = "" };
        RxAutocompletedEvent changed = null;
        var cut = ctx.Render<RxAutocompleted>(p => p
            .Add(x => x.Mode, RxAutocompleted.SelectionMode.Single)
            .Add(x => x.ItemsSource, Codes("A:사과", "B:바나나", "C:체리"))
            .Add(x => x.ValueField, "CodeValue")
            .Add(x => x.DisplayField, "CodeName")
            .Add(x => x.ItemSource, item)
            .Add(x => x.Path, "ItemType")
            .Add(x => x.ValueChanged, EventCallback.Factory.Create<RxAutocompletedEvent>(this, e => changed = e)));

        await cut.Find(".input-container").FocusInAsync(new());
        foreach (var key in new[] { "ArrowDown", "ArrowDown", "ArrowDown" })
            await cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = key });

        // 첫 ArrowDown 은 목록을 열고, 다음 두 번은 0 → 1 로 옮긴다: 그 행이 id 로 찾아지고 JS 가 그 id 로 스크롤한다
        Assert.Contains("selected", cut.Find("#autocomplete-item-1").ClassName);
        Assert.Equal(["autocomplete-item-0", "autocomplete-item-1"], ctx.JsCalls("scrollIntoViewIfNeeded").Select(a => (string)a[0]));

        await cut.Find("input").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" });

        Assert.Equal("B", item.ItemType);
        Assert.Equal("B", changed.Values);
        Assert.Equal("바나나", cut.Find(".tag-text").TextContent);
    }
}
