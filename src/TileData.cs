/*
 * An asset holding a list of tiles, creatable from the editor's Create menu.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu]
public class TileData : ScriptableObject {
  public TileBase[] tiles;
}
