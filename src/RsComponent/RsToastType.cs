namespace JalveTec.RsComponent {
  /// <summary>
  /// alertify의 Toast type 입니다. Success, Info, Warning, Error 중에서 선택합니다.
  /// </summary>
  public enum RsToastType {
    /// <summary>
    /// Info is zero, not Success as the summary order suggests; Prmary is spelled as shown.
    /// </summary>
    Info, Success, Warning, Error, Prmary
  }
}
