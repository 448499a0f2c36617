/// <summary>
/// State of a multiplayer round in block3d_InGamePhoton.
/// </summary>
public enum MP_GAME_STATE
{
    joined
}
