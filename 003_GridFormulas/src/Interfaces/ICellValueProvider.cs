/*
 * Supplies cell values, plus the calling formula's column and row, to formula nodes.
 */
namespace GridFormulas.Interfaces
{
    public interface ICellValueprovider
    {
        double GetCellValue(FormulaBase fcaller, int col, int row);
        int GetColumn(FormulaBase fcaller);
        int GetRow(FormulaBase fcaller);
    }
}
