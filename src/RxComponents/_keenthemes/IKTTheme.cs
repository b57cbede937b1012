namespace JalveTec.RxComponents._keenthemes
{
    /// <summary>
    /// 테마 자산 도우미 (KeenThemes/Metronic 자산 폴더).
    /// </summary>
    public interface IKTTheme
    {
        /// <summary>아이콘(media/icons/ 아래 경로)을 class를 단 span 안의 img 마크업으로.</summary>
        string getSvgIcon(string path, string classNames);

        /// <summary>자산 경로의 URL.</summary>
        string getAssetPath(string path);
    }

    /// <summary>
    /// 자산은 호스트의 /assets/ 아래에 있습니다.
    /// </summary>
    public class KTTheme : IKTTheme
    {
        public string getAssetPath(string path) => "/assets/" + (path ?? "").TrimStart('/');

        public string getSvgIcon(string path, string classNames) =>
            $"<span class=\"{classNames}\"><img src=\"{getAssetPath("media/icons/" + path)}\" alt=\"\" /></span>";
    }
}
