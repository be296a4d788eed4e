/*
 * Holds a fraction from 0 to 1, reports changes made through SetValue, and maps it to 0 or 1 or
 * onto another range.
 */
using UnityEngine;

public class UV : MonoBehaviour
{
    [Range(0f, 1f)]
    public float Value;

    public int BinaryValue {
        get {
            return Mathf.RoundToInt(Value);
        }
    }

    public event System.Action<float> OnUVChanged;

    public void SetValue(float newValue) {
        this.Value = Mathf.Clamp(newValue, 0f, 1f);
        OnUVChanged?.Invoke(Value);
    }

    public float CalculateFloat(float min, float max) {
        // Linear interpolation: with min 10, max 20 and Value 0.25, this gives 12.5.
        return min + (Value * (max - min));
    }
}
