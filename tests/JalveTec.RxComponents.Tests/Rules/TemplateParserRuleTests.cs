/*
 * Runs templates against one fixed SampleData row to check RxEntityTemplateParser.Parse.
 * {model:path} is filled from the row and {global:name} from application-wide values, and
 * unresolvable paths become empty. if(...) … else … endif keeps one branch; the comparison ignores
 * case (fg-1001 matches FG-1001), and an if without endif stays as literal text.
 */
using JalveTec.Dev.DEV.RxGridDemo;
using JalveTec.RxComponents.C2024._01;
using RxMES.Core.Model.MM;
using Xunit;

namespace JalveTec.RxComponents.Tests.Rules;

public class TemplateParserRuleTests
{
    private static readonly SampleData Row = new() { ItemCode = "FG-1001", MyItem = new ItemMaster { ItemName = "볼트 M6", IsUse = true } };

    [Theory]
    [InlineData("<td>{model:MyItem.ItemName}</td>", "<td>볼트 M6</td>")]
    [InlineData("<td>{model:MyItem.Nope}|{model:Remark.Length}</td>", "<td>|</td>")]
    [InlineData("<td>{global:DataBaseType}/{global:AppCommon.DataBaseType}/{global:Nope}</td>", "<td>MySQL/MySQL/</td>")]
    [InlineData("<p>if({model:ItemCode} == fg-1001) 제품 else 기타 endif</p>", "<p>제품</p>")]
    [InlineData("<p>if({model:ItemCode} != FG-1001) 기타 else {model:MyItem.ItemName} endif</p>", "<p>볼트 M6</p>")]
    [InlineData("<p>if({model:MyItem.IsUse}) 사용 endif|if({model:Remark}) 비고 endif</p>", "<p>사용|</p>")]
    [InlineData("<p>{model:ItemCode} if(x) 제품</p>", "<p>FG-1001 if(x) 제품</p>")]
    public void Parse_FillsModelAndGlobalValuesAndPicksTheIfBranch(string template, string expected)
    {
        Assert.Equal(expected, RxEntityTemplateParser.Parse(template, Row, false));
    }
}
