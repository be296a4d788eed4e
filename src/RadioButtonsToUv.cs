/*
 * Combines two UV inputs into one target UV value centred at 0.5, and recomputes it whenever
 * either input changes.
 */
using UnityEngine;

public class RadioButtonsToUv : MonoBehaviour {
  public UV m_radioUv1;
  public UV m_radioUv2;
  public UV m_targetUv;

  private void Awake() {
    if (m_radioUv1 == null || m_radioUv2 == null) {
      return;
    }

    m_radioUv1.OnUVChanged += OnRadioChanged;
    m_radioUv2.OnUVChanged += OnRadioChanged;
  }

  private void OnDestroy() {
    if (m_radioUv1 != null) {
      m_radioUv1.OnUVChanged -= OnRadioChanged;
    }

    if (m_radioUv2 != null) {
      m_radioUv2.OnUVChanged -= OnRadioChanged;
    }
  }

  void OnRadioChanged(float newValue) {
    // The first input pulls down and the second pulls up: 1 and 0 give 0.5 - 0.5 + 0 = 0, while
    // equal values cancel out to 0.5.
    var halfValueLeft = m_radioUv1.BinaryValue * -1 / 2f;
    var halfValueRight = m_radioUv2.BinaryValue / 2f;

    m_targetUv.SetValue(0.5f + halfValueLeft + halfValueRight);
  }
}
