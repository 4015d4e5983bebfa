/*
 * Serializes contour analysis results to a binary stream. ContourMetadata writes totals, an
 * optional reference map, contour points and paint paths, and Read consumes them in the same
 * order, so both must change together. Null collections are written as empty, and come back as
 * empty lists or a null map.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Beldero;
using Beldero.Utils;

public class ContourPoint
{
   public int x, y;
   public int weight;

   public ContourPoint()
   {
   }

   public ContourPoint(int x, int y, int weight)
   {
      this.x = x;
      this.y = y;
      this.weight = weight;
   }

   /// <summary>
   /// Each point takes 12 bytes: x, y and weight as 32-bit ints.
   /// </summary>
   public void Write(BinaryWriter bin_stream)
   {
      bin_stream.Write(x);
      bin_stream.Write(y);
      bin_stream.Write(weight);
   }

   public void Read(BinaryReader bin_stream)
   {
      x = bin_stream.ReadInt32();
      y = bin_stream.ReadInt32();
      weight = bin_stream.ReadInt32();
   }

   public static ContourPoint ReadNew(BinaryReader bin_stream)
   {
      var p = new ContourPoint();
      p.Read(bin_stream);
      return p;
   }
}

public class PaintPath
{
   public bool looped;
   public List<Vector2> Points;

   public PaintPath(List<Vector2> points = null, bool looped = false)
   {
      Points = points;
      this.looped = looped;
   }

   /// <summary>
   /// The layout is a bool, a count, and then float x and y per point. For example, a path with 3
   /// points takes 1 + 4 + 24 = 29 bytes.
   /// </summary>
   public void Write(BinaryWriter bin_stream)
   {
      bin_stream.Write(looped);
      
      bin_stream.Write(Points.Count);
      for (int i = 0; i < Points.Count; ++i)
      {
         var p = Points[i];
         bin_stream.Write(p.x);
         bin_stream.Write(p.y);
      }
   }

   public void Read(BinaryReader bin_stream)
   {
      looped = bin_stream.ReadBoolean();

      int count = bin_stream.ReadInt32();
      Points = new List<Vector2>(count);

      for (int i = 0; i < count; ++i)
         Points.Add(new Vector2(bin_stream.ReadSingle(), bin_stream.ReadSingle()));
   }

   public static PaintPath ReadNew(BinaryReader bin_stream)
   {
      var p = new PaintPath();
      p.Read(bin_stream);
      return p;
   }
}

public class ContourMetadata
{
   [HideInInspector] public int TotalWeight;
   [HideInInspector] public int TotalCount;
   [HideInInspector] public float AverageRadius;
   [HideInInspector] public ContourRefMap RefMap;
   [HideInInspector] public List<ContourPoint> Points;
   [HideInInspector] public List<PaintPath> PaintPaths;

   public ContourMetadata()
   {
   }

   public void Dispose()
   {
      RefMap = null;
      Points = null;
   }

   public void Write(BinaryWriter bin_stream)
   {
      bin_stream.Write(TotalWeight);
      bin_stream.Write(TotalCount);
      bin_stream.Write(AverageRadius);

      if (RefMap != null)
         RefMap.Write(bin_stream);
      else
      {
         // Two zero dimensions stand for no map; ContourRefMap.ReadNew turns them back into null.
         bin_stream.Write(0);
         bin_stream.Write(0);
      }

      if (Points != null)
      {
         bin_stream.Write(Points.Count);
         for (int i = 0; i < Points.Count; ++i)
            Points[i].Write(bin_stream);
      }
      else
      {
         bin_stream.Write(0);
      }

      if (PaintPaths != null)
      {
         bin_stream.Write(PaintPaths.Count);
         for (int i = 0; i < PaintPaths.Count; ++i)
            PaintPaths[i].Write(bin_stream);
      }
      else
      {
         bin_stream.Write(0);
      }
   }

   public void Read(BinaryReader bin_stream)
   {
      TotalWeight = bin_stream.ReadInt32();
      TotalCount = bin_stream.ReadInt32();
      AverageRadius = bin_stream.ReadSingle();
      RefMap = ContourRefMap.ReadNew(bin_stream);

      int pts_count = bin_stream.ReadInt32();
      // A stored count of zero gives empty lists, never null.
      this.Points = new List<ContourPoint>(pts_count);
      for (int i = 0; i < pts_count; ++i)
         Points.Add(ContourPoint.ReadNew(bin_stream));

      int painths_count = bin_stream.ReadInt32();
      this.PaintPaths = new List<PaintPath>(painths_count);
      for (int i = 0; i < painths_count; ++i)
         PaintPaths.Add(PaintPath.ReadNew(bin_stream));
   }

   public void Save(string path)
   {
      // The using declaration disposes the file stream at the end of the method, even if Write
      // throws.
      using var fs = File.Create(path);
      var bin_stream = new BinaryWriter(fs);
      Write(bin_stream);
      fs.Flush();
      fs.Close();
   }

   public static ContourMetadata FromBytes(byte[] bytes)
   {
      var ms = new MemoryStream(bytes);
      var bin_stream = new BinaryReader(ms);
      var meta = new ContourMetadata();
      meta.Read(bin_stream);
      // Closing the reader also closes the memory stream; the decoded object holds no reference to
      // the bytes.
      bin_stream.Close();
      return meta;
   }
}
