namespace BELNEREN.Core.Models
{
    /// <summary>
    /// One cell of a shape's Rows x Columns grid. Cells are dictionary keys and are saved to JSON
    /// (deleted cells), so two cells with the same row and column are equal.
    /// </summary>
    public class Cell
    {
        public int Row { get; set; }
        public int Column { get; set; }

        public Cell() { }

        public Cell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public Cell Clone() => new Cell(Row, Column);

        public override bool Equals(object obj) => obj is Cell c && c.Row == Row && c.Column == Column;

        public override int GetHashCode() => (Row * 397) ^ Column;

        public override string ToString() => $"{Row},{Column}";
    }
}
