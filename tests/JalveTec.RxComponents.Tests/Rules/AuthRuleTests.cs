/*
 * Tests authorization rules against the test database and against the static settings in
 * AppCommon. The first theory calls the access-check stored procedure directly and expects either
 * no rows or the single row for the allowed menu. The second theory renders BasePageProcess and
 * waits for it to write exactly one event log row. It then checks that row's URL, where navigation
 * ended up, and whether a checking handler was consulted. DacRuleTests swaps
 * AppCommon.DataBaseType, so it runs in a collection without parallelism and puts the old value
 * back in finally.
 */
using Bunit;
using JalveTec.Common.AppCommon;
using JalveTec.RxComponents.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RxMES.Core.Model.Base;
using Xunit;

namespace JalveTec.RxComponents.Tests.Rules;

public class AuthRuleTests
{
    /// <summary>
    /// Each failing case changes one input from the passing case. An unknown company code gives no
    /// row, and so does the partial menu code "BS", so the menu is not matched by prefix. User 2
    /// gets no row for BS010.
    /// </summary>
    [Theory]
    [InlineData(1, "BS010", null, 1)]
    [InlineData(1, "BS010", "1000", 1)]
    [InlineData(1, "BS010", "9999", 0)]
    [InlineData(1, "BS", null, 0)]
    [InlineData(2, "BS010", null, 0)]
    public async Task USP_AUTH_CHECK_V2_ReturnsARowOnlyForAUserWhoseRoleMayViewTheMenu(int userId, string menuCode, string compCode, int rows)
    {
        using var ctx = new RxTestContext();
        // Only three parameters are bound by name, and the fourth procedure argument is a literal
        // NULL. A null compCode is passed as a null dictionary value.
        var found = await AppCommon.CreateDac().ExecuteModels<BasePageProcess.AuthData>("CALL USP_AUTH_CHECK_V2 (@UserID, @MenuCode, @CompCode, NULL)",
            new Dictionary<string, object> { ["@UserID"] = userId, ["@MenuCode"] = menuCode, ["@CompCode"] = compCode });

        Assert.Equal(rows, found.Count);
        // Assert.All passes on an empty list, so these field checks only apply when a row came
        // back.
        Assert.All(found, r => Assert.Equal((1, "BS010", "거래처 조회", "/CustomerSearch", true), (r.RoleID, r.MenuCode, r.MenuName, r.ContentURI, r.IsAdd)));
    }

    /// <summary>
    /// With no handler, the procedure decides. A handler that returns false sends user 1 to 403 on
    /// BS010, even though the first theory shows the procedure allows that menu. A handler that
    /// returns true lets user 2 in on BS020.
    /// </summary>
    [Theory]
    [InlineData(1, "BS010", null, "MenuAccess", "/CustomerSearch")]
    [InlineData(1, "BS010", false, "Fail", null)]
    [InlineData(1, "BS", null, "Fail", null)]
    [InlineData(2, "BS020", true, "MenuAccess", "/SearchPopup")]
    public async Task BasePageProcess_LetsInOrSendsTo403ByTheProcedureOrTheCheckingHandler(int userId, string menuCode, bool? handlerSays, string logged, string url)
    {
        using var ctx = new RxTestContext();
        // The login must be set before rendering so that BasePageProcess checks this user.
        ctx.AppData.LoginInfo = new UsersV2 { UserID = userId, UserName = "사용자" + userId };
        // Counting before rendering makes the later "exactly one more" check hold even when
        // earlier runs left rows behind.
        var before = await Logs(userId, logged);
        int? checkedUser = null;

        ctx.Render<BasePageProcess>(p =>
        {
            p.Add(x => x.MenuCode, menuCode);
            // The handler is attached only in the cases that have one, and it records the UserID
            // it was asked about so the last assertion can tell whether it was called.
            if (handlerSays != null)
                p.Add(x => x.OnBasePageChecking, (BasePageProcess.AuthArgs a) => { checkedUser = a.UserID; a.IsAuth = handlerSays.Value; });
        });

        // The page writes its log asynchronously, so the test polls until the count grows, then
        // asserts that it grew by exactly one.
        await RxTestContext.Until(async () => await Logs(userId, logged) > before);
        Assert.Equal(before + 1, await Logs(userId, logged));
        // This reads the newest row by EventLogID. A database null or any other non-string scalar
        // becomes null through "as string", which is the value the Fail cases expect.
        Assert.Equal(url, await AppCommon.CreateDac().ExecuteScalarAsync(
            "SELECT `Url` FROM `BASE_EventLog` WHERE `UserID` = @UserID AND `EventType` = @EventType ORDER BY `EventLogID` DESC LIMIT 1",
            new Dictionary<string, object> { ["@UserID"] = userId, ["@EventType"] = logged }) as string);
        // After access the navigation manager is still at the site root, and after a failure it is
        // at /403.
        Assert.Equal(logged == "Fail" ? "http://localhost/403" : "http://localhost/", ctx.Services.GetRequiredService<NavigationManager>().Uri);
        Assert.Equal(handlerSays == null ? null : userId, checkedUser);
    }

    /// <summary>
    /// Convert.ToInt64 accepts whichever numeric type the provider boxes COUNT(*) in.
    /// </summary>
    private static async Task<long> Logs(int userId, string type) => Convert.ToInt64(await AppCommon.CreateDac().ExecuteScalarAsync(
        "SELECT COUNT(*) FROM `BASE_EventLog` WHERE `UserID` = @UserID AND `EventType` = @EventType",
        new Dictionary<string, object> { ["@UserID"] = userId, ["@EventType"] = type }));
}

/// <summary>
/// DisableParallelization keeps tests in this collection from running at the same time as any other
/// test collection.
/// </summary>
[CollectionDefinition(nameof(AppCommonStatics), DisableParallelization = true)]
public class AppCommonStatics;

/// <summary>Changes AppCommon.DataBaseType, so it runs apart from the tests that reach the database.</summary>
[Collection(nameof(AppCommonStatics))]
public class DacRuleTests
{
    [Theory]
    [InlineData(Elvavo.RxControls.Data.Entity.DataBaseTypes.SQL, typeof(Elvavo.RxEntityFramework.DbDac.SqlDac))]
    [InlineData(Elvavo.RxControls.Data.Entity.DataBaseTypes.MySQL, typeof(Elvavo.RxEntityFramework.DbDac.MySqlDac))]
    public void CreateDac_GivesTheDacOfTheDatabaseTypeOnTheMesConnection(Elvavo.RxControls.Data.Entity.DataBaseTypes type, Type dacType)
    {
        var old = AppCommon.DataBaseType;
        AppCommon.Mesnstr = RxTestContext.ConnectionString;
        try
        {
            AppCommon.DataBaseType = type;
            // Both factory methods must return the same DAC type for the chosen database type, and
            // both must carry the MES connection string set just above.
            Assert.All(new[] { AppCommon.CreateDac(), AppCommon.CreateBaseDac() }, dac =>
            {
                Assert.IsType(dacType, dac);
                Assert.Equal(RxTestContext.ConnectionString, dac.ConnectionString);
            });
        }
        finally
        {
            AppCommon.DataBaseType = old;
        }
    }
}
