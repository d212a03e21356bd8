/*
 * Fills a .docx template from command-line input and saves it under a new name. Init parses the
 * arguments into static fields, and every later step reads them. Check stops the run unless a
 * template and an output path were given. The template then gets text replacements, its captioned
 * tables are filled from CSV files, and cells holding merge markers are optionally joined. The
 * result is saved and, if requested, opened. Any exception escaping these steps is shown in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Xceed.Words.NET;

namespace CsvToDocxTable
{
    class Program
    {
        static FileInfo tmpl;
        static FileInfo docx;
        static List<FileInfo> csvs;
        static DocX document;

        static bool start;
        static bool merge;
        static bool delcs;

        /// <summary>
        /// Marker text for a cell that joins the nearest unmarked cell to its left.
        /// </summary>
        static string hmerge = "#<#";
        /// <summary>
        /// Marker text for a cell that joins the nearest unmarked cell above it.
        /// </summary>
        static string vmerge = "#^#";

        static Dictionary<string, string> rtxts;

        static void Main(string[] args)
        {
            try
            {
                Init(args);

                // Returns quietly when either path is missing, so a run with no arguments does
                // nothing.
                if (!Check()) { return; }

                document = DocX.Load(tmpl.FullName);

                TextReplace(document);

                CsvToDocxTable(document);

                HMergeCells(document);
                VMergeCells(document);

                SaveAndOpen(document);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "");
            }
        }



        static void Init(string[] args)
        {
            tmpl = null;
            docx = null;
            csvs = new List<FileInfo>();
            rtxts = new Dictionary<string, string>();

            start = false;
            merge = false;
            delcs = false;

            bool repText = false;
            bool csvFinfo = false;
        

            try
            {
                // "-c" and "-r" switch modes until the next flag. In "-c" mode each argument is a
                // CSV path. In "-r" mode arguments are read as key/value pairs, so "-r {a} X" maps
                // "{a}" to "X", and a repeated key keeps its last value. A flag missing its value
                // at the end of the list throws inside this try, and the fields set so far are
                // kept.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-t")    { repText = false; csvFinfo = false; tmpl = new FileInfo(args[++i]); }
                    else if (args[i] == "-f") { repText = false; csvFinfo = false; docx = new FileInfo(args[++i]); }
                    else if (args[i] == "-s") { repText = false; csvFinfo = false; start = true; }
                    else if (args[i] == "-m") { repText = false; csvFinfo = false; merge = true; }
                    else if (args[i] == "-d") { repText = false; csvFinfo = false; delcs = true; }
                    else if (args[i] == "-c") { repText = false; csvFinfo = true; }
                    else if (args[i] == "-r") { repText = true; csvFinfo = false; }
                    else if (csvFinfo) { csvs.Add(new FileInfo(args[i])); }
                    else if (repText) { rtxts[args[i]] = args[++i]; }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        static bool Check()
        {
            if (tmpl == null || docx == null) { return false; }

            if (!tmpl.Exists) { Console.WriteLine(string.Format("Отсутствует файл шаблона: {0}", tmpl)); return false; }
            // The extension is compared exactly as written.
            if (tmpl.Extension != ".docx") { Console.WriteLine(string.Format("Неверный формат ({0}) файла шаблона: {1}", tmpl.Extension, tmpl)); return false; }

            return true;
        }

        static void TextReplace(DocX document)
        {
            foreach (KeyValuePair<string, string> item in rtxts)
            {
                document.ReplaceText(item.Key, item.Value);
            }
        }

        static void CsvToDocxTable(DocX document)
        {
            foreach (FileInfo csv in csvs)
            {
                // The caption is the file name minus its first four characters, so
                // "tbl_Prices.csv" looks for caption "Prices". A shorter name makes Substring
                // throw.
                string tname = Path.GetFileNameWithoutExtension(csv.Name).Substring(4);

                Table table = document.Tables.FirstOrDefault(t => t.TableCaption == tname);

                if (table == null) { Console.WriteLine(string.Format("Не найдена таблица {0} в текущем документе.", tname)); continue; }
                // Row 1 is the pattern row for the data, so a table with only a header row is
                // skipped.
                if (table.RowCount <= 1) { continue; }

                var row = table.Rows[1];

                // The lines are read before the optional delete, so deleting the file does not
                // lose the data.
                string[] data = File.ReadAllLines(csv.FullName);

                if (delcs) { csv.Delete(); }

                Formatting[] formatings = new Formatting[row.ColumnCount];
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    try
                    {
                        // Takes the formatting of the first text run in each pattern cell. A cell
                        // without text logs the error and leaves null, and that column later gets
                        // default formatting.
                        formatings[i] = row.Cells[i].Paragraphs.First().MagicText.First().formatting;
                    }
                    catch (Exception ex)
                    {                        
                        Console.WriteLine(ex);
                    }
                }

                row.Remove();
                // One copy of the pattern row is appended per CSV line, after the original row has
                // been removed.
                for (int i = 0; i < data.Length; i++) { table.InsertRow(row, true); }

                for (int i = 0; i < data.Length; i++)
                {
                    var r = table.Rows[i + 1];
                    var a = data[i].Split('►');

                    // Fields beyond the cell count are dropped. Cells beyond the field count keep
                    // the pattern text.
                    for (int j = 0; j < Math.Min(a.Length, r.Cells.Count); j++)
                    {
                        // The pattern's first paragraph is removed before the field text is
                        // appended.
                        r.Cells[j].Paragraphs.First().Remove(false);

                        if (j < formatings.Length && formatings[j] != null)
                        {
                             r.Cells[j].Paragraphs.First().Append(a[j], formatings[j]);
                        }
                        else
                        {
                            r.Cells[j].Paragraphs.First().Append(a[j]);
                        }
                    }
                }
            }
        }

        private static void VMergeCells(DocX document)
        {
            if (!merge) { return; }

            foreach (Table table in document.Tables)
            {
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    for (int c = 0; c < table.Rows[r].Cells.Count; c++)
                    {
                        if (table.Rows[r].Cells[c].Paragraphs.Count == 0) { continue; }

                        var text = table.Rows[r].Cells[c].Paragraphs[0].Text;
                        if (text.Equals(vmerge))
                        {
                            int k = r;
                            // Walks upward past marked cells to the first unmarked one. A marker
                            // at row 3 under a marker at row 2, with text at row 1, gives k=1 and
                            // merges rows 1–3.
                            do { k--; }
                            while (table.Rows[k].Cells[c].Paragraphs[0].Text.Equals(vmerge));

                            table.MergeCellsInColumn(c, k, r);

                            Console.WriteLine("column[{0}] MergeCellsInColumn({1}, {2}, {3})", c, c, k, r);
                        }
                    }
                }
            }
        }

        private static void HMergeCells(DocX document)
        {
            if (!merge) { return; }

            foreach (Table table in document.Tables)
            {
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    // Scans right to left, so merging, which reduces the cell count, leaves the
                    // indexes still to be visited unchanged.
                    for (int c = table.Rows[r].Cells.Count - 1; c >= 0; c--)
                    {
                        if (table.Rows[r].Cells[c].Paragraphs.Count == 0) { continue; }

                        var text = table.Rows[r].Cells[c].Paragraphs[0].Text;
                        if (text.Equals(hmerge))
                        {
                            int k = c;
                            // Clears each marker cell while moving left. For cells [A, #<#, #<#],
                            // starting at c=2 it clears 2 and 1 and stops at c=0, then calls
                            // MergeCells(0, 2).
                            do
                            {                                
                                table.Rows[r].Cells[c].Paragraphs.First().Remove(false);
                                c--;
                            }
                            while (table.Rows[r].Cells[c].Paragraphs[0].Text.Equals(hmerge));

                            table.Rows[r].MergeCells(c, k);

                            Console.WriteLine("row[{0}] MergeCells({1}, {2})", r, c, k);
                        }
                    }
                }
            }
        }

        static void SaveAndOpen(DocX document)
        {
            // Disposing the document after SaveAs releases it before the saved file is opened.
            using (document)
            {            
                document.SaveAs(docx.FullName);
            }

            if (start)
            {
                // Passes the saved path to Process.Start, which opens the file.
                Process.Start(docx.FullName);
            }
        }    
    }
}
