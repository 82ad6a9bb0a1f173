namespace Util
{
/// <summary>
/// A row of a DerivePR table. percent is its share of the 100 rolls.
/// </summary>
public class PercentRow
{
    public int percent;
}
}
