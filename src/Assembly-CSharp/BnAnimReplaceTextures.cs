using UnityEngine;

namespace Beldero.Anim
{
   /// <summary>
   /// Frame animation by texture: the animation sets activeTextureIndex (-1: the material's own texture)
   /// or calls AE_ReplaceTexture; ContourFrameAnim takes over on contours
   /// </summary>
   public class BnAnimReplaceTextures : MonoBehaviour
   {
      public Texture[] textures = new Texture[0];
      public int activeTextureIndex = -1;

      Renderer rndr;
      Texture default_tex;
      bool default_saved;
      int applied_index = -1;

      void LateUpdate()
      {
         Apply();
      }

      void Apply()
      {
         if (applied_index == activeTextureIndex)
            return;

         if (rndr == null)
            rndr = GetComponent<Renderer>();
         if (rndr == null)
            return;

         Material mat = rndr.material;
         if (!default_saved)
         {
            default_tex = mat.mainTexture;
            default_saved = true;
         }

         Texture tex = null;
         if (activeTextureIndex >= 0 && activeTextureIndex < textures.Length)
            tex = textures[activeTextureIndex];

         mat.mainTexture = tex != null ? tex : default_tex;
         applied_index = activeTextureIndex;
      }

      /// <summary>
      /// Animation event: show frame 'index' and tell the listeners of "AE_ReplaceTexture"
      /// </summary>
      public void AE_ReplaceTexture(int index)
      {
         activeTextureIndex = index;
         if (enabled)
            Apply();

         Messenger.Broadcast<int, GameObject>("AE_ReplaceTexture", index, gameObject);
      }
   }
}
