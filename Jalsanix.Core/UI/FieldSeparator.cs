/*
 * Three choices of character for separating fields: comma, tab or semicolon.
 */
namespace Jalsanix.Core.UI
{
    public enum FieldSeparator
    {
        Comma, Tab, Semicolon
    }
}
