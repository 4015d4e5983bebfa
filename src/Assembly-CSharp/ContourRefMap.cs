/*
 * Stores a contour reference map as a pixmap of ints whose high bits carry flags and whose low
 * bits carry other data. The map can be written to and read from a binary stream as width, height
 * and then w*h ints.
 */
using UnityEngine;
using System.IO;
using Beldero;
using Beldero.Utils;

public class ContourRefMap : Pixmap<int>
{
   /// <summary>
   /// BIT_CONTOUR, BIT_PAINTED and BIT_INSIDE use bits 31 to 29. BIT_ACCOUNTED reuses bit 29, and
   /// BIT_MASK keeps the low 29 bits.
   /// </summary>
   public const int BIT_CONTOUR   = unchecked((int)(1 << 31));
   public const int BIT_PAINTED   = 1 << 30;
   public const int BIT_INSIDE    = 1 << 29;
   public const int BIT_ACCOUNTED = BIT_INSIDE;

   public const int BIT_MASK      = BIT_ACCOUNTED - 1;

   /// <summary>
   /// A second layout: eight neighbour flags in bits 31 to 24, with BIT_ID_MASK, which is 16777215,
   /// keeping the low 24 bits.
   /// </summary>
   public const int BIT_NB0 = unchecked((int)(1 << 31));
   public const int BIT_NB1 = 1 << 30;
   public const int BIT_NB2 = 1 << 29;
   public const int BIT_NB3 = 1 << 28;
   public const int BIT_NB4 = 1 << 27;
   public const int BIT_NB5 = 1 << 26;
   public const int BIT_NB6 = 1 << 25;
   public const int BIT_NB7 = 1 << 24;

   public const int BIT_ID_MASK = (1 << 24) - 1;

   public ContourRefMap()
   {
      pixels = null;
      w = 0;
      h = 0;
   }

   public ContourRefMap(Pixmap<int> pixmap)
   {
      // Shares the pixel array of the given pixmap rather than copying it.
      this.pixels = pixmap.pixels;
      this.w = pixmap.w;
      this.h = pixmap.h;
   }

   public void Write(BinaryWriter bin_stream)
   {
      bin_stream.Write(w);
      bin_stream.Write(h);

      for (int i = w * h, j = 0; j < i; ++j)
         bin_stream.Write(pixels[j]);
   }

   public void Read(BinaryReader bin_stream)
   {
      w = bin_stream.ReadInt32();
      h = bin_stream.ReadInt32();

      int s = w * h;
      this.pixels = new int[s];

      for (int i = 0; i < s; ++i)
         this.pixels[i] = bin_stream.ReadInt32();
   }

   public static ContourRefMap ReadNew(BinaryReader bin_stream)
   {
      int w = bin_stream.ReadInt32();
      int h = bin_stream.ReadInt32();
      // A zero size, as written by ContourMetadata when there is no map, yields null and reads no
      // pixels.
      if (w <= 0 || h <= 0) return null;

      int s = w * h;
      int[] pixels = new int[s];

      for (int i = 0; i < s; ++i)
         pixels[i] = bin_stream.ReadInt32();

      return new ContourRefMap{w = w, h = h, pixels = pixels};
   }
}
