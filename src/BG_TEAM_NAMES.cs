/// <summary>
/// Spawn point teams; Allies is team 0.
/// </summary>
public enum BG_TEAM_NAMES
{
    Allies = 0
}
