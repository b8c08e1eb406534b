namespace ZalraNia.Services.Workspace.Contracts
{
    /// <summary>
    /// A position in a document as the client sends it: zero based line and character.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// Counted from zero, as in the language server protocol.
        /// </summary>
        public int Line { get; set; }

        public int Character { get; set; }
    }

    public class TextPositionStartAtZero : Position
    {
        public TextPositionStartAtZero(int line, int character)
        {
            Line = line;
            Character = character;
        }
    }

    /// <summary>
    /// A range in a document: from Start up to (not including) End.
    /// </summary>
    public class Range
    {
        public Position Start { get; set; }

        /// <summary>
        /// End is exclusive: Start equal to End is an empty range.
        /// </summary>
        public Position End { get; set; }
    }

    public class TextRangeStartAtZero : Range
    {
        public TextRangeStartAtZero(Position start, Position end)
        {
            Start = start;
            End = end;
        }
    }

    public class Location
    {
        public string Uri { get; set; }

        public Range Range { get; set; }
    }

    /// <summary>
    /// A position with line and column counted from one, as in SQL*Plus.
    /// </summary>
    public class FilePositionStartAtOne
    {
        public FilePositionStartAtOne(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }

        public int Column { get; private set; }

        /// <summary>
        /// Equals and GetHashCode use the same two fields, so equal positions always hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FilePositionStartAtOne other && other.Line == Line && other.Column == Column;
        }

        public override int GetHashCode()
        {
            // Example: (2, 5) gives 67. Different positions can share a hash, e.g. (1, 31) and (2,
            // 0) both give 62.
            return Line * 31 + Column;
        }
    }

    public class FileRangeStartAtOne
    {
        /// <summary>
        /// The order of start and end is not checked here; reading a reversed range yields an empty
        /// string.
        /// </summary>
        public FileRangeStartAtOne(FilePositionStartAtOne start, FilePositionStartAtOne end)
        {
            Start = start;
            End = end;
        }

        public FilePositionStartAtOne Start { get; private set; }

        public FilePositionStartAtOne End { get; private set; }
    }
}
