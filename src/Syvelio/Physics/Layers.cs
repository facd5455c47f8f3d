namespace Syvelio.Physics;

/// <summary>
/// Contains all the custom physics layers of the platform, defined for both Godot UI and C# code conveniences.
/// Originally defined in engine (Syvelio.Platform/Scripts/Physics/Layers.cs and in
/// project.godot: [layer_names] 3d_physics/layer_#="Name").
/// </summary>
public static class Layers
{
    //
    // SERVER LAYERS
    //
    public const uint LocomotionTarget = 1U << 8; // Bit 8: Indices 256 (layer 9)
    /// <summary>
    /// Godot numbers layers from 1, so the layer number is the bit index plus one. For example, 1U
    /// &lt;&lt; 9 = 512 is layer 10.
    /// </summary>
    public const uint LocomotionBlocker = 1U << 9; // Bit 9: Indices 512 (layer 10)

    //
    // CLIENT LAYERS
    //
    public const uint Interactable = 1U << 10; // Bit 10: Indices 1024 (layer 11)
    public const uint InteractionArea = 1U << 11; // Bit 11: Indices 2048 (layer 12)
    /// <summary>
    /// Masks are uint, so only bits 0 to 31 exist. C# masks a shift count of 32 down to 0, so 1U
    /// &lt;&lt; 32 would give 1, not a new layer.
    /// </summary>
    public const uint SocketableArea = 1U << 16; // Bit 16: Indices 65536 (layer 17)
    public const uint Pointable = 1U << 20; // Bit 20: Indices 1048576 (layer 21)
    public const uint UI = 1U << 22; // Bit 22: Indices 4,194,304 (layer 23)

    /// <summary>
    /// Masks can be combined with |, for example Interactable | Pointable = 1024 + 1048576.
    /// </summary>
    public const uint Player = 1U << 24; // Bit 24: Indices 16,777,216 (layer 25)

    // ONLY USE FOR STUFF THAT DOES NOT NEED TO WORK WITH OTHER RAYCASTS SPECIFIED WITH ALL LAYERS IN IT!
    // Since be can not raycast to the same layer.
    public const uint GrabPlacementSurface = 1U << 26; // Bit 26: Indices 67,108,864 (layer 27)
}
