/*
 * Holds a Bitmap together with a width, height, stride, two native pointers, a Color array and a
 * row index. All of them are set once by the public constructor and only read back through
 * getters, so an instance never changes after it is built.
 */
using System;
using System.Drawing;

namespace ISoftScopePlugin {
  public sealed class ARGBImageInfo {
    Bitmap _bitmap;
    int _width;
    int _height;
    int _stride;
    IntPtr _scan0Ptr;
    IntPtr _scanLinePtr;
    Color[] _scanLine;
    int _scanLineY;

    ARGBImageInfo() {
    }

    /// <summary>
    /// Stores each argument as given, with no checks. The array is kept by reference, so later
    /// changes to its elements show through ScanLine.
    /// </summary>
    public ARGBImageInfo(Bitmap bitmap, int width, int height, int stride, IntPtr scan0Ptr, IntPtr scanLinePtr, Color[] scanLine, int scanLineY) {
      _bitmap     = bitmap;
      _width      = width;
      _height     = height;
      _stride     = stride;
      _scan0Ptr   = scan0Ptr;
      _scanLinePtr = scanLinePtr;
      _scanLine    = scanLine;
      _scanLineY   = scanLineY;
    }

    public Bitmap Bitmap {
      get { return _bitmap; }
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

    public Color[] ScanLine {
      get { return _scanLine; }
    }

    public int ScanLineY {
      get { return _scanLineY; }
    }
  }
}
