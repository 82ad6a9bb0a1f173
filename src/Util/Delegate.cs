/*
 * Named delegate types for callbacks taking nothing, or one bool, int or string.
 */
namespace Util
{
/// <summary>
/// Delegate.
/// </summary>
public class Delegate
{
    public delegate void Bool(bool b);
    public delegate void Int(int n);
    public delegate void String(string s);
    public delegate void NoArg();
}
}
