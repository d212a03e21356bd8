// This project's replacement of the DocX library (Xceed.Words.NET), written on DocumentFormat.OpenXml
// with only the members that CsvToDocxTable calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class DocX : IDisposable
    {
        readonly WordprocessingDocument package;
        readonly W.Body body;

        DocX(Stream stream)
        {
            package = WordprocessingDocument.Open(stream, true);
            body = package.MainDocumentPart.Document.Body;
        }

        public static DocX Load(string path)
        {
            var stream = new MemoryStream();
            using (var file = File.OpenRead(path)) { file.CopyTo(stream); }
            return new DocX(stream);
        }

        public List<Table> Tables
        {
            get { return body.Descendants<W.Table>().Select(t => new Table(t)).ToList(); }
        }

        public void ReplaceText(string searchValue, string newValue)
        {
            // Each w:t element is searched on its own here, so a search value split across runs
            // stays unreplaced; Xceed's ReplaceText matches text across runs.
            foreach (var text in body.Descendants<W.Text>()) { text.Text = text.Text.Replace(searchValue, newValue); }
        }

        public void SaveAs(string path)
        {
            package.Clone(path).Dispose();
        }

        public void Dispose()
        {
            package.Dispose();
        }
    }

    public class Table
    {
        readonly W.Table xml;

        internal Table(W.Table xml) { this.xml = xml; }

        public string TableCaption
        {
            get { return xml.GetFirstChild<W.TableProperties>()?.GetFirstChild<W.TableCaption>()?.Val?.Value; }
        }

        public List<Row> Rows
        {
            get { return xml.Elements<W.TableRow>().Select(r => new Row(r)).ToList(); }
        }

        public int RowCount { get { return Rows.Count; } }

        public Row InsertRow(Row row, bool keepFormatting)
        {
            var copy = (W.TableRow)row.xml.CloneNode(true);
            if (!keepFormatting) { foreach (var properties in copy.Descendants<W.RunProperties>().ToList()) { properties.Remove(); } }
            xml.AppendChild(copy);
            return new Row(copy);
        }

        public void MergeCellsInColumn(int columnIndex, int startRow, int endRow)
        {
            var rows = Rows;
            for (int r = startRow; r <= endRow; r++)
            {
                var merge = r == startRow ? W.MergedCellValues.Restart : W.MergedCellValues.Continue;
                rows[r].Cells[columnIndex].Properties.VerticalMerge = new W.VerticalMerge { Val = merge };
            }
        }
    }

    public class Row
    {
        internal readonly W.TableRow xml;

        internal Row(W.TableRow xml) { this.xml = xml; }

        public List<Cell> Cells
        {
            get { return xml.Elements<W.TableCell>().Select(c => new Cell(c)).ToList(); }
        }

        public int ColumnCount { get { return Cells.Sum(c => c.GridSpan); } }

        public void Remove() { xml.Remove(); }

        public void MergeCells(int startIndex, int endIndex)
        {
            var cells = Cells;
            var start = cells[startIndex];
            for (int i = startIndex + 1; i <= endIndex; i++)
            {
                start.Properties.GridSpan = new W.GridSpan { Val = start.GridSpan + cells[i].GridSpan };
                foreach (var paragraph in cells[i].xml.Elements<W.Paragraph>().ToList())
                {
                    paragraph.Remove();
                    start.xml.AppendChild(paragraph);
                }
                cells[i].xml.Remove();
            }
        }
    }

    public class Cell
    {
        internal readonly W.TableCell xml;

        internal Cell(W.TableCell xml) { this.xml = xml; }

        public List<Paragraph> Paragraphs
        {
            get { return xml.Elements<W.Paragraph>().Select(p => new Paragraph(p)).ToList(); }
        }

        internal W.TableCellProperties Properties
        {
            get { return xml.TableCellProperties ?? (xml.TableCellProperties = new W.TableCellProperties()); }
        }

        internal int GridSpan { get { return xml.TableCellProperties?.GridSpan?.Val?.Value ?? 1; } }
    }

    public class Paragraph
    {
        readonly W.Paragraph xml;

        internal Paragraph(W.Paragraph xml) { this.xml = xml; }

        public string Text { get { return xml.InnerText; } }

        public List<FormattedText> MagicText
        {
            // Each FormattedText gets only the run's formatting and no text here, unlike Xceed's
            // MagicText, which also gives each run's text.
            get { return xml.Elements<W.Run>().Select(r => new FormattedText { formatting = new Formatting(r.RunProperties) }).ToList(); }
        }

        // A table cell keeps one paragraph: its only one is emptied instead of taken out.
        public void Remove(bool trackChanges)
        {
            // trackChanges is ignored here, so the paragraph is always deleted outright; Xceed
            // records a tracked deletion when it is true.
            if (xml.Parent is W.TableCell && xml.Parent.Elements<W.Paragraph>().Count() == 1)
            {
                foreach (var child in xml.ChildElements.Where(c => !(c is W.ParagraphProperties)).ToList()) { child.Remove(); }
            }
            else
            {
                xml.Remove();
            }
        }

        public Paragraph Append(string text)
        {
            return Append(text, null);
        }

        public Paragraph Append(string text, Formatting formatting)
        {
            var run = new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve });
            if (formatting?.properties != null) { run.PrependChild(formatting.properties.CloneNode(true)); }
            xml.AppendChild(run);
            return this;
        }
    }

    public class FormattedText
    {
        public Formatting formatting;
    }

    public class Formatting
    {
        internal readonly W.RunProperties properties;

        internal Formatting(W.RunProperties properties) { this.properties = properties; }
    }
}
