using System;

namespace RxMES.Core.Model.System
{
    public static class DateTimeExtensions
    {
        /// <summary>Unix 시각(1970-01-01 UTC)부터의 밀리초. Kind가 Utc가 아니면 현지 시각으로 봅니다.</summary>
        public static long ToUnixTimeMilliseconds(this DateTime value) => new DateTimeOffset(value).ToUnixTimeMilliseconds();
    }
}
