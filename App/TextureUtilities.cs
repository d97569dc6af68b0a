using UnityEngine;

public static class TextureUtilities
{
   public static Color BackgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);
   public static Texture2D CreatePreview(Material material, int resolution) => CreatePreview(material, resolution, resolution);

   public static Texture2D CreatePreview(Material material, int width, int height)
   {
      if(material == null) return null;
      
      Texture texture = material.mainTexture;
      Color color = MaterialData.GetColorGLTF(material);
      // Alpha forced to 1 so the preview is opaque.
      color.a = 1;
      
      if (texture != null) 
      {
         return CreateResizedCopy(texture, width, height, color);
      }
      else
      {
         // Create a texture without copy pixel if texture is not set
         Color32 color32 = color;
        
         // No main texture: the preview is filled with the material colour.
         var pixels = new Color32[width * height];
         for (int i = 0; i < pixels.Length; i++) pixels[i] = color32;
         
         var simpleTexture = new Texture2D(width, height);
         simpleTexture.SetPixels32(pixels);
         simpleTexture.Apply();

         return simpleTexture;
      }
   }

   public static Texture2D CreateResizedCopy(Texture texture, int width, int height, UnityEngine.Color color)
   {
      Texture2D copy = new Texture2D(width, height);

      // Preserve previously active RenderTexture (can be null)
      RenderTexture prevActive = RenderTexture.active;

      // Create a temporary RenderTexture.
      var copyRenderTexture = RenderTexture.GetTemporary(width, height);
      RenderTexture.active = copyRenderTexture;
      
      GL.PushMatrix();
      // Pixel coordinates with y pointing down, matching the draw rect.
      GL.LoadPixelMatrix(0, width, height, 0);
      
      // BackgroundColor shows through transparent parts of the texture.
      GL.Clear(clearDepth: true, clearColor: true, backgroundColor: BackgroundColor);
      //Draw a resized version of the original texture to the copyRenderTexture.
      UnityEngine.Graphics.DrawTexture(new Rect(0, 0, width, height), texture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, color * 0.5f);
      
      GL.PopMatrix();

      // Copy RenderTexture to Texture2D
      copy.ReadPixels(new Rect(0, 0, width, height), 0, 0);
      copy.Apply();

      RenderTexture.active = prevActive; // Restore the RenderTexture to its initial state
      RenderTexture.ReleaseTemporary(copyRenderTexture); // We no longer need the copyRenderTexture, release it.
      return copy;
   }
}
