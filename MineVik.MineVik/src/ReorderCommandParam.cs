/*
 * Immutable carrier for a reorder: the source and destination rows and sections, set once in the
 * constructor.
 */
namespace MineVik.MineVik
{
    public class ReorderCommandParam
    {
        private readonly int sourceRow;
        private readonly int sourceSection;
        private readonly int destinationRow;
        private readonly int destinationSection;

        /// <summary>
        /// No range or sign checks are made, so callers must pass indexes that are valid for their
        /// list and sections.
        /// </summary>
        public ReorderCommandParam (int sourceRow, int sourceSection, int destinationRow, int destinationSection)
        {
            this.sourceRow = sourceRow;
            this.sourceSection = sourceSection;
            this.destinationRow = destinationRow;
            this.destinationSection = destinationSection;
        }

        public int SourceRow { get { return sourceRow; } }

        public int SourceSection { get { return sourceSection; } }

        public int DestinationRow { get { return destinationRow; } }

        public int DestinationSection { get { return destinationSection; } }
    }
}
