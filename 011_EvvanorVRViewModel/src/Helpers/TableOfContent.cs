/*
 * Holds table-of-contents entries in the order they are added, each with a name, page number and
 * level.
 */
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.Helpers
{
    public class TableOfContent
    {
        private List<TableOfContentElement> elements = new List<TableOfContentElement>();
        /// <summary>
        /// The setter replaces the whole list, so entries added earlier through Add go with the old
        /// list.
        /// </summary>
        public List<TableOfContentElement> Elements
        {
            get { return elements; }
            set { elements = value; }
        }
        public void Add(string name, int pageNr, TOCLevels level)
        {
            TableOfContentElement element = new TableOfContentElement(name, pageNr, level);
            Elements.Add(element);
        }
    }

    public class TableOfContentElement
    {
        public TableOfContentElement(string name, int pageNr, TOCLevels level)
        {
            Name = name;
            PageNr = pageNr;
            Level = level;
        }

        public string Name { get; }
        public int PageNr { get; }
        public TOCLevels Level { get; }

        /// <summary>
        /// At most one of these flags is true, the one matching Level, and none can change because
        /// Level is set only in the constructor.
        /// </summary>
        public bool IsLevel1 => Level == TOCLevels.First;
        public bool IsLevel2 => Level == TOCLevels.Second;
        public bool IsLevel3 => Level == TOCLevels.Third;
    }
}
