/*
 * Marks regions or schools; ReadClassInfo takes it but reads both alike.
 */
namespace Beldevo.Year_2021_Rep.JTableLibUnity
{
    public enum TypeModel
    {
        Region,
        School
    }
}
