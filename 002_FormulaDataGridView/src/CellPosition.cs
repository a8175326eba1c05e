namespace FormulaDataGridView
{
    /// <summary>
    /// Column and row of the cell that holds a formula. The row and column handlers of the grid
    /// shift them in place.
    /// </summary>
    public class CellPosition
    {
        public CellPosition(int col, int row)
        {
            Column = col;
            Row = row;
        }

        public int Column { get; set; }

        public int Row { get; set; }
    }
}
