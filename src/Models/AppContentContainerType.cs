namespace JalveTec.Models {
  /// <summary>
  /// MainContent을 감싸는 div tag를 결정합니다.
  /// - Default
  /// - Fluid
  /// </summary>
  public enum AppContentContainerType {
    /// <summary>
    /// Default is zero, so an unset container uses the default wrapper.
    /// </summary>
    Default, Fluid
  }
}
