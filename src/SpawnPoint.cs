/*
 * Player spawn marker that registers with its parent Stage, which matches it by TeamIndex and
 * TeammateIndex.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public int TeamIndex;
    public int TeammateIndex;

    private void Awake()
    {
        Stage stage = gameObject.GetComponentInParent<Stage>();
        if (stage == null)
        {
            Debug.LogError("SpawnPoint not a child of Stage");
            return;
        }
        stage.RegisterPlayerSpawn(this);
    }
}
