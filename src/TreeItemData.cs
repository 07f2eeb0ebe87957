/*
 * Holds the data for one tree node. TreeItemData carries the display name and image index, and
 * TreeItemTagData carries the start and end lines and whether the item is a region; RegionTree
 * stores the latter in each node's Tag and compares it when placing nodes.
 */
namespace RegionsAddIn
{
    /// <summary>
    /// Summary description for TreeItemData.
    /// </summary>
    public class TreeItemData
    {
        private string _name = null;
        private TreeItemTagData _tagData = null;
        /// <summary>
        /// Element kinds without an image of their own keep this default of 0.
        /// </summary>
        private int _imageIndex = 0;

        #region Accessors

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public TreeItemTagData TagData
        {
            get { return _tagData; }
            set { _tagData = value; }
        }

        public int ImageIndex
        {
            get { return _imageIndex; }
            set { _imageIndex = value; }
        }

        #endregion

        public TreeItemData(string name, TreeItemTagData tagData)
        {
            _name = name;
            _tagData = tagData;
        }
    }

    public class TreeItemTagData
    {
        private int _startLine;
        /// <summary>
        /// In GetRegions, 0 marks a region whose end has not been found yet.
        /// </summary>
        private int _endLine;
        private bool _isRegion;

        #region Accessors

        public int StartLine
        {
            get { return _startLine; }
            set { _startLine = value; }
        }

        public int EndLine
        {
            get { return _endLine; }
            set { _endLine = value; }
        }

        public bool IsRegion
        {
            get { return _isRegion; }
            set { _isRegion = value; }
        }

        #endregion

        public TreeItemTagData(int startLine, int endLine, bool isRegion)
        {
            _startLine = startLine;
            _endLine = endLine;
            _isRegion = isRegion;
        }
    }
}
