using System.Diagnostics;

namespace TypeStream;

/// <summary>
/// Maps between scroll bar values and inner-control pixel offsets. The bar runs from 0 to 100, and
/// 100 - LargeChange is treated as its end.
/// </summary>
internal static class UsingScrollBarsConverter
{
    /// <summary>
    /// Converts a value from the scroll bar to the corresponding size of the control hosted in the panel.
    /// </summary>
    public static int ConvertFromValue(int panelContent, int innerControl, int newValue, int LargeChange)
    {
        // pX / pY = innerControlX - panelContextX / innerControlY - panelContentY
        var value = (float)(newValue * (innerControl - panelContent)) / (100 - LargeChange);

        // Example: panel 500, inner 1000, LargeChange 20, value 40 gives 40 * 500 / 80 = 250 px.
        return (int)value;
    }

    /// <summary>
    /// Converts the size of the control hosted in the panel to the corresponding value of the scroll bar.
    /// </summary>
    public static int ConvertToValue(int panelContent, int innerControl, int coordinate, int LargeChange, int nTurn = 1)
    {
        // pY = pX * itC / ptC - ptx
        // pY = pX * innerControlY - panelContentY / innerControlX - panelContextX           
        var value = (int)(coordinate / ((float)nTurn * (innerControl - panelContent)) * (100 - LargeChange));

        // Inverse of ConvertFromValue: with the same sizes, coordinate 250 gives 250 / 500 * 80 =
        // 40; nTurn divides the result further.
        return value;
    }

    /// <summary>
    /// True when coordinate is before the view start or more than panelContent past it; e.g. with
    /// view 250 and panel 500, 100 and 800 are not viewed, but 700 is.
    /// </summary>
    public static bool VerifyIfNotViewed(int innerControl, int panelContent, int view, int coordinate)
    {
        Debug.WriteLine(
            "View : " +
            view.ToString() +
            ", PanelContent : " +
            panelContent.ToString() +
            ", Coordinate : " +
            coordinate.ToString() +
            ", NotViewed : " +
            (((coordinate - view) > panelContent) || (coordinate < view)).ToString()
            );

        return ((coordinate - view) > panelContent) || (coordinate < view);
    }
}
