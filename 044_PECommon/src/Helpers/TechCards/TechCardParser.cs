/*
 * Holds a parsed card as a tree: a document has chapters, a chapter has an ordered list of blocks,
 * and a table block has rows of cells. Images hang on image blocks or on cells. CardLines walks
 * this tree for search and takes the chapter number and title, the text of non-image blocks, and
 * the text of cells not marked as merged.
 */
using System;
using System.Collections.Generic;

namespace PECommon.Helpers.TechCards
{
    // The text of a technological card: chapters of paragraphs, tables and
    // images.
    public class TechCardDocument
    {
        public TechCardDocument()
        {
            Chapters = new List<TechChapter>();
        }

        public TechCardInfo Card { get; set; }
        public string Source { get; set; }
        public List<TechChapter> Chapters { get; private set; }
    }

    public class TechChapter
    {
        public TechChapter()
        {
            Blocks = new List<TechBlock>();
        }

        public string Number { get; set; }
        public string Title { get; set; }
        public List<TechBlock> Blocks { get; private set; }
    }

    public class TechBlock
    {
        public TechBlock()
        {
            // Rows is created for every block, so code can iterate it without first checking Kind.
            Rows = new List<TechTableRow>();
        }

        public TechBlockKind Kind { get; set; }
        public string Text { get; set; }
        public int Level { get; set; }
        public TechImage Image { get; set; }
        public List<TechTableRow> Rows { get; private set; }
    }

    public class TechTableRow
    {
        public TechTableRow()
        {
            Cells = new List<TechTableCell>();
        }

        public bool IsHeader { get; set; }
        public List<TechTableCell> Cells { get; private set; }
    }

    public class TechTableCell
    {
        public TechTableCell()
        {
            Images = new List<TechImage>();
        }

        public string Text { get; set; }
        public int Span { get; set; }
        public bool IsMerged { get; set; }
        public List<TechImage> Images { get; private set; }
    }

    public class TechImage
    {
        public string ContentType { get; set; }
        public byte[] Data { get; set; }
    }
}
