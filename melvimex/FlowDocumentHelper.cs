/*
 * Converts FlowDocuments to and from XAML text and turns their blocks into glyph outlines for
 * drawing. GetFormattedTextGeometrySet uses Format to turn each block into one FormattedText
 * wrapped to the usable line length. It stacks the blocks one after another and places the stack
 * inside the margins with one shared transform, rotated for vertical text. Format flattens a
 * block's runs into a string, turns LineBreak elements into newlines, and reapplies each run's
 * typeface and size over its character range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace melvimex {
    /// <summary>
    /// FlowDocument の保存形式 (XAML) と、ブロックごとに並べた文字のジオメトリ
    /// </summary>
    public static class FlowDocumentHelper
    {
        public sealed class DrawFormattedTextGeometryInfo
        {
            public Geometry geometry;
        }

        public static FlowDocument ParseXamlReaderFormat(string xaml)
        {
            // Throws InvalidCastException when the root of the XAML is not a FlowDocument.
            return (FlowDocument)XamlReader.Parse(xaml);
        }

        public static string ConvertXamlWriterFormat(FlowDocument document)
        {
            return XamlWriter.Save(document);
        }

        /// <summary>ブロックごとの XAML</summary>
        public static List<string> ConvertXamlWriterFormats(FlowDocument document)
        {
            return document.Blocks.Select(block => XamlWriter.Save(block)).ToList();
        }

        public static string GetText(FlowDocument document)
        {
            return new TextRange(document.ContentStart, document.ContentEnd).Text;
        }

        /// <summary>
        /// ブロックごとの文字のジオメトリ。余白の内側に、横書きは上から下へ行を並べ、
        /// 縦書きは行を 90 度回して右から左へ並べる
        /// </summary>
        public static List<DrawFormattedTextGeometryInfo> GetFormattedTextGeometrySet(List<Block> blocks, CultureInfo culture,
            double width, double height, Thickness safe, bool vertical)
        {
            // In vertical mode lines run down the page, so their length comes from the height. For
            // example, width 1920, height 1080 and margins of 60 give 1800 horizontally and 960
            // vertically.
            double lineLength = vertical ? height - safe.Top - safe.Bottom : width - safe.Left - safe.Right;
            List<FormattedText> texts = blocks.Select(block => Format(block, culture, lineLength)).ToList();
            // total is the stacked height of all blocks; in vertical mode it becomes the width of
            // the band of columns.
            double total = texts.Sum(text => text.Height);
            // The matrix maps (x, y) to (safe.Left + total − y, safe.Top + x). Text lines run
            // downward, and the first block sits at x = safe.Left + total. Later blocks move left,
            // and the last one ends at safe.Left.
            Transform transform = vertical
                ? (Transform)new MatrixTransform(0, 1, -1, 0, safe.Left + total, safe.Top)
                : new TranslateTransform(safe.Left, safe.Top);

            List<DrawFormattedTextGeometryInfo> result = new List<DrawFormattedTextGeometryInfo>();
            double offset = 0;
            foreach (FormattedText text in texts)
            {
                // Each block is laid out at its running offset, so blocks follow each other
                // without overlap; all the geometries share the one transform.
                Geometry geometry = text.BuildGeometry(new Point(0, offset)).Clone();
                geometry.Transform = transform;
                result.Add(new DrawFormattedTextGeometryInfo { geometry = geometry });
                offset += text.Height;
            }
            return result;
        }

        // ブロックの文字を、ランごとの書体と大きさで一行の長さ lineLength に折り返して並べる
        private static FormattedText Format(Block block, CultureInfo culture, double lineLength)
        {
            StringBuilder sb = new StringBuilder();
            List<Tuple<int, int, TextElement>> runs = new List<Tuple<int, int, TextElement>>();
            // Walks symbols forward. Text positions add their run's string and element, and the
            // only element starts that add a character are LineBreaks, so the recorded start
            // indexes line up with sb.
            for (TextPointer p = block.ContentStart; p.CompareTo(block.ContentEnd) < 0; p = p.GetNextContextPosition(LogicalDirection.Forward))
            {
                TextPointerContext context = p.GetPointerContext(LogicalDirection.Forward);
                if (context == TextPointerContext.Text)
                {
                    string s = p.GetTextInRun(LogicalDirection.Forward);
                    // Stores the start index, the length and the parent element; for example, runs
                    // "ab" then "cde" give (0, 2) and (2, 3).
                    runs.Add(Tuple.Create(sb.Length, s.Length, (TextElement)p.Parent));
                    sb.Append(s);
                }
                else if (context == TextPointerContext.ElementStart && p.GetAdjacentElement(LogicalDirection.Forward) is LineBreak)
                {
                    sb.Append('\n');
                }
            }

            FormattedText text = new FormattedText(sb.ToString(), culture, FlowDirection.LeftToRight,
                new Typeface(block.FontFamily, block.FontStyle, block.FontWeight, block.FontStretch), block.FontSize, block.Foreground, 1.0);
            text.MaxTextWidth = lineLength;
            text.TextAlignment = block.TextAlignment;
            // NaN is WPF's unset value for LineHeight, so the formatter's own line spacing is kept
            // unless the block sets one.
            if (!double.IsNaN(block.LineHeight)) text.LineHeight = block.LineHeight;
            foreach (Tuple<int, int, TextElement> run in runs)
            {
                TextElement e = run.Item3;
                // Each run overrides the block-wide typeface and size over its own range; the
                // brush stays the block's Foreground.
                text.SetFontTypeface(new Typeface(e.FontFamily, e.FontStyle, e.FontWeight, e.FontStretch), run.Item1, run.Item2);
                text.SetFontSize(e.FontSize, run.Item1, run.Item2);
            }
            return text;
        }
    }
}
