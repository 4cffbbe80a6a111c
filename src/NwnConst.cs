/// <summary>
/// Shared int codes: Button alignments, frame characters for RenderChr, gamepad button flags
/// (the gamePadKey values screens pass) and the ArrowPress direction codes.
/// </summary>
public static class NwnConst
{
    // Button alignments as screens pass them: alH 2 left, 1 right, 3 (anything else) centre;
    // alV 4 puts the top row at y.
    public const int ALIGN_HORIZONTAL_RIGHT = 1;
    public const int ALIGN_HORIZONTAL_LEFT = 2;
    public const int ALIGN_VERTICAL_BOTTOM = 4;

    public const int CHAR_FRAME_1_1 = '.';
    public const int CHAR_FRAME_1_2 = '*';
    public const int CHAR_FRAME_1_3 = '\'';
    public const int CHAR_FRAME_2_1 = '#';

    // Gamepad flags: PgUp 1, PgDn 2, X 4, Y 8, B (Esc) 16, A (Enter) 32, ☰ (M) 64.
    public const int GP_NEXT = 1;
    public const int GP_PREV = 2;
    public const int GP_EAST = 4;
    public const int GP_NORTH = 8;
    public const int GP_ESC = 16;
    public const int GP_FIRE = 32;
    public const int GP_MENU = 64;

    // Direction codes of ArrowPress: 0 up, 1 down, 2 left, 3 right.
    public const int LEFT_ARROW = 2;
    public const int RIGHT_ARROW = 3;
}
