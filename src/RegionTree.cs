/*
 * Builds a tree of a document's region blocks, each placed under the namespaces, types and members
 * whose line span encloses it, and inserts text just before a region's end line. BuildTree stores
 * the document and asks GetRegions to scan the text and pair region starts with ends.
 * FindRegionParentCodeElements then collects the enclosing code elements outermost first, and
 * AddNodeToRegionTree places each item under the deepest node that strictly encloses its lines.
 * Every node carries its TreeItemTagData in Tag, and exact duplicates are dropped by throwing
 * TreeNodeExistsException. BuildTree must run before GetRegions or AddTextToRegion, which read the
 * stored document, and UserPreferences must be set before AddTextToRegion.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace RegionsAddIn
{
    #region Exceptions

    /// <summary>
    /// Thrown by FindParentForNode when a node with the same start and end lines, or the same tag
    /// object, is already in the tree; AddNodeToRegionTree catches it and skips the insert, so a
    /// shared parent element appears only once.
    /// </summary>
    public class TreeNodeExistsException : Exception
    {
        public TreeNodeExistsException() : base()
        {
        }
    }

    #endregion

    /// <summary>
    /// Hosts a TreeView that it rebuilds from the current document, and re-raises that view's
    /// events as its own.
    /// </summary>
    public class RegionTree : System.Windows.Forms.UserControl
    {
        #region Private vars

        private System.Windows.Forms.ImageList imageList;
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TreeView _treeView;
        private EnvDTE._DTE _applicationObject = null;
        /// <summary>
        /// Set by BuildTree and read by GetRegions and AddTextToRegion; it is null until BuildTree
        /// has run.
        /// </summary>
        private EnvDTE.Document _document = null;
        /// <summary>
        /// Only written through UserPreferences; AddTextToRegion reads LinesBeforeText and
        /// LinesAfterText from it, so it must be set before that call.
        /// </summary>
        private UserPreferences _userPreferences = null;

        #endregion

        #region Accessors

        ///<summary>
        ///This is the actual windows form control
        ///</summary>
        public TreeView TreeView
        {
            get { return _treeView; }
        }

        ///<summary>
        ///This is the document we are currently parsing
        ///</summary>
        public EnvDTE.Document Document
        {
            get { return _document; }
        }

        ///<summary>
        ///This is who we're talking to...
        ///</summary>
        public EnvDTE._DTE ApplicationObject
        {
            get { return _applicationObject; }
            set { _applicationObject = value; }
        }

        ///<summary>
        ///References the currently selected node in the tree
        ///</summary>
        public TreeNode SelectedNode
        {
            // Null when nothing is selected; BuildTree selects the first node whenever the rebuilt
            // tree is not empty.
            get { return _treeView.SelectedNode; }
        }

        ///<summary>
        ///User settings are kept in this object
        ///</summary>
        public UserPreferences UserPreferences
        {   
            set { _userPreferences = value; }
        }

        #endregion

        #region TreeView Event Forwarding

        public event System.Windows.Forms.TreeViewEventHandler TreeAfterSelect;
        /// <summary>
        /// Each On method passes the inner view's sender and arguments straight to subscribers; the
        /// null check skips the call when nobody has subscribed.
        /// </summary>
        protected virtual void OnTreeAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (TreeAfterSelect != null)
                TreeAfterSelect(sender, e);
        }

        public event System.EventHandler TreeDoubleClick;
        protected virtual void OnTreeDoubleClick(object sender, EventArgs e)
        {
            if (TreeDoubleClick != null)
                TreeDoubleClick(sender, e);
        }

        public event System.Windows.Forms.DragEventHandler TreeDragEnter;
        protected virtual void OnTreeDragEnter(object sender, DragEventArgs e)
        {
            if (TreeDragEnter != null)
                TreeDragEnter(sender, e);
        }

        public event System.Windows.Forms.DragEventHandler TreeDragOver;
        protected virtual void OnTreeDragOver(object sender, DragEventArgs e)
        {
            if (TreeDragOver != null)
                TreeDragOver(sender, e);
        }

        public event System.Windows.Forms.DragEventHandler TreeDragDrop;
        protected virtual void OnTreeDragDrop(object sender, DragEventArgs e)
        {
            if (TreeDragDrop != null)
                TreeDragDrop(sender, e);
        }

        #endregion

        #region Setup

        public RegionTree()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) 
        {
            // components owns the image list, so it is disposed only on an explicit Dispose and
            // not from a finalizer.
            if(disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent() 
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RegionTree));
            this._treeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // _treeView
            // 
            this._treeView.AllowDrop = true;
            this._treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._treeView.HideSelection = false;
            this._treeView.ImageList = this.imageList;
            this._treeView.Location = new System.Drawing.Point(0, 0);
            this._treeView.Name = "_treeView";
            this._treeView.Size = new System.Drawing.Size(150, 150);
            this._treeView.TabIndex = 0;
            this._treeView.DragOver += new System.Windows.Forms.DragEventHandler(this._treeView_DragOver);
            this._treeView.DoubleClick += new System.EventHandler(this._treeView_DoubleClick);
            this._treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._treeView_AfterSelect);
            this._treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this._treeView_DragEnter);
            this._treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this._treeView_DragDrop);
            // 
            // imageList
            // 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // RegionTree
            // 
            this.Controls.Add(this._treeView);
            this.Name = "RegionTree";
            this.ResumeLayout(false);
        }
        #endregion
        #endregion

        #region Public Methods

        ///<summary>
        ///Clears the local region tree.
        ///</summary>
        public void Clear()
        {   
            // The stored document is kept, so AddTextToRegion still works on the last built
            // document.
            _treeView.Nodes.Clear();
        }

        /// <summary>
        /// Parse the given document and build an updated version of the tree.
        /// </summary>
        /// <param name="document">The document to parse</param>
        public void BuildTree(EnvDTE.Document document)
        {
            // The document is stored before the null check, so a null document also clears what
            // GetRegions and AddTextToRegion use, while the current nodes stay on screen.
            _document = document;
            if(_document == null)
                return;

            // BeginUpdate holds off repainting until EndUpdate while the nodes are cleared and
            // rebuilt.
            _treeView.BeginUpdate();
            _treeView.Nodes.Clear();

            ArrayList codeElementList = new ArrayList();
            // Regions come back in document order, so an outer region is added before the regions
            // nested in it and can act as their parent.
            ArrayList docRegions = GetRegions();
            
            // Only the top-level elements of the file's code model are taken here;
            // FindRegionParentCodeElements walks down from them.
            EnvDTE.FileCodeModel fileCodeModel = _document.ProjectItem.FileCodeModel;
            EnvDTE.CodeElements codeElements = fileCodeModel.CodeElements;

            foreach(TreeItemData docRegion in docRegions)
            {
                bool grayText = false;
                EnvDTE.TextSelection sel = (document.Selection) as EnvDTE.TextSelection;
                EnvDTE.EditPoint topPoint = sel.TopPoint.CreateEditPoint();
                EnvDTE.EditPoint bottomPoint = sel.BottomPoint.CreateEditPoint();

                if ((topPoint.Line <= docRegion.TagData.StartLine) &&
                    (bottomPoint.Line >= docRegion.TagData.EndLine))
                {
                    grayText = true;
                }

                codeElementList.Clear();
                foreach(EnvDTE.CodeElement codeElement in codeElements)
                {
                    FindRegionParentCodeElements(codeElement, ref codeElementList, docRegion);
                }            
                        
                // add any code elements
                foreach(TreeItemData codeRegion in codeElementList)
                {
                    // Enclosing elements are added outermost first and always grayed; one already
                    // added for an earlier region is skipped by AddNodeToRegionTree, so a class
                    // holding three regions appears once.
                    AddNodeToRegionTree(_treeView, codeRegion, true);
                }
                
                // add the region
                AddNodeToRegionTree(_treeView, docRegion, grayText);
            }

            // Every branch is expanded, so nested regions show without clicking.
            _treeView.ExpandAll();

            // Setting SelectedNode raises AfterSelect, which reaches the host through
            // TreeAfterSelect.
            if (_treeView.Nodes.Count > 0)
                _treeView.SelectedNode = _treeView.Nodes[0];

            _treeView.EndUpdate();
        }

        /// <summary>
        /// Searches for the correct parent node in the given node recursively.
        /// Eg. startNode, A, B, C.
        /// If you wish to put something into C, then start with the 
        /// startNode and it will look in it's direct children for a
        /// match. Each time it finds a potential parent node it makes 
        /// sure that the node lines are less or greater than the child
        /// node... eg startLine < childStartLine and endLine > childEndLine
        /// </summary>
        /// <param name="startNode">The node to start serching</param>
        /// <param name="itemData">The item we are trying find the parent of</param>
        /// <returns>The parent node, or null if startNode cannot hold the item</returns>
        private TreeNode FindParentForNode(TreeNode startNode, TreeItemData itemData) 
        {
            // Tag must hold a TreeItemTagData, as every node added by AddNodeToRegionTree does.
            TreeItemTagData currentTagData = (TreeItemTagData)startNode.Tag;

            // Equal start and end lines mean the item is already present, so the whole search is
            // ended by the exception instead of adding a duplicate.
            if ((currentTagData.StartLine == itemData.TagData.StartLine) &&
                (currentTagData.EndLine == itemData.TagData.EndLine))
            {
                // found a node that exists in exactly the place we're trying to put a new node
                throw new TreeNodeExistsException();
            }

            if ((currentTagData.StartLine >= itemData.TagData.StartLine) ||
                (currentTagData.EndLine <= itemData.TagData.EndLine))
            {
                // this node is no good as a parent
                return null;
            }

            TreeNode parentNode;
            foreach(TreeNode node in startNode.Nodes)
            {
                try
                {
                    parentNode = FindParentForNode(node, itemData);
                    if (parentNode != null)
                    {
                        return parentNode;
                    }
                }
                catch(TreeNodeExistsException exist)
                {
                    // Rethrowing carries the duplicate signal up through every level to
                    // AddNodeToRegionTree.
                    throw exist;
                }
            }
            
            // this object could be the last object after the object we 
            // are about to delete... so lets check
            if (currentTagData == itemData.TagData)
            {
                // The comparison is by reference, so it only fires when this node was built from
                // the very same tag object as the item.
                throw new TreeNodeExistsException();
            }

            // No child holds the item, so this node is the deepest one that encloses it.
            return startNode;
        }
        
        /// <summary>
        ///  Adds a treenode to the tree at the correct point
        /// </summary>
        /// <param name="tree">The tree we are modifying</param>
        /// <param name="itemData">The tagdata for the node</param>
        /// <param name="grayText">The grayText param is used to when we wish to keep a node/branch/etc that doesnt match the users pattern search (used by codeelements)</param>
        private void AddNodeToRegionTree(TreeView tree, TreeItemData itemData, bool grayText)
        {            
            TreeNode parentNode = null;
            // Only the first top-level node that encloses the item is used; if none does,
            // parentNode stays null and the item becomes a root node.
            foreach(TreeNode node in tree.Nodes)
            {
                try
                {
                    // returns no parent if this is a top level node...
                    parentNode = FindParentForNode(node, itemData);
                    if (parentNode != null)
                    {
                        break;
                    }
                }
                catch(TreeNodeExistsException)
                {
                    // A node with the same lines already exists, so nothing is added.
                    return;
                }
            }

            TreeNode newNode = new TreeNode(itemData.Name);
            // The node holds the item's own TreeItemTagData object, which the reference check in
            // FindParentForNode depends on.
            newNode.Tag = itemData.TagData;
            newNode.ImageIndex = itemData.ImageIndex;
            // The same image is used whether or not the node is selected, so the icon does not
            // change on selection.
            newNode.SelectedImageIndex = itemData.ImageIndex;

            if (grayText == true)
                newNode.ForeColor = System.Drawing.SystemColors.GrayText;

            if (parentNode == null)
            {
                tree.Nodes.Add(newNode);
            }
            else
            {
                parentNode.Nodes.Add(newNode);
            }
        }

        /// <summary>
        /// This is a recursive function. It searches for all codeelements that 
        /// surround the given region.
        /// </summary>
        /// <param name="element">The element to search</param>
        /// <param name="codeElements">ref param that contains the hierarchical list of code elements that surround the given region</param>
        /// <param name="region">The region we are interested in finding the parents for</param>
        private void FindRegionParentCodeElements(EnvDTE.CodeElement element, ref ArrayList codeElements, TreeItemData region)
        {
            if (element.StartPoint.Line > region.TagData.StartLine || element.EndPoint.Line < region.TagData.EndLine)
            {
                return;
            }

            // If we get here, then it is worth searching the tree...

            TreeItemData newData = new TreeItemData(element.Name, new TreeItemTagData(element.StartPoint.Line, element.EndPoint.Line, false));
            // The indexes point into imageList; GetRegions gives regions index 8.
            switch(element.Kind)
            {
                case EnvDTE.vsCMElement.vsCMElementNamespace:
                    newData.ImageIndex = 0;
                    break;

                case EnvDTE.vsCMElement.vsCMElementClass:
                    newData.ImageIndex = 1;
                    break;

                case EnvDTE.vsCMElement.vsCMElementStruct:
                    newData.ImageIndex = 2;
                    break;
                
                case EnvDTE.vsCMElement.vsCMElementEnum:
                    newData.ImageIndex = 3;
                    break;

                case EnvDTE.vsCMElement.vsCMElementFunction:
                    newData.ImageIndex = 4;
                    break;
                
                case EnvDTE.vsCMElement.vsCMElementProperty:
                    newData.ImageIndex = 5;
                    break;

                case EnvDTE.vsCMElement.vsCMElementInterface:
                    newData.ImageIndex = 6;
                    break;
                
                case EnvDTE.vsCMElement.vsCMElementModule:
                    newData.ImageIndex = 7;
                    break;

                case EnvDTE.vsCMElement.vsCMElementVariable:
                case EnvDTE.vsCMElement.vsCMElementParameter:
                case EnvDTE.vsCMElement.vsCMElementAttribute:
                case EnvDTE.vsCMElement.vsCMElementDelegate:
                    // variables, parameters, attributes and delegates keep the default image
                    break;
            }
            
            // this is the thing we're going to embed the region into...
            codeElements.Add(newData);

            // then figure out how to branch out some more
            switch (element.Kind)
            {
                // The element was added before its members are searched, so the list runs
                // outermost first and each parent is already in the tree when AddNodeToRegionTree
                // places its child. Only namespaces, classes, structs, enums and interfaces are
                // searched further.
                case EnvDTE.vsCMElement.vsCMElementNamespace:
                    EnvDTE.CodeNamespace namespaceElement = element as EnvDTE.CodeNamespace;
                    // The as cast yields null when the element does not expose this interface, and
                    // then its members are not searched.
                    if(namespaceElement != null)
                    {
                        foreach (EnvDTE.CodeElement tempElement in namespaceElement.Members)
                        {
                            FindRegionParentCodeElements(tempElement, ref codeElements, region);
                        }
                    }
                    break;

                case EnvDTE.vsCMElement.vsCMElementClass:
                    EnvDTE.CodeClass classElement = element as EnvDTE.CodeClass;
                    if (classElement != null)
                    {
                        foreach (EnvDTE.CodeElement tempElement in classElement.Members)
                        {
                            FindRegionParentCodeElements(tempElement, ref codeElements, region);
                        }
                    }
                    break;

                case EnvDTE.vsCMElement.vsCMElementStruct:
                    EnvDTE.CodeStruct structElement = element as EnvDTE.CodeStruct;
                    if (structElement != null)
                    {
                        foreach (EnvDTE.CodeElement tempElement in structElement.Members)
                        {
                            FindRegionParentCodeElements(tempElement, ref codeElements, region);
                        }
                    }
                    break;

                case EnvDTE.vsCMElement.vsCMElementEnum:
                    EnvDTE.CodeEnum enumElement = element as EnvDTE.CodeEnum;
                    if (enumElement != null)
                    {
                        foreach (EnvDTE.CodeElement tempElement in enumElement.Members)
                        {
                            FindRegionParentCodeElements(tempElement, ref codeElements, region);
                        }
                    }
                    break;

                case EnvDTE.vsCMElement.vsCMElementInterface:
                    EnvDTE.CodeInterface interfaceElement = element as EnvDTE.CodeInterface;
                    if (interfaceElement != null)
                    {
                        foreach (EnvDTE.CodeElement tempElement in interfaceElement.Members)
                        {
                            FindRegionParentCodeElements(tempElement, ref codeElements, region);
                        }
                    }
                    break;

                // for other element types, dont do on aything on this pass...
                case EnvDTE.vsCMElement.vsCMElementParameter:
                case EnvDTE.vsCMElement.vsCMElementAttribute:
                case EnvDTE.vsCMElement.vsCMElementDelegate:
                    break;

            }
        }

        /// <summary>
        /// Searches the document for all Region tags.
        /// Each line is examined to look for region starts and ends, 
        /// once found then we add it to the list of regions.
        /// </summary>
        /// <returns>An arraylist of 'regions'</returns>
        public ArrayList GetRegions()
        {         
            ArrayList regions = new ArrayList();

            EnvDTE.TextSelection sel = (_document.Selection) as EnvDTE.TextSelection;
            // The text buffer's StartPoint makes the search begin at the top of the file rather
            // than at the caret.
            EnvDTE.TextDocument tDoc = (_document.Object("TextDocument")) as EnvDTE.TextDocument;
            EnvDTE.EditPoint topPoint = tDoc.StartPoint.CreateEditPoint();
            EnvDTE.TextRanges regionRanges = sel.TextRanges;

            // Each successful FindPattern moves topPoint to the end of the match; the loop ends
            // when no further match exists below it.
            while (topPoint.FindPattern("Region", (int)EnvDTE.vsFindOptions.vsFindOptionsMatchInHiddenText, ref topPoint, ref regionRanges))
            {
                // GetLines from Line to Line + 1 returns just the matching line's text.
                string currentLine = topPoint.GetLines(topPoint.Line, topPoint.Line + 1);
                if (RegionParser.IsRegionEnd(currentLine))
                {
                    // walk the list backwards to find the last region that doesnt have an end as this belongs to that region
                    int index = regions.Count - 1;
                    while (index >= 0 && ((TreeItemData)regions[index]).TagData.EndLine != 0)
                    {
                        --index;
                        if (index == -1)
                        {
                            break;
                        }
                    }
                    // An end with no open region before it leaves index at -1 and is ignored.
                    if (index >=0)
                    {
                        TreeItemData itemData = (TreeItemData)regions[index];
                        itemData.TagData.EndLine = topPoint.Line;
                        regions[index] = itemData;
                    }
                }
                else if (RegionParser.IsRegionStart(currentLine))
                {
                    // Keeps at most one region per start line.
                    if (!RegionInList(topPoint.Line, regions))
                    {
                        // EndLine starts at 0 to mark the region as open until its end is found.
                        TreeItemData itemData = new TreeItemData(RegionParser.GetRegionName(currentLine), new TreeItemTagData(topPoint.Line, 0, true));
                        itemData.Name = RegionParser.GetRegionName(currentLine);
                        itemData.ImageIndex = 8;
                        regions.Add(itemData);
                    }
                }
                // Moving to the end of the line makes the next search start on the following line,
                // so a line that holds the word twice is read once.
                topPoint.EndOfLine();
            }

            // remove any unclosed or unopened regions
            for (int i = regions.Count-1; i >= 0; i--)
            {
                // Regions still open at the end of the file are dropped; the loop runs backwards
                // so RemoveAt does not shift entries that have not been checked yet.
                TreeItemData itemData = (TreeItemData)regions[i];
                if (itemData.TagData.StartLine == 0 || itemData.TagData.EndLine == 0)
                {
                    // this is either an unopened #END or an unclosed #REGION
                    regions.RemoveAt(i);
                }
            }

            return regions;
        }

        ///<summary>
        ///This simply determines if the given list contains the 
        ///specific line param.
        ///</summary>
        ///<param name="startLine">The actual line we are wondering about</param>
        ///<param name="regions">The current collection of regions</param>
        ///<returns>bool yes or no</returns>
        private bool RegionInList(int startLine, ArrayList regions)
        {
            // A linear scan over the regions found so far.
            foreach(TreeItemData itemData in regions)
            {
                if (itemData.TagData.StartLine == startLine)
                    return true;
            }
            return false;
        }
        #endregion

        #region Event Handling

        private void _treeView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // These handlers pass the inner TreeView as sender, so subscribers receive it rather
            // than this control.
            OnTreeDragEnter(sender, e);
        }

        private void _treeView_DragOver(object sender, DragEventArgs e)
        {
            OnTreeDragOver(sender, e);
        }

        private void _treeView_DragDrop(object sender, DragEventArgs e)
        {
            OnTreeDragDrop(sender, e);
        }

        private void _treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            OnTreeAfterSelect(sender, e);
        }

        private void _treeView_DoubleClick(object sender, EventArgs e)
        {
            OnTreeDoubleClick(sender, e);
        }

        #endregion

        #region Public Methods

        public void SelectNode(string path)
        {
        }

        public void SelectNode(string path, TreeNodeCollection nodes)
        {
            // Only the first node that path lies under (path starts with its FullPath and the
            // tree's PathSeparator) is followed, and the search stops there even if nothing below
            // it matches.
            foreach(TreeNode node in nodes)
            {
                if (node.FullPath == path)
                {
                    // Setting SelectedNode raises AfterSelect, which is forwarded through
                    // TreeAfterSelect.
                    _treeView.SelectedNode = node;
                    return;
                }
                else if (path.StartsWith(node.FullPath + _treeView.PathSeparator))
                {
                    SelectNode(path, node.Nodes);
                    return;
                }
            }
        }

        public void AddTextToRegion(TreeItemTagData region, string text, int offset)
        {
            // Uses the document stored by BuildTree, so the region's line numbers must come from
            // that same document.
            EnvDTE.TextDocument tDoc = (_document.Object("TextDocument")) as EnvDTE.TextDocument;

            // Is the text ready to paste...
            bool addCrLfs = (text.EndsWith("\r\n") == false);
            EnvDTE.EditPoint topPoint = tDoc.StartPoint.CreateEditPoint();
            // Column 1 of line EndLine + offset; with offset 0 this is the start of the region's
            // end line, so the text goes just before it, inside the region.
            topPoint.MoveToLineAndOffset(region.EndLine + offset, 1);

            // Check LinesBeforeText
            int toScroll = 0;
            EnvDTE.EditPoint moveLocation = topPoint.CreateEditPoint();
            // Finds how many of the wanted blank lines above the insert point are missing: with 2
            // wanted, code right above gives toScroll 2, one blank line and then code gives 1, and
            // two blank lines give 0.
            for (int x = 0; x < _userPreferences.LinesBeforeText; x++)
            {
                moveLocation.LineUp(1);
                if (moveLocation.GetLines(moveLocation.Line, moveLocation.Line + 1).Trim().Length != 0)
                {
                    toScroll = _userPreferences.LinesBeforeText - x;
                    break;
                }
            }

            // paste linesbefore...
            for (int x = 0; x < toScroll - Connect.crlfsAroundSelection(text, true); x++)
            {
                // Adds toScroll line breaks, less the count that
                // Connect.crlfsAroundSelection(text, true) returns, and adds none when that
                // difference is zero or less.
                topPoint.Insert("\r\n");
            }
            
            // paste the text
            topPoint.Insert(text);
            // Ends the text with a line break when it had none, so the region's end line keeps a
            // line of its own.
            if (addCrLfs == true) topPoint.Insert("\r\n");

            // paste linesafter...
            for (int x = 0; x < _userPreferences.LinesAfterText - Connect.crlfsAroundSelection(text, false); x++)
            {
                // Adds LinesAfterText line breaks, less the count
                // Connect.crlfsAroundSelection(text, false) returns; unlike the lines before the
                // text, the lines below are not checked for blanks.
                topPoint.Insert("\r\n");
            }
        }

        #endregion
    }
}
