/*
 * Shows the shared list of assembly paths as a one-column list view and lets the user open or
 * unload entries. The view subscribes to the list's changed and item-added events and rebuilds all
 * rows on either one while it has a parent. It also rebuilds when it gains a parent and clears its
 * rows when it loses one, so a detached view holds no items. Space, item activation and Go to Item
 * move the browser to the single selected entry. Delete, Backspace and Unload Assembly remove the
 * selected paths from the list, which raises the events that redraw the view.
 */
namespace Configuration2
{
    using Reflector;
    using Reflector.CodeModel;
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using Diagnostics;

    [SmartAssembly.SmartExceptionsCore.TypeId(166)]
    internal sealed partial class AssemblyListView : ListView
    {
        private IAssemblyCache assemblyCache;
        private IAssemblyManager assemblyManager;

        private IAssemblyBrowser assemblyBrowser;
        private IListNotifier listNotifier;
        private IWindowManager windowManager;
        /// <summary>
        /// The parameter named configuration is the list notifier whose events drive
        /// UpdateListView; the other services are only stored for navigation and unloading.
        /// </summary>
        public AssemblyListView(IListNotifier configuration, IAssemblyCache cache, IAssemblyManager manager, IAssemblyBrowser browser, IWindowManager windowManager, ICommandBarManager commandBars)
        {
            ColumnHeader[] columns = null;
            ICommandBar bar = null;
            try
            {
                columns = new ColumnHeader[] { new ColumnHeader() };
                columns[0].Text = "Identifier";
                columns[0].Width = 800;
                base.Columns.AddRange(columns);
                base.Dock = DockStyle.Fill;
                base.View = View.Details;
                base.MultiSelect = true;
                base.FullRowSelect = true;
                // HideSelection false keeps selected rows highlighted when focus leaves the
                // control, for example while the context menu is open.
                base.HideSelection = false;
                base.SmallImageList = StaticHelper.GetImageList();
                this.assemblyCache = cache;
                this.assemblyManager = manager;
                this.assemblyBrowser = browser;
                this.listNotifier = configuration;
                this.windowManager = windowManager;
                bar = commandBars.CommandBars.AddContextMenu("AssemblyList");
                bar.Items.AddButton("&Go to Item", ImageStrip.GetIcon4(), new EventHandler(this.OnClick_GoToItem), Keys.Control | Keys.C);
                bar.Items.AddSeparator();
                bar.Items.AddButton("&Unload Assembly", new EventHandler(this.OnClick_UnloadAssembly));
                // The bar returned by the command bar manager is cast to ContextMenu, so
                // construction fails with InvalidCastException if it returns any other type.
                base.ContextMenu = (ContextMenu) bar;
                // Both events lead to UpdateListView, which rebuilds from scratch, so an addition
                // and a removal refresh the view the same way.
                this.listNotifier.AddListChangedHandler(new EventHandler(this.OnChanged_AssemblyPath));
                this.listNotifier.AddItemAddedHandler(new EventHandler(this.OnAdded_AssemblyPath));
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 846, columns, bar, this, configuration, cache, manager, browser, windowManager, commandBars);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Base disposal runs first. The handlers are then detached with new delegates for
                // the same instance methods, which compare equal to the ones attached in the
                // constructor.
                base.Dispose(disposing);
                if (disposing && (this.listNotifier != null))
                {
                    // Removes the handlers so the list keeps no references to this view after
                    // disposal.
                    this.listNotifier.RemoveListChangedHandler(new EventHandler(this.OnChanged_AssemblyPath));
                    this.listNotifier.RemoveItemAddedHandler(new EventHandler(this.OnAdded_AssemblyPath));
                }
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 847, this, disposing);
                throw;
            }
        }

        internal IAssemblyManager AssemblyManager
        {
            get
            {
                try
                {
                    return this.assemblyManager;
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 848, this);
                    throw;
                }
            }
        }

        private void OnClick_GoToItem(object sender, EventArgs e)
        {
            this.GoToItem();
        }

        private void OnClick_UnloadAssembly(object sender, EventArgs e)
        {
            try
            {
                // Each selected row is cast to AssemblyListItem, and the string in its Tag is
                // removed from the shared list; the list saves and notifies on each removal.
                foreach (AssemblyListItem item in base.SelectedItems)
                {
                    this.listNotifier.GetItems().Remove((string) item.Tag);
                }
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 850, this, sender, e);
                throw;
            }
        }

        private void OnChanged_AssemblyPath(object sender, EventArgs e)
        {
            try
            {
                // The rebuild is skipped while the view has no parent; OnParentChanged rebuilds
                // when the view is attached again, so the rows still catch up with every change.
                if (this.Parent != null)
                {
                    this.UpdateListView();
                }
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 851, this, sender, e);
                throw;
            }
        }

        private void OnAdded_AssemblyPath(object sender, EventArgs e)
        {
            try
            {
                // Same rule as OnChanged_AssemblyPath: no rebuild while detached.
                if (this.Parent != null)
                {
                    this.UpdateListView();
                }
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 852, this, sender, e);
                throw;
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            int num = 0;
            try
            {
                base.OnParentChanged(e);
                if (this.Parent != null)
                {
                    this.UpdateListView();
                }
                else
                {
                    // On detach, pending window messages are processed first. Then every row is
                    // unfocused and unselected one by one before all rows are cleared.
                    Application.DoEvents();
                    for (num = 0; num < base.Items.Count; num++)
                    {
                        base.Items[num].Focused = false;
                        base.Items[num].Selected = false;
                    }
                    base.Items.Clear();
                }
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 853, num, this, e);
                throw;
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            try
            {
                // Space is consumed here so it navigates instead of reaching the base handling;
                // every other key goes to the base class.
                if (keyData == Keys.Space)
                {
                    this.GoToItem();
                    return true;
                }
                return base.ProcessDialogKey(keyData);
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 854, this, keyData);
                throw;
            }
        }

        protected override void OnItemActivate(EventArgs e)
        {
            try
            {
                base.OnItemActivate(e);
                this.GoToItem();
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 855, this, e);
                throw;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            try
            {
                // Delete and Backspace unload the current selection. base.OnKeyDown still runs
                // afterwards, so KeyDown subscribers see the key with Handled already set.
                if ((e.KeyCode == Keys.Delete) || (e.KeyCode == Keys.Back))
                {
                    this.OnClick_UnloadAssembly(this, EventArgs.Empty);
                    e.Handled = true;
                }
                base.OnKeyDown(e);
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 856, this, e);
                throw;
            }
        }

        private void GoToItem()
        {
            AssemblyListItem item = null;
            object obj2 = null;
            try
            {
                // Navigation needs exactly one selected row; none or several do nothing. The row
                // resolves itself through the assembly cache, and a null result leaves the browser
                // and the window untouched.
                if (base.SelectedItems.Count == 1)
                {
                    item = (AssemblyListItem) base.SelectedItems[0];
                    obj2 = item.Resolve(this.assemblyCache);
                    if (obj2 != null)
                    {
                        this.assemblyBrowser.ActiveItem = obj2;
                        // Hides this list's window once navigation succeeds; an unresolved item
                        // leaves it open.
                        this.windowManager.Windows[Resources2.StringTable.GetString(10780)].Visible = false;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 857, item, obj2, this);
                throw;
            }
        }
        private void UpdateListView()
        {
            int num = 0;
            AssemblyListItem item = null;
            try
            {
                try
                {
                    // BeginUpdate stops redrawing while all rows are replaced, and the finally
                    // block makes EndUpdate run even if building a row throws.
                    base.BeginUpdate();
                    base.SelectedItems.Clear();
                    base.Items.Clear();
                    // The list is read again on every pass. With three paths the view ends with
                    // three rows in list order, each given its path as Identifier after it has
                    // been added.
                    for (num = 0; num < ((ICollection) this.listNotifier.GetItems()).Count; num++)
                    {
                        item = new AssemblyListItem();
                        base.Items.Add(item);
                        item.Identifier = this.listNotifier.GetItems()[num];
                    }
                    // Reading Handle creates the native control if it does not exist yet; the
                    // value itself is not used.
                    IntPtr handle = base.Handle;
                    // The first row is selected and focused so Space or Go to Item works at once;
                    // an empty list leaves nothing selected.
                    if (base.Items.Count > 0)
                    {
                        base.Items[0].Selected = true;
                        base.Items[0].Focused = true;
                    }
                }
                finally
                {
                    base.EndUpdate();
                }
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 858, num, item, this);
                throw;
            }
        }
    }
}
