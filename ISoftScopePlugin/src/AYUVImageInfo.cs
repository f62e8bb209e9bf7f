/*
 * Holds a width, height, stride, two native pointers, an AYUV array and a row index. All are set
 * by the public constructor and exposed only through read-only properties; unlike ARGBImageInfo,
 * it keeps no Bitmap.
 */
using System;

namespace ISoftScopePlugin {
  public sealed class AYUVImageInfo {
    int _width;
    int _height;
    int _stride;
    IntPtr _scan0Ptr;
    IntPtr _scanLinePtr;
    AYUV[] _scanLine;
    int _scanLineY;

    AYUVImageInfo() {
    }

    /// <summary>
    /// Arguments are stored without checks. The array is held by reference, so later changes to it
    /// show through ScanLine.
    /// </summary>
    public AYUVImageInfo(int width, int height, int stride, IntPtr scan0Ptr, IntPtr scanLinePtr, AYUV[] scanLine, int scanLineY) {
      _width      = width;
      _height     = height;
      _stride     = stride;
      _scan0Ptr   = scan0Ptr;
      _scanLinePtr = scanLinePtr;
      _scanLine    = scanLine;
      _scanLineY   = scanLineY;
    }

    public int Width {
      get { return _width; }
    }

    public int Height {
      get { return _height; }
    }

    public int Stride {
      get { return _stride; }
    }

    public IntPtr Scan0Ptr {
      get { return _scan0Ptr; }
    }

    public IntPtr ScanLinePtr {
      get { return _scanLinePtr; }
    }

    public AYUV[] ScanLine {
      get { return _scanLine; }
    }

    public int ScanLineY {
      get { return _scanLineY; }
    }
  }
}
