/*
 * Runs the CsvToDocxTable program in-process against the example template and temporary CSV files,
 * then checks the saved document through Open XML; it also reads the example workbook with
 * EPPlusObject. xUnit makes a new test-class instance per test, so each CsvToDocxTableTests test
 * gets its own temporary folder, which Dispose deletes. Run swaps Console output and error around
 * the program's entry point and restores them even when it throws. Body copies a document's body
 * so it can be read after the file is closed.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using EPPlusOBJ;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

static class Examples
{
    public static string Path(string name)
    {
        // Resolves name against the folder four levels above AppContext.BaseDirectory; GetFullPath
        // folds the ".." segments into a plain path.
        return System.IO.Path.GetFullPath(System.IO.Path.Combine(AppContext.BaseDirectory, "../../../..", name));
    }
}

public class CsvToDocxTableTests : IDisposable
{
    static readonly string Template = Examples.Path("001_CsvToDocxTable/example/template.docx");
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    /// <summary>
    /// Shared by every Run in one test, so standard error from several runs piles up here for the
    /// asserts to read.
    /// </summary>
    readonly StringWriter errors = new StringWriter();

    public void Dispose() { Directory.Delete(dir, true); }

    string Output { get { return Path.Combine(dir, "out.docx"); } }

    string Csv(string name, params string[] lines)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    // Runs the program's entry point; returns what it printed, and keeps what went to standard error.
    string Run(params string[] args)
    {
        TextWriter stdout = Console.Out, stderr = Console.Error;
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetError(errors);
        // Calls the program's Main with args as its single string[] argument; an exception from
        // Main arrives wrapped in TargetInvocationException.
        try { Assembly.Load("CsvToDocxTable").EntryPoint.Invoke(null, new object[] { args }); }
        finally { Console.SetOut(stdout); Console.SetError(stderr); }
        return output.ToString();
    }

    static W.Body Body(string path)
    {
        using (var document = WordprocessingDocument.Open(path, false))
        {
            // Deep-cloned so the body stays readable once the using block closes the package.
            return (W.Body)document.MainDocumentPart.Document.Body.CloneNode(true);
        }
    }

    [Fact]
    public void ReplacesTextAndFillsCaptionedTableWithTemplateFormatting()
    {
        var template = File.ReadAllBytes(Template);
        // Forty three-field lines such as "g7►item 7►7", with ► separating the fields.
        var lines = Enumerable.Range(1, 40).Select(i => "g" + i + "►item " + i + "►" + i).ToArray();
        var csv = Csv("tbl_Items.csv", lines);

        // tbl_Parts.csv names a table the template lacks, so the program prints that it is not
        // found and still fills the Items table.
        var printed = Run("-t", Template, "-f", Output, "-r", "%DATE%", "2026-12-11", "-c", Csv("tbl_Parts.csv", "a►b"), csv);

        Assert.Contains("Не найдена таблица Parts в текущем документе.", printed);
        var body = Body(Output);
        Assert.Contains("Date: 2026-12-11", body.InnerText);
        // Skip(1) drops the header row; each remaining row, re-joined with ►, must equal its CSV
        // line.
        var rows = body.Descendants<W.TableRow>().Skip(1).Select(r => r.Elements<W.TableCell>().ToList()).ToList();
        Assert.Equal(lines, rows.Select(cells => string.Join("►", cells.Select(c => c.InnerText))));
        // New rows must keep the template row's run formatting: bold in the first cell and not in
        // the other two.
        Assert.All(rows, cells => Assert.Equal(new[] { true, false, false }, cells.Select(c => c.Descendants<W.Bold>().Any())));
        // Without -d the CSV stays, and output goes to -f, so the template must be unchanged byte
        // for byte.
        Assert.True(File.Exists(csv));
        Assert.Equal(template, File.ReadAllBytes(Template));
    }

    [Fact]
    public void EndsWithoutDocumentOnMissingArgumentsOrTemplate()
    {
        var missing = Path.Combine(dir, "missing.docx");
        var notDocx = Csv("template.doc", "text");

        // Without -f nothing is printed.
        Assert.Equal("", Run("-t", Template));
        Assert.Contains("Отсутствует файл шаблона: " + missing, Run("-t", missing, "-f", Output));
        Assert.Contains("Неверный формат (.doc) файла шаблона: " + notDocx, Run("-t", notDocx, "-f", Output));
        Assert.False(File.Exists(Output));
    }

    [Fact]
    public void DeletesCsvOnceReadWithD()
    {
        var csv = Csv("tbl_Items.csv", "a►b►c");

        Run("-t", Template, "-f", Output, "-d", "-c", csv);

        Assert.False(File.Exists(csv));
        Assert.Equal("abc", Body(Output).Descendants<W.TableRow>().Last().InnerText);
    }

    [Fact]
    public void MergesMarkedCellsWithM()
    {
        // Row 1 gets cells 1–2 merged because of #<#, and column 0 gets rows 1–2 merged because of
        // #^#; rows[0] is the header.
        var printed = Run("-t", Template, "-f", Output, "-m", "-c", Csv("tbl_Items.csv", "g►a►#<#", "#^#►b►c"));

        Assert.Contains("row[1] MergeCells(1, 2)", printed);
        Assert.Contains("column[0] MergeCellsInColumn(0, 1, 2)", printed);
        var rows = Body(Output).Descendants<W.TableRow>().Select(r => r.Elements<W.TableCell>().ToList()).ToList();
        // After merging, row 1 has two cells: the #<# cell is gone and the cell holding "a" spans
        // two grid columns.
        Assert.Equal(2, rows[1].Count);
        Assert.Equal(2, rows[1][1].TableCellProperties.GridSpan.Val.Value);
        Assert.Equal("a", rows[1][1].InnerText);
        Assert.Equal(W.MergedCellValues.Restart, rows[1][0].TableCellProperties.VerticalMerge.Val.Value);
        Assert.Equal(W.MergedCellValues.Continue, rows[2][0].TableCellProperties.VerticalMerge.Val.Value);
    }

    [Fact]
    public void ShowsErrorInMessageBox()
    {
        // Saving into a folder that doesn't exist fails; the error goes to standard error, where
        // the MessageBox stub writes, and no file is left.
        var output = Path.Combine(dir, "missing", "out.docx");

        Run("-t", Template, "-f", output);

        Assert.Contains("DirectoryNotFoundException", errors.ToString());
        Assert.False(File.Exists(output));
    }
}

public class EPPlusObjectTests
{
    [Fact]
    public void ReadsFirstSheetRowsUntilEmptyColumnA()
    {
        var rows = new EPPlusObject().ReadXlsx(Examples.Path("002_part/example/sample.xlsx"));

        // Four rows keyed 1 to 4, row 2 with cells keyed 1 to 4, and an empty cell read as an
        // empty string.
        Assert.Equal(new[] { 1, 2, 3, 4 }, rows.Keys.Cast<int>().OrderBy(k => k));
        Assert.Equal(new[] { 1, 2, 3, 4 }, ((Hashtable)rows[2]).Keys.Cast<int>().OrderBy(k => k));
        Assert.Equal("Tag", ((Hashtable)rows[1])[1]);
        Assert.Equal("P-102", ((Hashtable)rows[3])[1]);
        Assert.Equal("", ((Hashtable)rows[3])[3]);
    }
}
