/*
 * Contract for a named plugin: load and unload hooks, plus a per-frame callback receiving both
 * pixel forms and a scope drawing surface.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ISoftScopePlugin {
  public interface ISoftScopePlugin {
    string Name { get; }
    void OnLoad();
    void OnUnload();
    void OnFrame(ARGBImageInfo argb, AYUVImageInfo ayuv, ColorSpace colorSpace, Panel scopePanel, int scopeWidth, int scopeHeight, Graphics scopeGraphics);
  }
}
