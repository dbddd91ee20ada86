namespace IPO_SO_Shared {
  /// <summary>
  /// Тип обращения в СО (как в AppealSenderBase.GetAppealType: 3 - анонимное)
  /// </summary>
  public enum AppealTypeKind {
    Anonymous = 3
  }
}
