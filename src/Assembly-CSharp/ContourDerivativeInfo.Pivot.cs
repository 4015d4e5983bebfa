using UnityEngine;
using Beldero.Utils;

public partial class ContourDerivativeInfo
{
   /// <summary>
   /// Bounds of the mesh and the pivot (the object's origin) in pixels of a texture of tex_size
   /// spread over the bounds, from the top left corner (as Uni2D's PivotCoords)
   /// </summary>
   public static void CalcBoundsAndPivot(Mesh mesh, Vector2 tex_size, out Bounds bounds, out Vector2 pivot)
   {
      bounds = default(Bounds);
      pivot = Vector2.zero;

      if (mesh == null)
         return;

      bounds = MeshUtils.CalculateBounds(mesh);

      Vector3 size = bounds.size;
      if (size.x <= 0 || size.y <= 0)
         return;

      pivot = new Vector2(
         -bounds.min.x / size.x * tex_size.x,
         bounds.max.y / size.y * tex_size.y
      );
   }
}
