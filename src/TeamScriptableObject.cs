/*
 * Asset holding a team's name, its primary, secondary and accent colours and its palette, created
 * from the ScriptableObjects/Team menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TeamScriptableObject", menuName = "ScriptableObjects/Team")]
public class TeamScriptableObject : ScriptableObject
{
    [SerializeField]
    public string Name;

    [SerializeField]
    public Color PrimaryColor;

    [SerializeField]
    public Color SecondaryColor;

    [SerializeField]
    public Color AccentColor;

    [SerializeField]
    public AnimationManager.Palette PaletteNumber;
}
