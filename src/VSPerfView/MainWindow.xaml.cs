/*
 * Loads a CSV caller/callee summary into a PerfCallerCalleeAnalyzer and shows it as a lazily built
 * call tree, with the radio button choosing between a caller view and a callee view. Caller view
 * roots come from FindPotentialThreads, and callee view roots come from TopCallees. Each root gets
 * an empty placeholder child, and its Expanded handler swaps that placeholder for real children
 * fetched from the analyzer. Every node header is a three-TextBlock StackPanel holding the name,
 * the value and a comment, and the helpers read it back by child index. A function name repeated
 * among a node's ancestors becomes a non-expandable leaf, and both copies are marked "Circular
 * reference".
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using VSPerfAnalyzer;

namespace VSPerfView
{
    /// <summary>
    /// Routed commands owned by MainWindow; the On... handlers below have the executed-handler
    /// signature these commands are dispatched to.
    /// </summary>
    public class MyCommands         
    {   
        public static RoutedCommand LoadCallerCalleeSummary = new RoutedCommand("LoadFile", typeof(MainWindow));   
        public static RoutedCommand ShowCallerView = new RoutedCommand("ShowCallers", typeof(MainWindow));
        public static RoutedCommand ShowCalleeView = new RoutedCommand("ShowCallees", typeof(MainWindow));  
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        /// <summary>
        /// Null until the first load; every load replaces it, even when the new file turns out
        /// empty, so the Show methods check both null and IsEmpty.
        /// </summary>
        PerfCallerCalleeAnalyzer _analyzer;

        #endregion

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
            UpdateStatusRowWithFilename(string.Empty);
        }

        #endregion

        #region Callees/Callers Methods

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate (null) state falls back to the caller
        /// view.
        /// </summary>
        bool UseCalleeView()
        {
            var check = RBCallee.IsChecked;
            return (check.HasValue && check.Value);            
        }

        public void OnLoadCallerCalleeSummary(object sender, ExecutedRoutedEventArgs args)
        {
            // Clearing happens before the dialog, so a cancelled dialog leaves an empty tree and a
            // blank file name while _analyzer still holds the previously loaded data.
            RemoveAllNodes();
            UpdateStatusRowWithFilename(string.Empty);

            var filename = OpenDialogToGetFilename();
            if (string.IsNullOrEmpty(filename))
                return;           

            // Picks the view from the current radio button state, so the tree built first matches
            // whichever view is selected at load time.
            if (AnalyzeFile(filename))
            {
                UpdateStatusRowWithFilename(filename);
                if(UseCalleeView())
                    ShowCallees();
                else
                    ShowCallers();                    
            }
            else
            {
                MessageBox.Show("File is empty or content is not recognizable");
            }
        }

        public void OnShowCallers(object sender, ExecutedRoutedEventArgs args)
        {
            // Switching views rebuilds from the roots, so expansion state and circular-reference
            // marks from the old tree are lost.
            RemoveAllNodes();            
            ShowCallers();
        }

        public void OnShowCallees(object sender, ExecutedRoutedEventArgs args)
        {
            RemoveAllNodes();
            ShowCallees();
        }        

        void ShowCallers()
        { 
            if (_analyzer == null)
                return;

            if (_analyzer.IsEmpty)
                return;

            AddEntryPointNodes();
        }

        void ShowCallees()
        {
            if (_analyzer == null)
                return;

            if (_analyzer.IsEmpty)
                return;

            // Find returns a tuple whose first element is itself a tuple; its second field is the
            // function name, and the callee view displays its fourth field.
            var callees = _analyzer.TopCallees;
            foreach(var item in callees)
            {
                var data = _analyzer.Find(item);   
                CreateCalleeRootNode(data.Item1.Item2, data.Item1.Item4, string.Empty);
            }
        }

        #endregion
        #region Tree Nodes Methods
     
        void SetStatusRow(string prefix, string message, string tooltip)
        {
            // The prefix and message are joined for display, while the tooltip is kept separate so
            // it can hold the full path.
            MessageRow.Content = prefix + message;
            MessageRow.ToolTip = tooltip;
        }

        void UpdateStatusRowWithFilename(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                SetStatusRow("File: ", string.Empty, string.Empty);
                return;
            }

            // Only the short file name is shown, and the full path goes in the tooltip; a path
            // ending in run.csv shows "File: run.csv".
            FileInfo fi = new FileInfo(filename);
            SetStatusRow("File: ", fi.Name, filename);
        }

        void RemoveAllNodes()
        {
            treeView1.Items.Clear();
        }      

        /// <summary>
        /// The child order is a contract: index 0 is the name, 1 is the value and 2 is the comment,
        /// and ExtractFunctionName, ExtractInc and UpdateComment depend on it. The value is
        /// formatted with the invariant culture so that ExtractInc's double.Parse reads it back
        /// unchanged.
        /// </summary>
        StackPanel CreateNode(string s, double inc, string comment)
        {
            StackPanel node = new StackPanel() { Orientation = Orientation.Horizontal };

            var tb = new TextBlock() { Text = s };            
            node.Children.Add(tb);

            tb = new TextBlock()
            {
                Text = inc.ToString(CultureInfo.InvariantCulture),
                Foreground = Brushes.Blue,
                Margin = new Thickness(5.0, 0.0, 5.0, 0.0)
            };
            node.Children.Add(tb);

            tb = new TextBlock() { Text = comment, Foreground = Brushes.Brown };
            node.Children.Add(tb);
            return node;
        }

        string ExtractFunctionName(StackPanel sp)
        {
            return ExtractTextByChild(sp, 0);            
        }

        string ExtractInc(StackPanel sp)
        {
            return ExtractTextByChild(sp, 1);
        }

        void UpdateComment(StackPanel sp, string comment)
        {
            UpdateTextByChild(sp, 2, comment);          
        }

        /// <summary>
        /// Returns an empty string instead of throwing when the panel has no such child or the
        /// child is not a TextBlock.
        /// </summary>
        string ExtractTextByChild(StackPanel sp, int childIndex)
        {
            if (sp.Children.Count == 0)
                return string.Empty;

            if (childIndex >= sp.Children.Count)
                return string.Empty;

            var tb = sp.Children[childIndex] as TextBlock;
            if (tb == null)
                return string.Empty;

            return tb.Text;
        }

        /// <summary>
        /// Silently does nothing when the target child is missing or is not a TextBlock.
        /// </summary>
        void UpdateTextByChild(StackPanel sp, int childIndex, string text)
        {
            if (sp.Children.Count == 0)
                return;

            if (childIndex >= sp.Children.Count)
                return;

            var tb = sp.Children[childIndex] as TextBlock;
            if (tb == null)
                return;

            tb.Text = text;
        }

        #endregion
        #region VSPerfAnalyzer Control Methods   

        string OpenDialogToGetFilename()
        {
            OpenFileDialog fileDlg = new OpenFileDialog()
            {
                CheckFileExists = true,
                DefaultExt = ".csv",
                Filter = "Text documents (.csv)|*.csv"
            };

            var result = fileDlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true yields a filename;
            // cancel or close gives an empty string, which the caller treats as "do nothing".
            if (result.HasValue && result.Value)
                return fileDlg.FileName;
            else
                return string.Empty;
        }

        bool AnalyzeFile(string filename)
        {
            _analyzer = new PerfCallerCalleeAnalyzer(filename);
            // True only when the newly built analyzer is non-empty; a false result still leaves
            // the empty analyzer in _analyzer.
            return !_analyzer.IsEmpty;
        }

        void AddEntryPointNodes()
        {
            var eps = _analyzer.FindPotentialThreads;
            foreach(var item in eps)
            {
                var data = _analyzer.Find(item);                
                // Caller view roots show the third field of Find's first tuple, whereas callee
                // roots show the fourth.
                CreateCallerRootNode(data.Item1.Item2, data.Item1.Item3, string.Empty);
            }
        }

        void CreateCallerRootNode(string fname, double val, string comment)
        {
            var item = new TreeViewItem() { Header = CreateNode(fname, val, comment) };            
            // The empty TreeViewItem (null Header) gives the node an expander arrow, and the
            // Expanded handlers recognise it by its null Header and replace it with real children.
            item.Items.Add(new TreeViewItem());
            treeView1.Items.Add(item);
            item.Expanded += new RoutedEventHandler(CallerNodeExpanded);            
        }

        void CreateCalleeRootNode(string fname, double val, string comment)
        {
            var item = new TreeViewItem() { Header = CreateNode(fname, val, comment) };
            item.Items.Add(new TreeViewItem());
            treeView1.Items.Add(item);
            item.Expanded += new RoutedEventHandler(CalleeNodeExpanded);
        }

        TreeViewItem FindCircularReference(string fname, TreeViewItem treeViewItem)
        {
            // Reaching the top returns null, because a root item's Parent is the TreeView rather
            // than a TreeViewItem.
            if (treeViewItem == null)
                return null;

            // compare the function names
            var header = treeViewItem.Header as StackPanel;
            if (header == null)
                return null;

            var childFname = ExtractFunctionName(header);
            // Checks the given item itself first and then walks up one Parent at a time, returning
            // the nearest item whose header name equals fname.
            if (childFname == fname)
                return treeViewItem;

            var parent = treeViewItem.Parent as TreeViewItem;
            return FindCircularReference(fname, parent);            
        }

        void AddSubNodesToEntryPoint(TreeViewItem treeViewItem, StackPanel stackPanel)
        {
            // Adds one expandable child that keeps using the caller handler, so the chain can be
            // drilled further.
            var newItem = new TreeViewItem() { Header = stackPanel };
            newItem.Items.Add(new TreeViewItem());
            treeViewItem.Items.Add(newItem);
            newItem.Expanded += new RoutedEventHandler(CallerNodeExpanded);
        }

        void CalleeNodeExpanded(object sender, RoutedEventArgs e)
        {
            // Fills a callee view node with the callers of its function; each child can be
            // expanded again the same way.
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem == null)
                return;

            // remove the event to avoid recursion
            treeViewItem.Expanded -= new RoutedEventHandler(CalleeNodeExpanded);

            var stackPanel = treeViewItem.Header as StackPanel;
            if (stackPanel == null)
                return;            

            // After the handler is detached, the children built here persist, and collapsing and
            // re-expanding never queries the analyzer again.
            if (!treeViewItem.Items.IsEmpty)
            {
                var item = treeViewItem.Items[0] as TreeViewItem;
                // A first child that is not a TreeViewItem makes item null, so nothing is rebuilt.
                if (item.Header == null)
                {
                    treeViewItem.Items.Clear();
                    // get the name of the caller
                    var fname = ExtractFunctionName(stackPanel);
                    // find all the callers of the caller (if exists)
                    var callers = _analyzer.FindCallers(fname);
                    // The placeholder is already cleared here, so a function with no callers ends
                    // up as a leaf, and the event is left unhandled.
                    if (callers.IsEmpty)
                        return;

                    // for circular references, we need to check the ancestors
                    var parentTreeViewItem = treeViewItem.Parent as TreeViewItem;

                    foreach (var child in callers)
                    {
                        var childFname = child.Item2;
                        // Direct self-calls are skipped, so a recursive function does not list
                        // itself as its own child.
                        if (childFname == fname)
                            continue;

                        TreeViewItem newItem;
                        // The search starts at the parent because the current node's own name
                        // equals fname, which is already excluded above.
                        var circularReference = FindCircularReference(childFname, parentTreeViewItem);
                        if (circularReference == null)
                        {
                            // no circular reference case
                            newItem = new TreeViewItem() { Header = CreateNode(child.Item2, child.Item4, string.Empty) };
                            // Only non-circular children get a placeholder, and a circular child
                            // has no children and cannot be expanded, which keeps a recursive call
                            // chain from growing the tree forever.
                            newItem.Items.Add(new TreeViewItem());
                        }
                        else
                        {
                            // we do have circular reference
                            newItem = new TreeViewItem() { Header = CreateNode(child.Item2, child.Item4, "Circular reference") };                            

                            // update the comment in the related node
                            var sp1 = circularReference.Header as StackPanel;
                            // The matching ancestor is also labelled, so both ends of the cycle
                            // show "Circular reference".
                            UpdateComment(sp1, "Circular reference");
                        }
                        
                        treeViewItem.Items.Add(newItem);
                        newItem.Expanded += new RoutedEventHandler(CalleeNodeExpanded);
                    }

                    // Expanded is a bubbling routed event, so marking it handled keeps ancestor
                    // items from also reacting to this expansion.
                    e.Handled = true;
                }
            }
        }

        void CallerNodeExpanded(object sender, RoutedEventArgs e)
        {
            // Fills a caller view node with the callees of its function, scaling their values to
            // the node's own displayed value.
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem == null)
                return;

            // remove the event to avoid recursion
            treeViewItem.Expanded -= new RoutedEventHandler(CallerNodeExpanded);

            var stackPanel = treeViewItem.Header as StackPanel;
            if (stackPanel == null)
                return;

            if (!treeViewItem.Items.IsEmpty)
            {
                var item = treeViewItem.Items[0] as TreeViewItem;
                if (item.Header == null)
                {
                    treeViewItem.Items.Clear();
                    // get the name of the caller
                    var fname = ExtractFunctionName(stackPanel);
                    // find all the callees of the caller (if exists)
                    var callees = _analyzer.FindCallees(fname);
                    if (callees.IsEmpty)
                        return;

                    // get the values of the root
                    var data = _analyzer.Find(fname);
                    // Find's second element is the array of this function's callers, and an empty
                    // array is treated as the top of the call stack.
                    var callers = data.Item2;

                    if (callers.Length == 0)
                    {   // we had reached the top
                        // At the top only the head of the callee list is added, unscaled, as a
                        // single expandable child.
                        var child = callees.Head;
                        AddSubNodesToEntryPoint(treeViewItem, CreateNode(child.Item2, child.Item3, string.Empty));
                    }
                    else
                    {
                        // for circular references, we need to check the ancestors
                        var parentTreeViewItem = treeViewItem.Parent as TreeViewItem;
                        // A root whose function has callers has no parent to scale against, so it
                        // gets no children here even though its placeholder was removed.
                        if (parentTreeViewItem != null)
                        {
                            // adjust the node value so that the sum of all callee values is the same as the parent
                            var val = double.Parse(ExtractInc(stackPanel), CultureInfo.InvariantCulture);
                            // The ratio of the displayed value to the function's total maps its
                            // callees onto this call path. For example, a node showing 40 for a
                            // function whose total is 100 gives 0.4, so a callee with 50 is shown
                            // as 20.
                            var adjustment = val / data.Item1.Item3;

                            foreach (var child in callees)
                            {
                                var childFname = child.Item2;
                                if (childFname == fname)
                                    continue;

                                TreeViewItem newItem;
                                var circularReference = FindCircularReference(childFname, parentTreeViewItem);
                                var inclusive = child.Item3;
                                var value = inclusive * adjustment;

                                if (circularReference == null)
                                {
                                    // no circular reference case
                                    newItem = new TreeViewItem() { Header = CreateNode(child.Item2, value, string.Empty) };
                                    newItem.Items.Add(new TreeViewItem());
                                }
                                else
                                {
                                    // we do have circular reference
                                    newItem = new TreeViewItem() { Header = CreateNode(child.Item2, value, "Circular reference") };                                                                        

                                    // update the comment in the related node
                                    var sp1 = circularReference.Header as StackPanel;
                                    UpdateComment(sp1, "Circular reference");                                    
                                }

                                treeViewItem.Items.Add(newItem);
                                // Circular children also get the handler, but they have no
                                // placeholder to replace.
                                newItem.Expanded += new RoutedEventHandler(CallerNodeExpanded);
                            }
                        }
                    }

                    // Set for both the top-of-stack and the scaled branches, but not for the early
                    // return when there are no callees.
                    e.Handled = true;
                }
            }
        }

        #endregion
    }
}
