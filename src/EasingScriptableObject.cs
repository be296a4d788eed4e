/*
 * Asset pairing an AnimationManager.CurveId with an AnimationCurve, created from the
 * ScriptableObjects/Easing menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EasingScriptableObject", menuName = "ScriptableObjects/Easing")]
public class EasingScriptableObject : ScriptableObject
{
    [SerializeField]
    public AnimationManager.CurveId Id;

    [SerializeField]
    public AnimationCurve Curve;
}
