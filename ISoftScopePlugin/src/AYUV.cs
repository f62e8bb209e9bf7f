/*
 * A 4-byte pixel of alpha, luma and two chroma bytes, with a fixed byte layout that FromBuffer
 * reads straight from native memory. FromARGB and FromColor encode RGB with the formulas picked by
 * the ColorSpace and NominalRange pair, and GetRed, GetGreen and GetBlue apply the matching
 * inverse, which ToColor combines. Every computed channel passes through GuardedByte, which clamps
 * and truncates. Unsupported pairs throw NotSupportedException.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ISoftScopePlugin {
  /// <summary>
  /// Explicit layout puts A, Y, U and V at byte offsets 0 to 3 of a 4-byte struct, so on a
  /// little-endian machine the memory order matches the packing used by ToUInt32.
  /// </summary>
  [StructLayout(LayoutKind.Explicit, Size=c_size)]
  public struct AYUV {
    const int c_size = 4;

    [FieldOffset(0)]
    byte _a;
    [FieldOffset(1)]
    byte _y;
    [FieldOffset(2)]
    byte _u;
    [FieldOffset(3)]
    byte _v;

    public AYUV(byte a, byte y, byte u, byte v) {
      _a = a;
      _y = y;
      _u = u;
      _v = v;
    }

    /// <summary>
    /// Unpacks A from the lowest byte and V from the highest. ToUInt32 reverses this, so new
    /// AYUV(x).ToUInt32() == x for any x.
    /// </summary>
    public AYUV(uint ayuv) {
      _a = (byte)(ayuv >> 0);
      _y = (byte)(ayuv >> 8);
      _u = (byte)(ayuv >> 16);
      _v = (byte)(ayuv >> 24);
    }

    public byte A {
      get { return _a; }
    }

    public byte Y {
      get { return _y; }
    }

    public byte U {
      get { return _u; }
    }

    public byte V {
      get { return _v; }
    }

    public byte Cb {
      get { return _u; }
    }

    public byte Cr {
      get { return _v; }
    }

    public int Size {
      get { return c_size; }
    }

    /// <summary>
    /// Reads 4 bytes at bufferPtr plus offset bytes. The offset has no upper bound check, so the
    /// caller must keep the read inside the buffer. On little-endian hardware the byte at the
    /// lowest address becomes A.
    /// </summary>
    public static AYUV FromBuffer(IntPtr bufferPtr, int offset) {
      if (bufferPtr == IntPtr.Zero) {
        throw new ArgumentException("bufferPtr does not point to a valid buffer.");
      }

      if (offset < 0) {
        throw new ArgumentOutOfRangeException("offset");
      }

      return new AYUV((uint)Marshal.ReadInt32(bufferPtr, offset));
    }

    /// <summary>
    /// Picks the encoding first by color space, then by nominal range. YUV accepts only
    /// Range0to255, and every other unlisted combination throws before anything is computed.
    /// </summary>
    public static AYUV FromARGB(byte a, byte r, byte g, byte b, ColorSpace colorSpace, NominalRange nominalRange) {
      switch (colorSpace) {
        case ColorSpace.YUV: {
          if (nominalRange != NominalRange.Range0to255) {
            throw NominalRangeNotSupported(nominalRange);
          }
          // The luma weights sum to 1, so gray input r = g = b = 100 gives Y of about 100, with no
          // offset.
          byte y = GuardedByte(( 0.299f * r) + ( 0.587f * g) + ( 0.114f * b));
          // U and V are stored with a 128 offset, as Cb and Cr are, so negative chroma is kept:
          // pure red gives U = 128 - 0.147 * 255, about 90.
          byte u = GuardedByte((-0.147f * r) + (-0.289f * g) + ( 0.436f * b) + 128);
          // Large values clamp: pure red gives 0.615 * 255 + 128, about 284.8, which is stored as
          // 255.
          byte v = GuardedByte(( 0.615f * r) + (-0.515f * g) + (-0.100f * b) + 128);
          return new AYUV(a, y, u, v);
        }

        case ColorSpace.YCbCr_BT601: {
          switch (nominalRange) {
            // This branch maps Y into 16 to 235: black gives 16, and white gives 0.859 * 255 + 16,
            // about 235.0, which truncates to 235. Each chroma row of weights sums to 0, so gray
            // gives Cb = Cr = 128.
            case NominalRange.Range0to255: {
              byte y  = GuardedByte(( 0.257f * r) + ( 0.504f * g) + (0.098f * b) +  16);
              byte cb = GuardedByte((-0.148f * r) + (-0.291f * g) + (0.439f * b) + 128);
              byte cr = GuardedByte(( 0.439f * r) + (-0.368f * g) + (-0.071f * b) + 128);
              return new AYUV(a, y, cb, cr);
            }
            // Here Y has no 16 offset and its weights sum to 1, so it spans 0 to 255. The chroma
            // weights are larger, and each row still sums to 0.
            case NominalRange.Range16to235: {
              byte y  = GuardedByte(( 0.299f * r) + ( 0.587f * g) + (0.114f * b));
              byte cb = GuardedByte((-0.172f * r) + (-0.339f * g) + (0.511f * b) + 128);
              byte cr = GuardedByte(( 0.511f * r) + (-0.428f * g) + (-0.083f * b) + 128);
              return new AYUV(a, y, cb, cr);
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        case ColorSpace.YCbCr_BT709: {
          switch (nominalRange) {
            case NominalRange.Range0to255: {
              // Same scheme as the BT.601 branch with other weights: white gives 0.8598 * 255 +
              // 16, about 235.2, so Y stays in 16 to 235.
              byte y  = GuardedByte(( 0.183f * r) + ( 0.614f * g) + (0.0628f * b) +  16);
              byte cb = GuardedByte((-0.101f * r) + (-0.338f * g) + ( 0.439f * b) + 128);
              byte cr = GuardedByte(( 0.439f * r) + (-0.399f * g) + (-0.040f * b) + 128);
              return new AYUV(a, y, cb, cr);
            }
            case NominalRange.Range16to235: {
              byte y  = GuardedByte(( 0.213f * r) + ( 0.715f * g) + (0.072f * b));
              byte cb = GuardedByte((-0.117f * r) + (-0.394f * g) + (0.511f * b) + 128);
              byte cr = GuardedByte(( 0.511f * r) + (-0.464f * g) + (-0.047f * b) + 128);
              return new AYUV(a, y, cb, cr);
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        default: {
          throw ColorSpaceNotSupported(colorSpace);
        }
      }
    }

    /// <summary>
    /// Takes A from the lowest byte and B from the highest, the same low-to-high order that
    /// ToUInt32 uses for A, Y, U and V. For example, 0x00FF00FF gives a = 255, r = 0, g = 255 and b
    /// = 0.
    /// </summary>
    public static AYUV FromARGB(uint argb, ColorSpace colorSpace, NominalRange nominalRange) {
      byte a = (byte)argb;
      byte r = (byte)(argb >> 8);
      byte g = (byte)(argb >> 16);
      byte b = (byte)(argb >> 24);
      return FromARGB(a, r, g, b, colorSpace, nominalRange);
    }

    public static AYUV FromColor(Color color, ColorSpace colorSpace, NominalRange nominalRange) {
      return FromARGB(color.A, color.R, color.G, color.B, colorSpace, nominalRange);
    }

    /// <summary>
    /// Each branch subtracts the offsets that the matching FromARGB branch added, then scales. With
    /// Y = 126 and Cr = 128, the BT.601 Range0to255 case gives 1.164 * 110 = 128.04, which
    /// truncates to 128.
    /// </summary>
    public byte GetRed(ColorSpace colorSpace, NominalRange nominalRange) {
      switch (colorSpace) {
        case ColorSpace.YUV: {
          if (nominalRange != NominalRange.Range0to255) {
            throw NominalRangeNotSupported(nominalRange);
          }
          // V carries the 128 offset of the encoding in FromARGB.
          return GuardedByte(_Y + 1.140f * (_V - 128f));
        }

        case ColorSpace.YCbCr_BT601: {
          switch (nominalRange) {
            case NominalRange.Range0to255: {
              return GuardedByte(1.164f * (_Y - 16f) + 1.596f * (_Cr - 128f));
            }
            case NominalRange.Range16to235: {
              return GuardedByte(_Y + 1.371f * (_Cr - 128f));
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        case ColorSpace.YCbCr_BT709: {
          switch (nominalRange) {
            case NominalRange.Range0to255: {
              return GuardedByte(1.164f * (_Y - 16f) + 1.793f * (_Cr - 128f));
            }
            case NominalRange.Range16to235: {
              return GuardedByte(_Y + 1.540f * (_Cr - 128f));
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        default: {
          throw ColorSpaceNotSupported(colorSpace);
        }
      }
    }

    /// <summary>
    /// Green subtracts both chroma terms. Neutral chroma of 128 zeroes them and leaves only the
    /// luma term.
    /// </summary>
    public byte GetGreen(ColorSpace colorSpace, NominalRange nominalRange) {
      switch (colorSpace) {
        case ColorSpace.YUV: {
          if (nominalRange != NominalRange.Range0to255) {
            throw NominalRangeNotSupported(nominalRange);
          }
          return GuardedByte(_Y - 0.395f * (_U - 128f) - 0.581f * (_V - 128f));
        }

        case ColorSpace.YCbCr_BT601: {
          switch (nominalRange) {
            case NominalRange.Range0to255: {
              return GuardedByte(1.164f * (_Y - 16f) - 0.813f * (_Cr - 128f) - 0.391f * (_Cb - 128f));
            }
            case NominalRange.Range16to235: {
              return GuardedByte(_Y - 0.698f * (_Cr - 128f) - 0.336f * (_Cb - 128f));
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        case ColorSpace.YCbCr_BT709: {
          switch (nominalRange) {
            case NominalRange.Range0to255: {
              return GuardedByte(1.164f * (_Y - 16f) - 0.534f * (_Cr - 128f) - 0.213f * (_Cb - 128f));
            }
            case NominalRange.Range16to235: {
              return GuardedByte(_Y - 0.459f * (_Cr - 128f) - 0.183f * (_Cb - 128f));
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        default: {
          throw ColorSpaceNotSupported(colorSpace);
        }
      }
    }

    /// <summary>
    /// Blue depends only on Y and U/Cb. With Cb = 128 the chroma term is 0, so for gray pixels blue
    /// matches the red and green outputs.
    /// </summary>
    public byte GetBlue(ColorSpace colorSpace, NominalRange nominalRange) {
      switch (colorSpace) {
        case ColorSpace.YUV: {
          if (nominalRange != NominalRange.Range0to255) {
            throw NominalRangeNotSupported(nominalRange);
          }
          return GuardedByte(_Y + 2.032f * (_U - 128f));
        }

        case ColorSpace.YCbCr_BT601: {
          switch (nominalRange) {
            case NominalRange.Range0to255: {
              return GuardedByte(1.164f * (_Y - 16f) + 2.018f * (_Cb - 128f));
            }
            case NominalRange.Range16to235: {
              return GuardedByte(_Y + 1.732f * (_Cb - 128f));
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        case ColorSpace.YCbCr_BT709: {
          switch (nominalRange) {
            case NominalRange.Range0to255: {
              return GuardedByte(1.164f * (_Y - 16f) + 2.115f * (_Cb - 128f));
            }
            case NominalRange.Range16to235: {
              return GuardedByte(_Y + 1.816f * (_Cb - 128f));
            }
            default: {
              throw NominalRangeNotSupported(nominalRange);
            }
          }
        }

        default: {
          throw ColorSpaceNotSupported(colorSpace);
        }
      }
    }

    /// <summary>
    /// Each of the three getters re-checks the pair, so an unsupported pair throws from GetRed.
    /// Alpha is dropped, and Color.FromArgb(r, g, b) sets it to 255.
    /// </summary>
    public Color ToColor(ColorSpace colorSpace, NominalRange nominalRange) {
      byte r = GetRed(colorSpace, nominalRange);
      byte g = GetGreen(colorSpace, nominalRange);
      byte b = GetBlue(colorSpace, nominalRange);
      return Color.FromArgb(r, g, b);
    }

    /// <summary>
    /// Packs A into the lowest byte and V into the highest, the inverse of the uint constructor.
    /// </summary>
    public uint ToUInt32() {
      return ((uint)_a << 0) | ((uint)_y << 8) | ((uint)_u << 16) | ((uint)_v << 24);
    }

    /// <summary>
    /// These widen the stored bytes to float, so subtracting offsets such as 128 runs in float and
    /// can go below zero before GuardedByte clamps the result.
    /// </summary>
    float _Y {
      get { return _y; }
    }

    float _U {
      get { return _u; }
    }

    float _V {
      get { return _v; }
    }

    float _Cb {
      get { return _u; }
    }

    float _Cr {
      get { return _v; }
    }

    /// <summary>
    /// Clamps to 0..255, then the cast truncates toward zero: 254.9 becomes 254 and -3.2 becomes 0.
    /// </summary>
    static byte GuardedByte(float single) {
      if (single < 0) return 0;
      if (single > 255) return 255;
      return (byte)single;
    }

    /// <summary>
    /// The exception is returned rather than thrown, so each switch branch writes throw, which the
    /// compiler accepts as ending the branch.
    /// </summary>
    static NotSupportedException ColorSpaceNotSupported(ColorSpace colorSpace) {
      return new NotSupportedException("Color space not supported.");
    }

    static NotSupportedException NominalRangeNotSupported(NominalRange nominalRange) {
      return new NotSupportedException("Nominal range not supported.");
    }
  }
}
