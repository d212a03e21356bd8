// Does the host's part for the EPPlusOBJ add-in, as PML's `!o = object EPPlusObject()` and
// `!rows = !o.ReadXlsx(|file.xlsx|)` do, and prints the rows in order: row number, then its cells.
using System;
using System.Collections;
using System.Linq;
using EPPlusOBJ;

class Host
{
    static void Main(string[] args)
    {
        Hashtable rows = new EPPlusObject().ReadXlsx(args[0]);
        // Hashtable keys come in no set order, so rows and then cells are sorted by their number
        // before printing.
        foreach (int row in rows.Keys.Cast<int>().OrderBy(k => k))
        {
            var cells = (Hashtable)rows[row];
            Console.WriteLine("{0}: {1}", row, string.Join(" | ", cells.Keys.Cast<int>().OrderBy(k => k).Select(k => cells[k])));
        }
    }
}
