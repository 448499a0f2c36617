/// <summary>
/// What a block3d_gui_btn does when pressed: 0 loads a level, 1 calls a function, 2 is a navigation
/// notification.
/// </summary>
public enum BTN_TYPE
{
    loadlevel = 0,
    callfunction = 1,
    navigation = 2
}
