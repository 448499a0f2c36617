/// <summary>
/// Kind of a BRASANIA_Button.
/// </summary>
public enum BRASANIA_ButtonType
{
}
