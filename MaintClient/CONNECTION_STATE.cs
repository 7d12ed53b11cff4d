namespace MaintClient {
  /// <summary>
  /// State of the link to the maintenance service: not tried yet (or WiFi lost), connected, connected
  /// to a server of an older interface version, refused.
  /// </summary>
  public enum CONNECTION_STATE {
    UNDEFINED,
    ON,
    LIMITED,
    FAILED
  }
}
