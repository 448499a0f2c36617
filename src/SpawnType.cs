/// <summary>
/// Kind of a SpawnableGO.
/// </summary>
public enum SpawnType
{
}
