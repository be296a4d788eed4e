using UnityEngine;

public class SpriteCopy : MonoBehaviour
{
    public SpriteRenderer m_spriteToCopy;

    private SpriteRenderer m_renderer;

    void Awake() 
    {
        m_renderer = gameObject.GetComponent<SpriteRenderer>();

        if (m_spriteToCopy == null)
        {
            Debug.LogError(gameObject.name + ": SpriteCopy has no target sprite");
        }

        // Copies the palette once at Awake, and only when this renderer uses the colorize
        // material or its own instance of it; later palette changes on the source aren't followed.
        if (m_spriteToCopy != null && m_renderer.material.name.StartsWith("ColorizeMaterial"))
        {
            float paletteNumber = m_spriteToCopy.material.GetFloat("_PaletteNumber");
            m_renderer.material.SetFloat("_PaletteNumber", paletteNumber);
        }
    }

    void Update()
    {
        if (m_spriteToCopy == null || m_renderer == null)
        {
            return;
        }

        // Only the size follows the source every frame; that matters for sliced or tiled sprites.
        m_renderer.size = m_spriteToCopy.size;
    }
}
