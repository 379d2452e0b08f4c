/*
 * Hosts up to four document panes in a binary tree of nested SplitContainers and keeps a flat list
 * of the panes in sync with that tree. Each leaf of the tree holds one DocumentTabHost, and each
 * inner node becomes one SplitContainer when RebuildLayout turns the tree into controls. Pane
 * changes follow a fixed order: edit the LayoutNode tree, refresh _panes from its leaves, rebuild
 * the controls, then equalize the splitter positions after the current layout pass. Viewports move
 * between panes through DetachForMove and AdoptViewport, and a pane left empty is removed by
 * folding its sibling into the parent's place in the tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>
    /// Viewport rows: up to four panes on one bitmap workspace tier (horizontal or vertical strips),
    /// not an editor document tab strip.
    /// </summary>
    public sealed class ViewSplitHost : UserControl
    {
        /// <summary>
        /// Upper bound checked by CanAddPane, so AddPaneAfter and every move into a new pane refuse
        /// once four leaves exist.
        /// </summary>
        public const int MaxPanes = 4;

        /// <summary>
        /// Owner form, told through OnDocumentViewLayoutChanged whenever pane layout or splitter
        /// positions change.
        /// </summary>
        private readonly MainForm _main;
        /// <summary>
        /// Leaf hosts in depth-first order, First before Second; rebuilt from _root by
        /// RefreshPaneListFromTree after each tree edit, so index 0 is the top-left leaf.
        /// </summary>
        private readonly List<DocumentTabHost> _panes = new List<DocumentTabHost>();
        /// <summary>
        /// Every SplitContainer made by the last rebuild; kept so the next rebuild can unhook and
        /// dispose them, and so OnSizeChanged can inspect their splitter positions.
        /// </summary>
        private readonly List<SplitContainer> _splits = new List<SplitContainer>();
        private LayoutNode _root;
        /// <summary>
        /// Set only while ResetToTwoEmptyPanes runs, so that any NotifyHostBecameEmpty call made
        /// while hosts are cleared returns at once instead of collapsing the tree being replaced.
        /// </summary>
        private bool _suppressPaneRemoval;
        /// <summary>
        /// Re-entry guard for SetEqualPaneWidths; also makes Split_SplitterMoved ignore the
        /// SplitterMoved events raised by its own SplitterDistance changes.
        /// </summary>
        private bool _equalizing;

        public ViewSplitHost(MainForm main)
        {
            _main = main ?? throw new ArgumentNullException("main");
            Dock = DockStyle.Fill;
            BackColor = System.Drawing.SystemColors.Control;
            BorderStyle = BorderStyle.None;

            // Starts with two empty panes side by side, which is the same layout that
            // ResetToTwoEmptyPanes rebuilds.
            var first = CreatePaneHost("docHost0");
            var second = CreatePaneHost("docHost1");
            _panes.Add(first);
            _panes.Add(second);

            _root = new LayoutNode
            {
                Orientation = Orientation.Vertical,
                First = new LayoutNode { Host = first },
                Second = new LayoutNode { Host = second }
            };
            RebuildLayout();
            // Any change of active session repaints the tab chrome in every pane, not only in the
            // pane that holds the session.
            ViewSessionManager.Shared.ActiveSessionChanged += (_, __) => RefreshAllTabChrome();
        }

        public IReadOnlyList<DocumentTabHost> Panes
        {
            get { return _panes; }
        }

        public bool CanAddPane
        {
            get { return _panes.Count < MaxPanes; }
        }

        public bool IsSinglePane
        {
            get { return _panes.Count <= 1; }
        }

        /// <summary>First workspace host (always kept / used for single-pane builds). Null if no panes.</summary>
        public DocumentTabHost LeftHost
        {
            get { return _panes.Count > 0 ? _panes[0] : null; }
        }

        /// <summary>Second workspace host when the split is expanded; otherwise same as <see cref="LeftHost"/>.</summary>
        public DocumentTabHost RightHost
        {
            // With one pane, both LeftHost and RightHost return that same host, so callers never
            // get null while at least one pane exists.
            get { return _panes.Count > 1 ? _panes[1] : LeftHost; }
        }

        private DocumentTabHost CreatePaneHost(string name)
        {
            return new DocumentTabHost(_main)
            {
                Dock = DockStyle.Fill,
                Name = name
            };
        }

        /// <summary>
        /// Must follow every tree edit, because pane order and all pane lookups come from _panes,
        /// not from the tree.
        /// </summary>
        private void RefreshPaneListFromTree()
        {
            _panes.Clear();
            CollectLeaves(_root, _panes);
        }

        private static void CollectLeaves(LayoutNode node, List<DocumentTabHost> into)
        {
            if (node == null) return;
            if (node.IsLeaf)
            {
                if (node.Host != null) into.Add(node.Host);
                return;
            }
            CollectLeaves(node.First, into);
            CollectLeaves(node.Second, into);
        }

        /// <summary>
        /// Depth-first search that compares references. A null node means start at _root, and the
        /// result is null when the host is not a leaf of the tree.
        /// </summary>
        private LayoutNode FindLeafNode(DocumentTabHost host, LayoutNode node = null)
        {
            if (host == null) return null;
            node = node ?? _root;
            if (node == null) return null;
            if (node.IsLeaf)
                return node.Host == host ? node : null;
            return FindLeafNode(host, node.First) ?? FindLeafNode(host, node.Second);
        }

        /// <summary>
        /// Returns the inner node whose First or Second is the same reference as child, and sets
        /// isFirst to show which side it is on. The result is null when child is the root or is not
        /// in the tree.
        /// </summary>
        private LayoutNode FindParent(LayoutNode child, LayoutNode node, out bool isFirst)
        {
            isFirst = false;
            if (node == null || node.IsLeaf || child == null) return null;
            if (ReferenceEquals(node.First, child))
            {
                isFirst = true;
                return node;
            }
            if (ReferenceEquals(node.Second, child))
            {
                isFirst = false;
                return node;
            }
            // The out value from the First subtree is overwritten if that search fails, so isFirst
            // always comes from the branch that actually found the parent.
            var deeper = FindParent(child, node.First, out isFirst);
            if (deeper != null) return deeper;
            return FindParent(child, node.Second, out isFirst);
        }

        /// <summary>
        /// Splits the leaf that holds 'after' in place: that node becomes an inner node with the
        /// old host as First and the new empty host as Second. With Orientation.Vertical the new
        /// pane appears to the right, and with Horizontal it appears below.
        /// </summary>
        public DocumentTabHost AddPaneAfter(DocumentTabHost after, Orientation orientation)
        {
            if (!CanAddPane) return null;

            var placeholder = FindLeafNode(after);
            if (placeholder == null)
            {
                // An unknown or null 'after' falls back to the last pane in list order, which is
                // the bottom-right leaf.
                placeholder = FindLeafNode(_panes.Count > 0 ? _panes[_panes.Count - 1] : null);
            }
            if (placeholder == null) return null;

            // Takes the first eight hex digits of a new GUID only to give the control a distinct
            // Name.
            var added = CreatePaneHost("docHost" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var oldHost = placeholder.Host;

            var oldLeaf = new LayoutNode { Host = oldHost };
            var newLeaf = new LayoutNode { Host = added };

            // Host must be cleared, because IsLeaf is defined by Host being non-null; otherwise
            // the node would still be treated as a leaf with children attached.
            placeholder.Host = null;
            placeholder.Orientation = orientation;
            placeholder.First = oldLeaf;
            placeholder.Second = newLeaf;

            RefreshPaneListFromTree();
            RebuildLayout();
            return added;
        }

        /// <summary>Add a new empty pane side by side (vertical split).</summary>
        public DocumentTabHost AddPaneAfter(DocumentTabHost after)
        {
            return AddPaneAfter(after, Orientation.Vertical);
        }

        /// <summary>Removes all panes and rebuilds two empty panes.</summary>
        public void ResetToTwoEmptyPanes()
        {
            _suppressPaneRemoval = true;
            try
            {
                // Iterates over a copy so that disposing a host cannot change the list while it is
                // being walked; each step swallows its own exceptions so one failing host does not
                // stop the reset.
                foreach (var host in _panes.ToArray())
                {
                    try { host.ClearAllViews(); } catch { }
                    try { host.Dispose(); } catch { }
                }
                _panes.Clear();

                var first = CreatePaneHost("docHost0");
                var second = CreatePaneHost("docHost1");
                _panes.Add(first);
                _panes.Add(second);

                _root = new LayoutNode
                {
                    Orientation = Orientation.Vertical,
                    First = new LayoutNode { Host = first },
                    Second = new LayoutNode { Host = second }
                };
                RebuildLayout();
            }
            finally
            {
                _suppressPaneRemoval = false;
            }
        }

        /// <summary>
        /// Turns the tree into a fresh control hierarchy, suspending layout meanwhile so
        /// intermediate sizes are not applied.
        /// </summary>
        private void RebuildLayout()
        {
            SuspendLayout();
            try
            {
                // Hosts are detached from their old panels before the old SplitContainers are
                // disposed, because disposing a WinForms control also disposes its child controls,
                // and the hosts are reused in the new hierarchy.
                foreach (var host in _panes)
                {
                    if (host.Parent != null)
                        host.Parent.Controls.Remove(host);
                }
                Controls.Clear();

                foreach (var split in _splits)
                {
                    try
                    {
                        // Unhooks the handler first so that no SplitterMoved notification from a
                        // split being torn down reaches the main form.
                        split.SplitterMoved -= Split_SplitterMoved;
                        split.Dispose();
                    }
                    catch { }
                }
                _splits.Clear();

                if (_root == null) return;
                var root = BuildControl(_root);
                if (root != null)
                {
                    root.Dock = DockStyle.Fill;
                    Controls.Add(root);
                }
            }
            finally
            {
                ResumeLayout(true);
            }

            // Runs after ResumeLayout so the new splits already have their real sizes when the
            // equalizing pass reads them.
            BeginEqualizePaneWidths();
        }

        /// <summary>
        /// Recursively maps a leaf to its host and an inner node to a new SplitContainer, with
        /// First in Panel1 and Second in Panel2; every split is recorded in _splits.
        /// </summary>
        private Control BuildControl(LayoutNode node)
        {
            if (node == null) return null;
            if (node.IsLeaf)
            {
                node.Host.Dock = DockStyle.Fill;
                return node.Host;
            }

            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = node.Orientation,
                SplitterWidth = 5,
                // Do not set large Panel1MinSize/Panel2MinSize here: when splits are nested
                // (e.g. three horizontal strips, then each strip split side-by-side), those
                // minima make Panel1MaxSize and Panel2MinSize impossible and throw
                // "Invalid SplitContainer Panel sizes" on Dock.Fill layout.
                Panel1MinSize = 60,
                Panel2MinSize = 60
            };
            split.SplitterMoved += Split_SplitterMoved;

            var first = BuildControl(node.First);
            var second = BuildControl(node.Second);

            if (first != null)
            {
                first.Dock = DockStyle.Fill;
                split.Panel1.Controls.Add(first);
            }
            if (second != null)
            {
                second.Dock = DockStyle.Fill;
                split.Panel2.Controls.Add(second);
            }

            _splits.Add(split);
            return split;
        }

        /// <summary>
        /// Defers equalization with BeginInvoke until pending layout messages are processed.
        /// BeginInvoke throws when the control has no window handle yet; in that case it equalizes
        /// at once, and that pass may return early while sizes are still below its thresholds.
        /// </summary>
        private void BeginEqualizePaneWidths()
        {
            try
            {
                BeginInvoke(new Action(() =>
                {
                    try { EqualizePaneWidths(); } catch { }
                }));
            }
            catch
            {
                EqualizePaneWidths();
            }
        }

        public void EqualizePaneWidths()
        {
            SetEqualPaneWidths();
        }

        public void SetEqualPaneWidths()
        {
            // Does nothing while a pass is running, when there is no tree, or when there is only
            // one pane and so no splitter.
            if (_equalizing || _root == null || _panes.Count <= 1) return;
            _equalizing = true;
            try
            {
                // After RebuildLayout, the only child control is the SplitContainer built for
                // _root, which matches the tree shape that EqualizeNode walks.
                var topSplit = Controls.Count > 0 ? Controls[0] as SplitContainer : null;
                EqualizeNode(_root, topSplit);
            }
            catch { }
            finally
            {
                _equalizing = false;
            }
        }

        /// <summary>
        /// Sets each splitter so that every leaf gets about the same share along the split axis.
        /// Example: root with 1 leaf on the left and 2 on the right, width 905, SplitterWidth 5:
        /// usable is 900 and target is 900*1/3 = 300. The right split, about 600 wide, then gets
        /// 595/2 = 297.
        /// </summary>
        private void EqualizeNode(LayoutNode node, SplitContainer split)
        {
            if (node == null || node.IsLeaf || split == null) return;

            int leftLeaves = node.LeafCount();
            int firstLeaves = node.First != null ? node.First.LeafCount() : 1;
            if (leftLeaves < 2) return;

            // For a Vertical split the panels sit side by side, so width is the axis; for a
            // Horizontal split, height is.
            int axisTotal = split.Orientation == Orientation.Vertical ? split.Width : split.Height;
            // Below these sizes the panel minimums of 60 cannot both be met, so the split is left
            // as it is instead of risking an exception.
            if (axisTotal < 80) return;

            int usable = axisTotal - split.SplitterWidth;
            if (usable < 40) return;

            int target = usable * firstLeaves / leftLeaves;
            // Clamped into [Panel1MinSize, usable - Panel2MinSize], which for a usable size of 900
            // is [60, 840].
            target = Math.Max(split.Panel1MinSize, Math.Min(usable - split.Panel2MinSize, target));

            try
            {
                // A change of one pixel or less is skipped, so repeated passes do not move the
                // splitter back and forth through rounding.
                if (Math.Abs(split.SplitterDistance - target) > 1)
                    split.SplitterDistance = target;
            }
            catch { }

            SplitContainer child1 = null;
            SplitContainer child2 = null;
            // Child splits are found from the controls in each panel, because the tree holds no
            // reference to the controls it was built into; a leaf side yields null, which stops
            // the recursion on that side.
            foreach (Control c in split.Panel1.Controls)
            {
                child1 = c as SplitContainer;
                if (child1 != null) break;
            }
            foreach (Control c in split.Panel2.Controls)
            {
                child2 = c as SplitContainer;
                if (child2 != null) break;
            }

            EqualizeNode(node.First, child1);
            EqualizeNode(node.Second, child2);
        }

        /// <summary>
        /// Removes an empty pane by putting its sibling subtree where the parent was. Example:
        /// root(A, split(B, C)) with C empty becomes root(A, B); if the parent was the root, the
        /// sibling becomes the new root. The last remaining pane is never removed.
        /// </summary>
        public void NotifyHostBecameEmpty(DocumentTabHost host)
        {
            if (_suppressPaneRemoval || host == null) return;
            if (host.Viewports.Count > 0) return;
            if (_panes.Count <= 1) return;

            var target = FindLeafNode(host);
            if (target == null) return;

            bool isFirst;
            var parent = FindParent(target, _root, out isFirst);
            if (parent == null) return;

            var sibling = isFirst ? parent.Second : parent.First;
            bool parentIsFirst;
            var grandparent = FindParent(parent, _root, out parentIsFirst);

            if (grandparent == null)
                _root = sibling;
            else if (parentIsFirst)
                grandparent.First = sibling;
            else
                grandparent.Second = sibling;

            RefreshPaneListFromTree();
            RebuildLayout();

            // The host is disposed only after the rebuild has detached it from the controls of the
            // old layout.
            try { host.Dispose(); } catch { }
            ActivateAnyRemainingViewport();
            try { _main.OnDocumentViewLayoutChanged(); } catch { }
        }

        /// <summary>No-op.</summary>
        public void EnsureHostVisible(DocumentTabHost host)
        {
        }

        /// <summary>
        /// Target is the next pane in list order, or the previous one for the last pane; a lone
        /// pane instead splits off a new pane when room remains.
        /// </summary>
        public bool MoveViewportToOtherPane(ViewportControl vp)
        {
            if (vp == null) return false;
            var from = HostContaining(vp);
            if (from == null) return false;

            int idx = _panes.IndexOf(from);
            DocumentTabHost to;
            if (idx >= 0 && idx + 1 < _panes.Count) to = _panes[idx + 1];
            else if (idx > 0) to = _panes[idx - 1];
            else
            {
                if (CanAddPane)
                    return MoveViewportToNewPane(vp, Orientation.Vertical);
                return false;
            }
            return MoveViewportToHost(vp, to);
        }

        public bool MoveViewportToNewPane(ViewportControl vp)
        {
            return MoveViewportToNewPane(vp, Orientation.Vertical);
        }

        /// <summary>
        /// Refuses when only one viewport exists in total, so the only view cannot be split off
        /// into a pane of its own.
        /// </summary>
        public bool MoveViewportToNewPane(ViewportControl vp, Orientation orientation)
        {
            if (vp == null || !CanAddPane) return false;

            int total = 0;
            foreach (var v in AllViewports()) total++;
            if (total <= 1) return false;

            var from = HostContaining(vp);
            if (from == null) return false;

            // The new pane is added while the source host is still a leaf, so it is placed right
            // after that host in the tree.
            var to = AddPaneAfter(from, orientation);
            if (to == null) return false;

            if (!from.DetachForMove(vp)) return false;

            to.AdoptViewport(vp);
            to.SelectViewport(vp);

            // Collapses the source pane if the move left it empty, before the bitmaps are laid out
            // for the final pane sizes.
            if (from.Viewports.Count == 0)
                NotifyHostBecameEmpty(from);

            try
            {
                // Bitmap sizes follow the pane sizes, so layout and resync run before the moved
                // viewport is rendered; failures here do not undo a move that has already
                // happened.
                LayoutBitmaps();
                vp.SyncBitmapSizeFromLayout();
                DocumentViewService.RenderViewport(vp);
            }
            catch { }

            try { _main.OnDocumentViewLayoutChanged(); } catch { }
            return true;
        }

        public bool MoveViewportBySessionIdToHost(string sessionIdHex, DocumentTabHost to)
        {
            var vp = FindViewportBySessionId(sessionIdHex);
            if (vp == null) return false;
            return MoveViewportToHost(vp, to);
        }

        public bool MoveViewportBySessionIdToNewPane(string sessionIdHex)
        {
            return MoveViewportBySessionIdToNewPane(sessionIdHex, Orientation.Vertical);
        }

        public bool MoveViewportBySessionIdToNewPane(string sessionIdHex, Orientation orientation)
        {
            var vp = FindViewportBySessionId(sessionIdHex);
            if (vp == null) return false;
            return MoveViewportToNewPane(vp, orientation);
        }

        /// <summary>
        /// Session ids are matched in the GUID "N" format, 32 hex digits without hyphens, ignoring
        /// case.
        /// </summary>
        private ViewportControl FindViewportBySessionId(string sessionIdHex)
        {
            if (string.IsNullOrEmpty(sessionIdHex)) return null;
            foreach (var v in AllViewports())
            {
                if (v?.Session != null &&
                    string.Equals(v.Session.Id.ToString("N"), sessionIdHex, StringComparison.OrdinalIgnoreCase))
                    return v;
            }
            return null;
        }

        public bool MoveViewportToHost(ViewportControl vp, DocumentTabHost to)
        {
            if (vp == null || to == null) return false;
            var from = HostContaining(vp);
            if (from == null) return false;
            // Moving into the pane that already holds the viewport counts as success and changes
            // nothing.
            if (ReferenceEquals(from, to)) return true;

            if (!from.DetachForMove(vp)) return false;
            to.AdoptViewport(vp);
            to.SelectViewport(vp);

            if (from.Viewports.Count == 0)
                NotifyHostBecameEmpty(from);

            try
            {
                LayoutBitmaps();
                vp.SyncBitmapSizeFromLayout();
                DocumentViewService.RenderViewport(vp);
            }
            catch { }

            try { _main.OnDocumentViewLayoutChanged(); } catch { }
            return true;
        }

        /// <summary>
        /// Selects the selected viewport of the first pane in list order that still has views, or
        /// that pane's first view if none is selected.
        /// </summary>
        public void ActivateAnyRemainingViewport()
        {
            ViewportControl vp = null;
            foreach (var h in _panes)
            {
                if (h.Viewports.Count == 0) continue;
                vp = h.SelectedViewport ?? h.Viewports[0];
                break;
            }
            if (vp == null) return;
            var host = HostContaining(vp);
            host?.SelectViewport(vp);
        }

        /// <summary>
        /// No-op: split presence is determined by pane count.
        /// </summary>
        public void SetSinglePane()
        {
        }

        /// <summary>
        /// One pane gains a second one to its right; zero panes get the default pair; with two or
        /// more it only equalizes. At MaxPanes with fewer than two panes, which cannot happen, it
        /// would also only equalize.
        /// </summary>
        public void EnsureSplitExpanded()
        {
            if (_panes.Count < 2 && CanAddPane)
            {
                var left = _panes.Count > 0 ? _panes[0] : null;
                if (left != null)
                    AddPaneAfter(left, Orientation.Vertical);
                else
                {
                    // This branch builds the tree directly, so _panes is filled by hand instead of
                    // through RefreshPaneListFromTree.
                    var first = CreatePaneHost("docHost0");
                    var second = CreatePaneHost("docHost1");
                    _panes.Add(first);
                    _panes.Add(second);
                    _root = new LayoutNode
                    {
                        Orientation = Orientation.Vertical,
                        First = new LayoutNode { Host = first },
                        Second = new LayoutNode { Host = second }
                    };
                    RebuildLayout();
                }
            }
            else
                EqualizePaneWidths();
        }

        public void RefreshAllTabChrome()
        {
            foreach (var h in _panes)
                h.RefreshActiveTabChrome();
        }

        public void RelayoutAllTabStrips()
        {
            // Right-to-left is set on all tab strips before each one is laid out again, so the
            // relayout uses the new direction.
            ApplyTabStripRightToLeft(Myglobals.TheLanguage == 1);
            foreach (var h in _panes)
            {
                try { h.RelayoutTabStrip(); } catch { }
                try { h.RefreshActiveTabChrome(); } catch { }
            }
        }

        public void ApplyTabStripRightToLeft(bool arabic)
        {
            foreach (var h in _panes)
            {
                try { h.ApplyRightToLeft(arabic); } catch { }
            }
        }

        /// <summary>
        /// Refreshes the tab chrome of every pane except the given one, which is compared by
        /// reference.
        /// </summary>
        public void RefreshInactiveHostTabChrome(DocumentTabHost activatedHost)
        {
            foreach (var h in _panes)
            {
                if (ReferenceEquals(h, activatedHost)) continue;
                h.RefreshActiveTabChrome();
            }
        }

        private void Split_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Only splitter drags by the user reach the main form; the moves made while equalizing
            // are ignored.
            if (_equalizing) return;
            _main.OnDocumentViewLayoutChanged();
        }

        /// <summary>
        /// When resizing leaves any splitter within 30 pixels of either end of a split that is at
        /// least 80 long, all splits are equalized again. Example: width 500 with SplitterDistance
        /// 480 triggers it, because 480 is greater than 470.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (_panes.Count > 1)
            {
                try
                {
                    foreach (var split in _splits)
                    {
                        int axisTotal = split.Orientation == Orientation.Vertical
                            ? split.Width
                            : split.Height;
                        if (axisTotal < 80) continue;
                        if (split.SplitterDistance < 30 ||
                            split.SplitterDistance > axisTotal - 30)
                        {
                            EqualizePaneWidths();
                            break;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Lazy sequence in pane order; changing a host's viewports while it is being enumerated is
        /// not allowed.
        /// </summary>
        public IEnumerable<ViewportControl> AllViewports()
        {
            foreach (var host in _panes)
                foreach (var v in host.Viewports) yield return v;
        }

        public DocumentTabHost HostContaining(ViewportControl vp)
        {
            if (vp == null) return null;
            foreach (var host in _panes)
                foreach (var v in host.Viewports)
                    if (ReferenceEquals(v, vp)) return host;
            return null;
        }

        /// <summary>
        /// Destination pane for a new view.
        /// In split layout with at least one empty pane, prefer that pane.
        /// </summary>
        public DocumentTabHost PickHostForNewView(ViewKind kind, bool preferTrailingPane)
        {
            if (_panes.Count == 0) return null;

            int singleCount = 0;
            DocumentTabHost hostWithContent = null;
            foreach (var h in _panes)
            {
                // Counts all viewports across panes; hostWithContent ends up as the last pane that
                // has any, which is the only one when there is a single view.
                foreach (var _ in h.Viewports)
                {
                    singleCount++;
                    hostWithContent = h;
                }
            }

            if (singleCount <= 1)
            {
                // Single view only → prefer filling the empty trailing pane.
                if (_panes.Count >= 2 && hostWithContent != null)
                {
                    foreach (var h in _panes)
                        if (!ReferenceEquals(h, hostWithContent))
                            return h;
                    return _panes[_panes.Count - 1];
                }
                // Reached with no views at all, or with a single pane: the trailing pane when one
                // is preferred and exists, otherwise the first pane.
                return preferTrailingPane && _panes.Count > 1
                    ? _panes[_panes.Count - 1]
                    : (hostWithContent ?? LeftHost);
            }

            if (preferTrailingPane)
                return _panes[_panes.Count - 1];

            foreach (var h in _panes)
            {
                bool has = false;
                foreach (var v in h.Viewports)
                {
                    // Assumes every hosted viewport has a Session, unlike FindViewportBySessionId,
                    // which checks for null.
                    if (v.Session.Kind == kind) { has = true; break; }
                }
                if (!has) return h;
            }

            var active = ViewSessionManager.Shared.ActiveSession;
            if (active != null)
            {
                foreach (var h in _panes)
                    foreach (var v in h.Viewports)
                        if (ReferenceEquals(v.Session, active)) return h;
            }

            return kind == ViewKind.Plan ? LeftHost : _panes[_panes.Count - 1];
        }

        public void LayoutBitmaps()
        {
            foreach (var h in _panes)
                h.LayoutBitmaps();
        }

        /// <summary>
        /// Binary layout tree node: a leaf holds a Host, and an inner node holds Orientation with
        /// First and Second children.
        /// </summary>
        private sealed class LayoutNode
        {
            public DocumentTabHost Host;
            public Orientation Orientation;
            public LayoutNode First;
            public LayoutNode Second;

            /// <summary>
            /// A leaf is recognized only by a non-null Host, so an inner node must keep Host null.
            /// </summary>
            public bool IsLeaf { get { return Host != null; } }

            /// <summary>
            /// Number of hosts under this node; a null child adds nothing, and a leaf counts as
            /// one.
            /// </summary>
            public int LeafCount()
            {
                if (IsLeaf) return 1;
                int n = 0;
                if (First != null) n += First.LeafCount();
                if (Second != null) n += Second.LeafCount();
                return n;
            }
        }
    }
}
