/*
 * Plays frame animation on a contour drawable by applying the active texture index of the attached
 * BnAnimReplaceTextures. Update turns that component off and applies its index here instead. In
 * play mode the "AE_ReplaceTexture" message can also select a frame for this object. With derived
 * output, a whole frame material is swapped; in source mode, only the main texture changes.
 * Disabling or destroying the component passes -1, which returns to the default material or
 * texture.
 */
using UnityEngine;
using Beldero.Anim;
using Beldero.Utils;

[ExecuteInEditMode]
public class ContourFrameAnim : MonoBehaviour
{
   Renderer rndr;
   ContourDrawable drawable;

   BnAnimReplaceTextures tex_replacer;

   Material default_mat;
   Texture default_tex;
   /// <summary>
   /// Starts at -1 so that a first request for -1 does nothing.
   /// </summary>
   int current_frame = -1;

   public void Init()
   {
      // Clearing the defaults makes the next frame change capture the renderer's current material
      // and texture again.
      default_mat = null;
      default_tex = null;
      if (rndr == null)
         rndr = gameObject.GetComponent<Renderer>();
      if (drawable == null)
         drawable = gameObject.GetComponent<ContourDrawable>();
      if (tex_replacer == null)
         tex_replacer = gameObject.GetComponent<BnAnimReplaceTextures>();
   }

   void Awake()
   {
      Init();
   }

   void Start()
   {
      Init();
   }

   void OnEnable()
   {
      Init();

      if (Application.isPlaying)
      {
         Messenger.AddListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
      }
   }

   void OnDestroy()
   {
      ReplaceTexture(-1);
   }

   void OnDisable()
   {
      if (Application.isPlaying)
      {
         Messenger.RemoveListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
      }

      ReplaceTexture(-1);
   }

   void Update()
   {
      if (tex_replacer == null)
         return;

      // Keeps the replacer from applying textures itself; this component applies its index
      // instead.
      if (tex_replacer.enabled)
         tex_replacer.enabled = false;

      ReplaceTexture(tex_replacer.activeTextureIndex);
   }

   void ReplaceTexture(int index)
   {
      // While disabled, only the reset request -1 is accepted.
      if (enabled == false && index != -1)
         return;
      
      if (index == current_frame)
         return;
      current_frame = index;
      
      if (tex_replacer != null)
         tex_replacer.activeTextureIndex = index;

      if (drawable == null || rndr == null)
         return;
            
      // The first material seen on the renderer is treated as the unanimated default to restore.
      if (default_mat == null)
      {
         default_mat = rndr.sharedMaterial;
         if (default_mat != null)
            default_tex = default_mat.mainTexture;
      }
      else if (default_tex == null)
      {
         default_tex = default_mat.mainTexture;
      }

      bool anim_was_reset = false;

      if (drawable.deriv_info.UseSource == false)
      {
         // Uses default_mat when SafeGet has no material for the index. anim_was_reset is true
         // when the default ends up on the renderer.
         var frame_mat = drawable.deriv_info.DstFrames.SafeGet(index, default_mat);
         rndr.sharedMaterial = frame_mat;
         anim_was_reset = frame_mat == default_mat;
      }
      else
      {
         var src_tex = drawable.deriv_info.SrcFrameInfos.SafeGet(index, null);
         Texture frame_tex = src_tex != null ? src_tex.tex : default_tex;

         // In play mode the per-renderer material is edited so the shared asset stays unchanged;
         // in edit mode the shared material is edited.
         var mat = Application.isPlaying ?
            rndr.material.MarkGC(true) :
            rndr.sharedMaterial
            ;
         
         mat.mainTexture = frame_tex;
         anim_was_reset = frame_tex == default_tex;
      }

      if (Application.isPlaying)
      {
         var mat = rndr.material.MarkGC(true);
         
         var c = Color.white;
         // Frames other than the default are tinted with the drawable's average colour, and the
         // reset state goes back to white. Either way the current alpha is kept.
         if (!anim_was_reset)
            c = drawable.AverageColor;
         
         if (mat.HasProperty("_Color"))
            mat.color = c.SetA(mat.color.a);
      }
   }

   void AE_ReplaceTexture(int index, GameObject obj)
   {
      if (obj != gameObject)
         return;
      ReplaceTexture(index);
   }
}
