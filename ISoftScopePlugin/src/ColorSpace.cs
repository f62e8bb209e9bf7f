/*
 * Selects AYUV's conversion formulas; None makes AYUV throw NotSupportedException.
 */
namespace ISoftScopePlugin {
  public enum ColorSpace : uint {
    None        = 0,
    YUV         = 1,
    YCbCr_BT601 = 3,
    YCbCr_BT709 = 4,
  }
}
