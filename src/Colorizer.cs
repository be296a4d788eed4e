using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using NaughtyAttributes;

/// <summary>
/// Sets the palette index on whichever renderer sits on this object; a SpriteRenderer wins over an
/// Image, and an Image over a TilemapRenderer.
/// </summary>
public class Colorizer : MonoBehaviour
{
    /// <summary>
    /// Shared by every Colorizer and loaded once from Resources; stays null when no
    /// "ColorizeMaterial" asset exists, and then materials are left as they are.
    /// </summary>
    public static Material ColorizeMaterial;

    public AnimationManager.Palette m_paletteNumber;
    public bool m_shouldTryToLoadMaterial = true;

    protected SpriteRenderer m_spriteRenderer;
    protected Image m_spriteImage;
    protected TilemapRenderer m_tilemapRenderer;

    protected virtual void Awake()
    {
        m_spriteRenderer = this.gameObject.GetComponent<SpriteRenderer>();
        m_spriteImage = this.gameObject.GetComponent<Image>();
        m_tilemapRenderer = this.gameObject.GetComponent<TilemapRenderer>();

        if (ColorizeMaterial == null)
        {
            ColorizeMaterial = Resources.Load<Material>("ColorizeMaterial");
        }

        // Runs in Awake, so the palette is applied before the first frame.
        ColorizeWithAssignedPalette();
    }

    [Button]
    public void ColorizeWithAssignedPalette()
    {
        TogglePalette();
    }

    /// <summary>
    /// Leaving out the palette (INVALID) reapplies the stored m_paletteNumber. Any value of zero or
    /// more replaces it first.
    /// </summary>
    public virtual void TogglePalette(AnimationManager.Palette palette = AnimationManager.Palette.INVALID)
    {
        if (palette >= 0)
        {
            m_paletteNumber = palette;
        }

        if (m_shouldTryToLoadMaterial && ColorizeMaterial != null)
        {
            // The check is by material name, so a SpriteRenderer already using the material is not
            // reassigned. Reading .material gives the renderer its own instance, whose name starts
            // with the shared asset's.
            if (m_spriteRenderer != null && !m_spriteRenderer.material.name.StartsWith(ColorizeMaterial.name))
            {
                m_spriteRenderer.material = ColorizeMaterial;
            }
            else if (m_spriteImage != null && (m_spriteImage.material == ColorizeMaterial || m_spriteImage.material.name != ColorizeMaterial.name))
            {
                // An Image gets its own copy once, so setting its palette doesn't recolour every
                // Image that shares the material.
                m_spriteImage.material = new Material(ColorizeMaterial);
            }
            else if (m_tilemapRenderer != null)
            {
                m_tilemapRenderer.material = ColorizeMaterial;
            }
        }

        if (m_spriteRenderer != null)
        {
            m_spriteRenderer.material.SetFloat("_PaletteNumber", (float)m_paletteNumber);
        }
        else if (m_spriteImage != null)
        {
            m_spriteImage.material.SetFloat("_PaletteNumber", (float)m_paletteNumber);
        }
        else if (m_tilemapRenderer != null)
        {
            m_tilemapRenderer.material.SetFloat("_PaletteNumber", (float)m_paletteNumber);
        }
    }
}
