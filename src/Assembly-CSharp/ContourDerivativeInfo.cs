/*
 * Tracks what a contour drawable's derived texture, mesh and metadata were built from, and decides
 * when they must be built again. TextureAssetInfo records a texture along with its size and the
 * UTC write time of its file, so comparing a stored record with a fresh one reveals edits.
 * MustBeRebuilt compares the stored settings, modes and records with the current
 * ContourAnalyzisSettings, clears the outputs those settings allow overwriting, and checks each
 * animation frame. After a build, UpdateSettings stores the same values MustBeRebuilt compares
 * against, so an unchanged setup stops reporting a rebuild. Metadata is decoded from MetadataFile
 * on first access and then cached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Beldero;
using Beldero.Utils;

[Serializable]
public class TextureAssetInfo
{
   public Texture tex;
   [SerializeField] private Texture _tex;
   [SerializeField] private Vector2 _size;
   /// <summary>
   /// Stays null when the texture has no file on disk, so the file time takes part in comparisons
   /// only for textures backed by assets.
   /// </summary>
   [SerializeField] private string _last_modified;

   /// <summary>
   /// A null texture leaves every field at its default. The size property reads this.tex, so tex
   /// has to be assigned before _size is taken from it.
   /// </summary>
   public TextureAssetInfo(Texture tex = null)
   {
      if (tex == null)
         return;

      this.tex = tex;

      _tex = tex;
      _size = size;

      string path = FileUtils.ProjectPath + FileUtils.GetAssetPath(tex);

      if (System.IO.File.Exists(path))
      {
         // The "s" format gives a sortable UTC timestamp; AreEqual compares it as a string.
         _last_modified = System.IO.File.GetLastWriteTimeUtc(path).ToString("s");
      }
   }

   public Vector2 size
   {
      get
      {
         if (tex == null)
            return Vector2.zero;

         return new Vector2(tex.width, tex.height);
      }
   }

   /// <summary>
   /// The cast goes through the implicit operator, which builds a fresh record of the same texture
   /// from the current file. A file that was saved again after this record was made gets a new
   /// write time, AreEqual then fails, and the result is true.
   /// </summary>
   public bool HasChanged { get { return !AreEqual(this, (TextureAssetInfo)tex); } }

   /// <summary>
   /// Unlike operator==, this also compares the file write time, so it can tell an edited texture
   /// from its earlier record.
   /// </summary>
   public static bool AreEqual(TextureAssetInfo a, TextureAssetInfo b)
   {
      if (object.ReferenceEquals(a, b)) return true;
      if ((object) a == null || (object) b == null) return false;
      
      return
         a.tex == b.tex &&
         a._tex == b._tex &&
         a._size == b._size &&
         a._last_modified == b._last_modified
         ;
   }

   public bool Equals(TextureAssetInfo other)
   {
      return this == other;
   }

   public override bool Equals(object other)
   {
      return this == (other as TextureAssetInfo);
   }

   public override int GetHashCode()
   {
      // Each step computes hash*33 and XORs in the next field. For example, 2 becomes 66 before
      // the XOR. The write time is not part of the hash.
      int hash = tex.GetHashCode();

      hash = ((hash << 5) + hash) ^ _tex.GetHashCode();
      hash = ((hash << 5) + hash) ^ _size.GetHashCode();

      return hash;
   }

   public void Dispose()
   {
      _tex = _tex.Dispose();
      tex = null;
   }

   /// <summary>
   /// Lets a Texture be assigned where a TextureAssetInfo is expected. Each conversion takes a new
   /// snapshot of size and file time.
   /// </summary>
   public static implicit operator TextureAssetInfo(Texture tex)
   {
      return new TextureAssetInfo(tex);
   }

   /// <summary>
   /// Compares tex, _tex and _size but not the write time, so records of one texture taken before
   /// and after a file edit are equal here.
   /// </summary>
   public static bool operator== (TextureAssetInfo a, TextureAssetInfo b)
   {
      if (object.ReferenceEquals(a, b)) return true;
      if ((object)a == null || (object)b == null) return false;

      bool result =
         a.tex == b.tex &&
         a._tex == b._tex &&
         a._size == b._size
         ;

      return result;
   }

   public static bool operator!= (TextureAssetInfo a, TextureAssetInfo b)
   {
      return !(a == b);
   }
}

[Serializable]
public partial class ContourDerivativeInfo
{
   /// <summary>
   /// Tex_MustBeRebuilt requests a rebuild whenever the stored Version differs from this value.
   /// </summary>
   public const string CURRENT_VERSION = "2014-02-28";
   public string Version;

   public Mesh DstMesh;
   public Bounds DstBounds;
   public Vector2 DstPivot;
   public Material DstMat;
   public List<Material> DstFrames = new List<Material>();
   public Vector2 DstPivotOffset;
   public Rect DstRect;
   public Vector2 MaskDFSize;

   public Color32 MostCommonColor;

   [NonSerialized]
   ContourMetadata metadata;
   public TextAsset MetadataFile;

   public ContourDrawable drawable;

   public float DilationRadius;
   /// <summary>
   /// Each Tweak multiplies its matching ContourAnalyzisSettings value. The product is stored, and
   /// later compared with exact float equality.
   /// </summary>
   public float DilationRadiusTweak = 1;

   public float DashMinSize;
   public float DashMinSizeTweak = 1;

   public float DashScale;
   public float DashScaleTweak = 1;

   public float DashFactor;
   public float DashFactorTweak = 1;

   public int SkeletonMaxResolution;
   /// <summary>
   /// Values of zero or below mean the settings value is used; see SkeletonMaxResolution_New.
   /// </summary>
   public int SkeletonMaxResolutionOverride = -1;

   public float SkeletonCapResolutionFactor;

   public bool GenerateDistanceFields;
   public float DistanceFieldDownsample;
   public float DistanceFieldDownsampleTweak = 1;

   public float PixelsPerCmOverride = -1;

   public Mesh SrcMesh;
   public Bounds SrcBounds;
   public Vector2 SrcPivot;
   public Material SrcMat;
   public TextureAssetInfo SrcTexInfo;
   public string SrcPath = string.Empty;
   public List<TextureAssetInfo> SrcFrameInfos = new List<TextureAssetInfo>();

   public bool ForceRebuild;
   /// <summary>
   /// UseSource is the requested mode and UsedSource the mode of the last build. UpdateSettings
   /// copies one into the other, and any mismatch forces a rebuild.
   /// </summary>
   public bool UsedSource = true;
   public bool UseSource;
   public bool ReproductionMode;
   [SerializeField] bool PrevReproductionMode;

   [SerializeField] bool initialized;

   public ContourMetadata Metadata
   {
      get
      {
         if (metadata == null)
         {
            if (MetadataFile == null)
               return null;

            // Decoded once and cached in the non-serialized field. Later reads reuse the cached
            // object until the setter clears it.
            metadata = ContourMetadata.FromBytes(MetadataFile.bytes);
         }

         return metadata;
      }

      set
      {
         // Only an assignment of null has an effect. It drops both the cache and the file
         // reference, so the next read returns null.
         if (value != null)
            return;

         metadata = null;
         MetadataFile = null;
      }
   }

   public bool DashDependsOnRadius
   {
      // Dividing by the tweak recovers the settings value. For example, a settings value of 1.5
      // with tweak 2 gives a stored 3, and 3 / 2 = 1.5 >= 1 makes this true.
      get { return DashScale / DashScaleTweak >= 1; }
   }

   int SkeletonMaxResolution_New(ContourAnalyzisSettings cas)
   {
      if (SkeletonMaxResolutionOverride > 0)
         return SkeletonMaxResolutionOverride;
      return cas.SkeletonMaxResolution;
   }

   public bool IsInitialized { get { return initialized; } }

   public void Dispose()
   {
      DstMesh = null;
      DstMat = null;

      if (DstFrames != null)
         DstFrames.Clear();
      DstFrames = null;

      // Reading Metadata decodes MetadataFile if nothing is cached yet. Assigning null then clears
      // both the cache and the file.
      if (Metadata != null)
         Metadata.Dispose();
      Metadata = null;

      drawable = null;

      SrcMesh = null;
      SrcMat = null;
      SrcTexInfo = null;

      if (SrcFrameInfos != null)
         SrcFrameInfos.Clear();
      SrcFrameInfos = null;
   }

   /// <summary>
   /// Checks run from cheapest to most specific. In source mode the derived settings are skipped,
   /// because only the source texture is used.
   /// </summary>
   bool Tex_MustBeRebuilt(ContourAnalyzisSettings cas)
   {
      if (drawable == null)
         return true;

      if (Version != ContourDerivativeInfo.CURRENT_VERSION)
         return true;

      if (UseSource != UsedSource)
         return true;

      if (SrcTexInfo.tex == null || SrcTexInfo.HasChanged)
         return true;

      if (UseSource == false)
      {
        if (ReproductionMode != PrevReproductionMode)
           return true;

        if (DstMat == null || DstMat.mainTexture == null)
           return true;

        if (MetadataFile == null)
           return true;

        // These products must be computed exactly as in UpdateSettings, or the exact comparison
        // never matches. For example, with a settings radius of 4 and a tweak of 1.5, 6 is stored;
        // changing the tweak to 2 gives 8, which differs and triggers a rebuild.
        if (DilationRadius != cas.DilationRadius * DilationRadiusTweak)
           return true;

        if (DashMinSize != cas.DashMinSize * DashMinSizeTweak)
           return true;

        if (DashScale != cas.DashScale * DashScaleTweak)
           return true;

        if (DashFactor != cas.DashFactor * DashFactorTweak)
           return true;

        if (SkeletonMaxResolution != SkeletonMaxResolution_New(cas))
           return true;

        if (SkeletonCapResolutionFactor != cas.SkeletonCapResolutionFactor)
           return true;

        if (GenerateDistanceFields != cas.GenerateDistanceFields)
           return true;
        else if (GenerateDistanceFields)
        {
           if (DistanceFieldDownsample != cas.DistanceFieldDownsample * DistanceFieldDownsampleTweak)
              return true;
        }
      }

      // Reached only when every stored value still matches, so the manual flag decides the result.
      return ForceRebuild;
   }

   public bool MustBeRebuilt(ContourAnalyzisSettings cas, bool force_rebuild)
   {
      // Once initialized, a record without a texture means there is nothing to build from, so the
      // rebuild is skipped.
      if (initialized)
      {
         if (SrcTexInfo == null || SrcTexInfo.tex == null)
            return false;
      }

      bool rebuild = false;

      if (Tex_MustBeRebuilt(cas) || force_rebuild)
      {
         rebuild = true;

         // Only the outputs the settings allow overwriting are cleared. Clearing them makes the
         // frame checks below see a missing texture.
         if (cas.OverwriteTexMat && DstMat != null)
            DstMat.mainTexture = null;

         if (cas.OverwriteMetadata)
            Metadata = null;

         if (cas.OverwriteMesh)
            DstMesh = null;

         if (cas.OverwriteTexMat)
         {
            for (int i = 0; i < DstFrames.Count; ++i)
            {
               Material frame_mat = DstFrames[i];
               if (frame_mat != null)
                  frame_mat.mainTexture = null;
            }
         }
      }

      if (cas.OverwriteTexMat)
      {
         Texture[] rpl = null;

         Beldero.Anim.BnAnimReplaceTextures tex_replacer = drawable.GetComponent<Beldero.Anim.BnAnimReplaceTextures>();
         if (tex_replacer != null)
         {
            rpl = tex_replacer.textures;
            // Frame records follow the replacer's texture list in count, so rpl[i] lines up with
            // SrcFrameInfos[i].
            CollectionsUtils.Resize(ref SrcFrameInfos, rpl.Length, null);
         }

         // A positive result from Resize on the frame materials also counts as a reason to
         // rebuild.
         rebuild |= CollectionsUtils.Resize(ref DstFrames, SrcFrameInfos.Count, null) > 0;

         // With |= the right side is always evaluated, so every frame gets its records refreshed
         // even after a rebuild is already decided.
         for (int i = 0; i < SrcFrameInfos.Count; ++i)
            rebuild |= Frame_MustBeRebuilt(i, rpl);
      }

      return rebuild;
   }

   /// <summary>
   /// Returns true when frame i needs a texture generated. As a side effect, it refreshes that
   /// frame's source record and clears stale output textures.
   /// </summary>
   bool Frame_MustBeRebuilt(int i, Texture[] rpl)
   {
      var src_frame_info = SrcFrameInfos[i];
      Texture src_frame_tex = null;
      bool src_frame_has_changed = false;
      if (src_frame_info != null)
      {
         src_frame_tex = src_frame_info.tex;
         src_frame_has_changed = src_frame_info.HasChanged;
      }

      var dst_frame_mat = DstFrames[i];

      if (rpl != null)
      {
         var rpl_tex = rpl[i];

         // A missing replacement removes the frame from both lists, so nothing needs building.
         if (rpl_tex == null)
         {
            SrcFrameInfos[i] = null;
            DstFrames[i] = null;
         }
         else
         {
            // A different texture or an edited file replaces the record and clears the output
            // texture, so the check below returns true.
            if (src_frame_tex != rpl_tex || src_frame_has_changed)
            {
               SrcFrameInfos[i] = rpl_tex;
               SetMainTex(dst_frame_mat, null);
            }
            // A null material also yields null here, so a frame without output counts as needing a
            // build.
            return GetMainTex(dst_frame_mat) == null;
         }
      }
      else if (src_frame_tex == null)
      {
         // Without a replacer, a frame with no source texture is dropped from both lists.
         SrcFrameInfos[i] = null;
         DstFrames[i] = null;
      }
      else
      {
         if (src_frame_has_changed)
         {
            SrcFrameInfos[i] = src_frame_tex;
            SetMainTex(dst_frame_mat, null);
         }

         return GetMainTex(dst_frame_mat) == null;
      }

      return false;
   }

   /// <summary>
   /// Call after building. It stores the same products and overrides that Tex_MustBeRebuilt
   /// compares against, and captures source or destination geometry.
   /// </summary>
   public void UpdateSettings(ContourDrawable drawable, ContourAnalyzisSettings cas)
   {
      this.drawable = drawable;

      Version = CURRENT_VERSION;

      DilationRadius = cas.DilationRadius * DilationRadiusTweak;
      DashMinSize = cas.DashMinSize * DashMinSizeTweak;
      DashScale = cas.DashScale * DashScaleTweak;
      DashFactor = cas.DashFactor * DashFactorTweak;
      SkeletonMaxResolution = SkeletonMaxResolution_New(cas);
      SkeletonCapResolutionFactor = cas.SkeletonCapResolutionFactor;
      GenerateDistanceFields = cas.GenerateDistanceFields;
      DistanceFieldDownsample = cas.DistanceFieldDownsample * DistanceFieldDownsampleTweak;

      // On the first call, or when the last build used the source, the source material, texture,
      // bounds and pivot are captured again.
      if (initialized == false || UsedSource)
      {
         SrcMat = GetMaterial(drawable.GetComponent<Renderer>());
         
         SrcTexInfo = GetMainTex(SrcMat);
         
         var mesh = drawable.gameObject.GetMesh();

         CalcBoundsAndPivot(mesh, SrcTexInfo.size, out SrcBounds, out SrcPivot);

         var uni_sprite = drawable.GetComponent<Uni2DSprite>();
         if (uni_sprite != null)
         {
            // A Uni2DSprite pivot replaces the computed one. Otherwise, the mesh is kept only when
            // it is a saved asset.
            SrcPivot = uni_sprite.SpriteSettings.PivotCoords;
         }
         else if (FileUtils.AssetExists(mesh))
            SrcMesh = mesh;

         DstPivotOffset = Vector2.zero;
      }
      else
      {
         // Takes a new snapshot of the same texture, so HasChanged reads false until the file
         // changes again.
         SrcTexInfo = SrcTexInfo.tex;

         var uni_sprite = drawable.GetComponent<Uni2DSprite>();
         if (uni_sprite != null)
         {
            var dst_pivot = uni_sprite.SpriteSettings.PivotCoords;
            // The offset is how far the current pivot has moved from the one recorded for the
            // derived output.
            DstPivotOffset = dst_pivot - DstPivot;
         }
         else
         {
            var mesh = drawable.gameObject.GetMesh();
            var dst_tex = GetMainTex(DstMat);

            if (mesh != null && dst_tex != null)
            {
               Bounds dst_bounds;
               Vector2 dst_pivot;
               CalcBoundsAndPivot(mesh, dst_tex.size(), out dst_bounds, out dst_pivot);

               DstPivotOffset = dst_pivot - DstPivot;
            }
         }
      }

      // Records the current modes so the next mismatch check passes, and clears the one-shot
      // ForceRebuild flag.
      PrevReproductionMode = ReproductionMode;
      UsedSource = UseSource;
      initialized = true;
      ForceRebuild = false;
   }

   public void UpdatePath()
   {
      // Without a source texture there is no asset path to derive, so SrcPath keeps its previous
      // value.
      if (initialized)
      {
         if (SrcTexInfo == null || SrcTexInfo.tex == null)
            return;
      }

      if (SrcTexInfo == null)
         return;

      SrcPath = FileUtils.GetAssetPath(SrcTexInfo.tex);

      // Falls back to the scene path when the texture is not a project asset.
      if (String.IsNullOrEmpty(SrcPath))
         SrcPath = FileUtils.CurrentScenePath;

      SrcPath = FileUtils.StripExtension(SrcPath);

      // Removes the leading project folder; for example, Assets/Art/hero becomes Art/hero.
      if (SrcPath.StartsWith("Assets/"))
         SrcPath = SrcPath.Substring("Assets/".Length);
   }

   public void SetVectorKeyword(Material mat)
   {
      SetVectorKeyword(mat, GenerateDistanceFields);
   }
   /// <summary>
   /// Sets both keywords every time, so exactly one of VECTOR_ON and VECTOR_OFF is enabled on the
   /// material.
   /// </summary>
   public static void SetVectorKeyword(Material mat, bool enable)
   {
      const string vec_on = "VECTOR_ON";
      const string vec_off = "VECTOR_OFF";

      if (enable)
      {
         mat.EnableKeyword(vec_on);
         mat.DisableKeyword(vec_off);
      }
      else
      {
         mat.DisableKeyword(vec_on);
         mat.EnableKeyword(vec_off);
      }
   }

   public static Material GetMaterial(Renderer renderer)
   {
      return renderer == null ? null : renderer.sharedMaterial;
   }

   public static Texture2D GetMainTex(Renderer renderer)
   {
      if (renderer == null)
         return null;
      return GetMainTex(renderer.sharedMaterial);
   }

   public static Texture2D GetMainTex(Material material)
   {
      if (material == null)
         return null;
      // Returns null when the main texture is not a Texture2D.
      return material.mainTexture as Texture2D;
   }

   public static void SetMainTex(Material material, Texture tex)
   {
      if (material == null)
         return;

      material.mainTexture = tex;
   }
}
