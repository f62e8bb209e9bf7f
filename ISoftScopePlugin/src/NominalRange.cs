/*
 * Selects AYUV's range variant; YUV accepts only Range0to255, and None always throws.
 */
namespace ISoftScopePlugin {
  public enum NominalRange : uint {
    None        = 0,
    Range0to255 = 1,
    Range16to235= 2,
  }
}
