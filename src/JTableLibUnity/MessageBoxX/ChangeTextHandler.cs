/*
 * A delegate type whose handlers take no arguments and return nothing.
 */
namespace Beldevo.Year_2021_Rep.JTableLibUnity.MessageBoxX
{
    public delegate void ChangeTextHandler();
}
