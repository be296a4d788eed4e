/*
 * Hands this camera's post-render image pass to AnimationManager's RenderImage.
 */
using UnityEngine;

public class RenderThroughAnimationManager : MonoBehaviour {
  public void OnRenderImage(RenderTexture src, RenderTexture dest) {
    Singleton<AnimationManager>.Get().RenderImage(src, dest);
  }
}
