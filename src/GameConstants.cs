/*
 * Shared tag strings and layer indices, kept as static fields in nested structs and read as
 * GameConstants.Tags or GameConstants.Layers.
 */
using UnityEngine;

public static class GameConstants
{
    public struct Tags
    {
        public static string PuckTrigger = "PuckTrigger";
        public static string MovingPlatform = "MovingPlatform";
    }

    public struct Layers
    {
        /// <summary>
        /// These are layer indices, not bit masks; a physics mask for one layer is 1 &lt;&lt;
        /// index.
        /// </summary>
        public static int Ground = 6;
        public static int Puck = 10;
        public static int Bouncer = 11;
        public static int Toggle = 16;
        public static int Player = 8;
        public static int FallingPlayer = 9;
        public static int RidingPlayer = 14;
        public static int PlayerTrigger = 15;
    }
}
