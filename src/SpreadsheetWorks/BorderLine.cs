namespace SpreadsheetWorks;

/// <summary>
/// Линия границы ячейки: цвет и толщина.
/// </summary>
public class BorderLine
{
    public int Color;
    public CellBorderWeight BorderWeight;

    /// <summary>
    /// Parameter Color shadows the field, so the field is reached through this.Color.
    /// </summary>
    public BorderLine(int Color, CellBorderWeight borderWeight)
    {
        this.Color = Color;
        BorderWeight = borderWeight;
    }
}
