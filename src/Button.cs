/*
 * Acts as a latching switch. A sliding player or a puck hitting it sets the sibling UV component's
 * value to 1, and any listed radio button reaching 1 resets it to 0. Buttons that list each other
 * therefore form a group where at most one is on.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class Button : MonoBehaviour
{
    public List<UV> m_radioButtons;
    
    [Header("Animation")]
    public Animator m_animator;
    
    [AnimatorParam("m_animator")]
    public string m_activeParameter;

    private UV m_uv;
    private SpriteEffects m_vfx;

    private void Awake()
    {
        m_uv = gameObject.GetComponent<UV>();
        m_vfx = gameObject.GetComponent<SpriteEffects>();

        if (m_radioButtons != null && m_radioButtons.Count > 0)
        {
            foreach (var uv in m_radioButtons)
            {
                // Each handler added here is removed in OnDestroy, so a destroyed button stops
                // reacting to its radio buttons.
                uv.OnUVChanged += OnOtherRadioButtonChanged;
            }
        }
    }

    private void OnDestroy()
    {
        if (m_radioButtons != null && m_radioButtons.Count > 0)
        {
            foreach (var uv in m_radioButtons)
            {
                if (uv != null)
                {
                    uv.OnUVChanged -= OnOtherRadioButtonChanged;
                }
            }
        }
    }

    void Update()
    {
        m_animator.SetBool(m_activeParameter, (m_uv.BinaryValue == 1));
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        Player player = other.gameObject.GetComponent<Player>();
        if ((player != null && player.IsSliding) || other.gameObject.layer == GameConstants.Layers.Puck)
        {
            m_vfx.FlashWhitePalette(0.1f);

            // A hit only latches the button on. A button already at 1 stays there until another
            // radio button turns on.
            if (m_uv.Value == 0.0f)
            {
                m_uv.SetValue(1.0f);
            }
        }
    }

    private void OnOtherRadioButtonChanged(float newValue)
    {
        // For example, if A lists B, B switching to 1.0 calls this on A, which sets A to 0.
        if (newValue == 1.0f)
        {
            m_uv.SetValue(0.0f);
        }
    }
}
