/*
 * A parameterless callback type that returns nothing and passes no data to its handler.
 */
namespace SQLPro.Core.Business
{
    public delegate void SQLProCurrentQueryLogicUpdateCompletedCallback();
}
