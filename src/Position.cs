/// <summary>
/// Three named positions, Middle, Bottom and Bottom02, numbered 0 to 2.
/// </summary>
public enum Position {
    Middle = 0,
    Bottom = 1,
    Bottom02 = 2
}
