/*
 * Shows whichever item the assembly browser has active. A resource goes to a resource preview,
 * while every other item is written as source by the active language into a code view. In the full
 * mode a documentation pane sits below the code, behind a splitter. Changes of the active item,
 * the active language, the parent and the visibility filter all call UpdateContent, which does
 * nothing until the panel has a parent. The code view, documentation pane, preview and splitter
 * are created on first need and then reused. The optionEnabled flag, set at construction, fixes
 * which kind of code view is built and whether the documentation pane exists.
 */
namespace Dialogs
{
    using Diagnostics;
    using Reflector;
    using Reflector.CodeModel;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using SmartAssembly.SmartExceptionsCore;
    using Ui;

    [TypeId(427)]
    internal sealed partial class BrowserPanel : Control
    {
        private IAssemblyBrowser assemblyBrowser;
        private IAssemblyManager assemblyManager;
        private ICommandBarManager commandBarManager;
        private ILanguageManager languageManager;
        /// <summary>
        /// A language override. When it is null, the language manager's active language is used.
        /// </summary>
        private ILanguage activeLanguage;
        private ITranslatorManager translatorManager;
        private IConfigurationManager configurationManager;
        private IVisibilityConfiguration visibilityConfiguration;
        private DockState dockState = DockState.Collapsed;
        /// <summary>
        /// The code view that the language writers write into: a CodeTextView when optionEnabled is
        /// set, otherwise an HtmlCodeView.
        /// </summary>
        private IProgressDialog progressDialog;
        private DocumentationControl documentationControl;
        private ResourcePreviewControl resourcePreviewControl;
        private Splitter splitter;
        /// <summary>
        /// Fixed at construction. True selects the CodeTextView and leaves out both the
        /// documentation pane and the splitter.
        /// </summary>
        private bool optionEnabled;

        /// <summary>
        /// Subscribes to the browser's and the language manager's change events so the panel keeps
        /// itself current. Nothing is shown yet, because UpdateContent waits for a parent.
        /// </summary>
        public BrowserPanel(IAssemblyBrowser A_1, IAssemblyManager A_2, ILanguageManager A_3, ITranslatorManager A_4, ICommandBarManager A_5, IConfigurationManager A_6, bool A_7) : base()
        {
            try
            {
                this.assemblyBrowser = A_1;
                this.assemblyBrowser.ActiveItemChanged += new EventHandler(this.OnActiveItemChanged);
                this.assemblyManager = A_2;
                this.languageManager = A_3;
                this.languageManager.ActiveLanguageChanged += new EventHandler(this.OnActiveLanguageChanged);
                this.translatorManager = A_4;
                this.commandBarManager = A_5;
                this.configurationManager = A_6;
                this.optionEnabled = A_7;
                this.Dock = DockStyle.Fill;
                base.TabStop = false;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 4311, this, A_1, A_2, A_3, A_4, A_5, A_6, A_7);
                throw;
            }
        }

        public override Font Font
        {
            get
            {
                try
                {
                    return base.Font;
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 4312, this);
                    throw;
                }
            }
            // Passes the font on to an existing code view. A view created later takes this.Font
            // when it is built.
            set
            {
                try
                {
                    base.Font = value;
                    if (this.progressDialog != null)
                    {
                        this.progressDialog.Font = value;
                    }
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 4313, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Setting null makes the panel follow the language manager again.
        /// </summary>
        public ILanguage ActiveLanguage
        {
            get
            {
                try
                {
                    if (this.activeLanguage != null)
                    {
                        return this.activeLanguage;
                    }
                    return this.languageManager.ActiveLanguage;
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 4314, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.activeLanguage = value;
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 4315, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// The base handler runs first, then UpdateContent, which returns at once when the panel
        /// has just lost its parent.
        /// </summary>
        protected override void OnParentChanged(EventArgs A_1)
        {
            try
            {
                base.OnParentChanged(A_1);
                this.UpdateContent(false, false, false);
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 4317, this, A_1);
                throw;
            }
        }

        protected override void OnSizeChanged(EventArgs A_1)
        {
            try
            {
                if (this.documentationControl != null)
                {
                    // The documentation pane gets a third of the panel height, by integer
                    // division: 600 gives 200, and 100 gives 33.
                    this.documentationControl.Height = base.Height / 3;
                }
                base.OnSizeChanged(A_1);
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 4322, this, A_1);
                throw;
            }
        }

        /// <summary>
        /// Stores the visibility filter and writes the content again, so the next writer
        /// configuration carries the new filter.
        /// </summary>
        public void SetVisibilityConfiguration(IVisibilityConfiguration value)
        {
            this.visibilityConfiguration = value;
            this.UpdateContent(false, false, true);
        }

        /// <summary>
        /// Only an item change refreshes the documentation and the resource preview value.
        /// </summary>
        private void OnActiveItemChanged(object sender, EventArgs e)
        {
            this.UpdateContent(true, false, false);
        }

        /// <summary>
        /// A language change writes the code again but leaves the documentation as it is.
        /// </summary>
        private void OnActiveLanguageChanged(object sender, EventArgs e)
        {
            this.UpdateContent(false, true, false);
        }

        /// <summary>
        /// A link in the code view selects its target in the tree.
        /// </summary>
        private void OnTargetSelected(object sender, Configuration2.TargetCancelEventArgs e)
        {
            this.assemblyBrowser.ActiveItem = e.Target;
        }

        /// <summary>
        /// A member link in the documentation selects the member in the tree.
        /// </summary>
        private void OnDocumentationValidated(object sender, LinkClickedArgs e)
        {
            this.assemblyBrowser.ActiveItem = new CodeIdentifier(e.LinkText).Resolve(this.assemblyManager, null);
        }

        /// <summary>
        /// Shows the active item while the panel is hosted: a resource in the resource preview,
        /// anything else written by the active language in the code view, through the translator
        /// when the language translates, and in the full UI its documentation below. The code is
        /// written again on every call; the documentation and the preview only when the item
        /// changed or their control is new. The flags tell what changed: the item, the language,
        /// the visibility.
        /// </summary>
        private void UpdateContent(bool itemChanged, bool languageChanged, bool visibilityChanged)
        {
            if (base.Parent == null)
            {
                return;
            }
            object item = this.assemblyBrowser.ActiveItem;
            if (item is IResource)
            {
                // Captured before GetResourcePreviewControl creates the preview, so a new preview
                // gets its value even without an item change.
                bool created = this.resourcePreviewControl == null;
                if (!base.Controls.Contains(this.GetResourcePreviewControl()))
                {
                    // Removes the code view, splitter and documentation pane. They stay in their
                    // fields and are added back when a non-resource item is shown.
                    base.Controls.Clear();
                    base.Controls.Add(this.resourcePreviewControl);
                }
                if (itemChanged || created)
                {
                    this.resourcePreviewControl.Value = item;
                }
                return;
            }
            if (this.progressDialog == null)
            {
                // Chosen once. Nothing in this class changes optionEnabled, so the view type stays
                // fixed for the life of the panel.
                this.progressDialog = this.optionEnabled ? (IProgressDialog)new CodeTextView() : new HtmlCodeView(this.commandBarManager, true);
                this.progressDialog.Font = this.Font;
                // Links followed in the code view come back through OnTargetSelected.
                this.progressDialog.SetCompletedHandler(new Configuration2.ItemChangedHandler(this.OnTargetSelected));
            }
            if (!base.Controls.Contains((Control)this.progressDialog))
            {
                base.Controls.Clear();
                base.Controls.Add((Control)this.progressDialog);
                if (!this.optionEnabled)
                {
                    bool created = this.documentationControl == null;
                    this.GetDocumentationControl().Height = base.Height / 3;
                    if (this.splitter == null)
                    {
                        this.splitter = new Splitter();
                        this.splitter.Dock = DockStyle.Bottom;
                    }
                    // The order of the Add calls decides the docking. WinForms docks the last
                    // added control first, so the documentation takes the bottom edge, the
                    // splitter sits above it, and the code view fills the rest.
                    base.Controls.Add(this.splitter);
                    base.Controls.Add(this.documentationControl);
                    // A pane that was just created has no text yet, so it is filled even when the
                    // item itself did not change.
                    itemChanged |= created;
                }
            }
            // Clears the previous output before anything new is written. A null item leaves the
            // view empty.
            this.progressDialog.Reset();
            if (item != null)
            {
                ILanguage language = this.ActiveLanguage;
                // A new translator is made on every call when the language translates; otherwise
                // the items are written untranslated.
                ITranslator translator = language.Translate ? this.translatorManager.CreateDisassembler(null, null) : null;
                // A new writer configuration over the section is built on every call and given the
                // current visibility filter.
                Configuration2.LanguageWriterConfiguration configuration = new Configuration2.LanguageWriterConfiguration(this.configurationManager[Resources2.StringTable.GetString(10840)]);
                configuration.Visibility = this.visibilityConfiguration;
                // A method is written with its body.
                configuration[Resources2.StringTable.GetString(11551)] = Resources2.StringTable.GetString(12733);
                // The documentation choice that puts the documentation into the code (the
                // translator then keeps it) turns on the writers' documentation flag.
                if (this.configurationManager[Resources2.StringTable.GetString(10840)].GetProperty(Resources2.StringTable.GetString(23909), Resources2.StringTable.GetString(23930)) == Resources2.StringTable.GetString(23943))
                {
                    configuration[Resources2.StringTable.GetString(11401)] = Resources2.StringTable.GetString(12733);
                }
                ILanguageWriter writer = CreateWriter(language, this.progressDialog, configuration, translator);
                // The first matching interface decides how the item is written. An item that
                // matches none of them is not written, and the view stays empty.
                if (item is IAssembly)
                {
                    writer.WriteAssembly((translator != null) ? translator.TranslateAssembly((IAssembly)item, false) : (IAssembly)item);
                }
                else if (item is IAssemblyReference)
                {
                    writer.WriteAssemblyReference((translator != null) ? translator.TranslateAssemblyReference((IAssemblyReference)item) : (IAssemblyReference)item);
                }
                else if (item is IModule)
                {
                    writer.WriteModule((translator != null) ? translator.TranslateModule((IModule)item, false) : (IModule)item);
                }
                else if (item is IModuleReference)
                {
                    writer.WriteModuleReference((translator != null) ? translator.TranslateModuleReference((IModuleReference)item) : (IModuleReference)item);
                }
                else if (item is INamespace)
                {
                    writer.WriteNamespace((translator != null) ? translator.TranslateNamespace((INamespace)item, false) : (INamespace)item);
                }
                else if (item is ITypeDeclaration)
                {
                    writer.WriteTypeDeclaration((translator != null) ? translator.TranslateTypeDeclaration((ITypeDeclaration)item, false, false) : (ITypeDeclaration)item);
                }
                else if (item is IFieldDeclaration)
                {
                    writer.WriteFieldDeclaration((translator != null) ? translator.TranslateFieldDeclaration((IFieldDeclaration)item) : (IFieldDeclaration)item);
                }
                else if (item is IMethodDeclaration)
                {
                    writer.WriteMethodDeclaration((translator != null) ? translator.TranslateMethodDeclaration((IMethodDeclaration)item) : (IMethodDeclaration)item);
                }
                else if (item is IPropertyDeclaration)
                {
                    writer.WritePropertyDeclaration((translator != null) ? translator.TranslatePropertyDeclaration((IPropertyDeclaration)item) : (IPropertyDeclaration)item);
                }
                else if (item is IEventDeclaration)
                {
                    writer.WriteEventDeclaration((translator != null) ? translator.TranslateEventDeclaration((IEventDeclaration)item) : (IEventDeclaration)item);
                }
            }
            // Start runs after the writes, and also runs when nothing was written.
            this.progressDialog.Start();
            // The documentation is refreshed only on an item change or for a newly created pane.
            // Items without documentation show an empty string.
            if ((this.documentationControl != null) && itemChanged)
            {
                IDocumentationProvider provider = item as IDocumentationProvider;
                this.documentationControl.Documentation = (provider != null) ? provider.Documentation : string.Empty;
            }
        }

        /// <summary>
        /// Gets a writer from the language for the given formatter and configuration. The
        /// translator is passed on only if the writer implements
        /// ILanguageWriterTranslatorConfiguration; other writers still receive the already
        /// translated items.
        /// </summary>
        private static ILanguageWriter CreateWriter(ILanguage A_0, IFormatter A_1, ILanguageWriterConfiguration A_2, ITranslator A_3)
        {
            ILanguageWriter writer1 = null;
            ILanguageWriterTranslatorConfiguration configuration1 = null;
            try
            {
                writer1 = A_0.GetWriter(A_1, A_2);
                if (A_3 != null)
                {
                    configuration1 = writer1 as ILanguageWriterTranslatorConfiguration;
                    if (configuration1 != null)
                    {
                        configuration1.SetTranslator(A_3);
                    }
                }
                return writer1;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 4324, writer1, configuration1, A_0, A_1, A_2, A_3);
                throw;
            }
        }

        /// <summary>
        /// Created once, docked at the bottom, and wired so that member links select their target.
        /// </summary>
        private DocumentationControl GetDocumentationControl()
        {
            try
            {
                if (this.documentationControl == null)
                {
                    this.documentationControl = new DocumentationControl(this.commandBarManager);
                    this.documentationControl.Dock = DockStyle.Bottom;
                    this.documentationControl.AddLinkClicked(new ValidatedHandler(this.OnDocumentationValidated));
                }
                return this.documentationControl;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 4332, this);
                throw;
            }
        }

        /// <summary>
        /// Created on first use and reused for every later resource.
        /// </summary>
        private ResourcePreviewControl GetResourcePreviewControl()
        {
            try
            {
                if (this.resourcePreviewControl == null)
                {
                    this.resourcePreviewControl = new ResourcePreviewControl(this.commandBarManager);
                }
                return this.resourcePreviewControl;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 4333, this);
                throw;
            }
        }

        /// <summary>
        /// Keeps a reference to one exception, set once in the constructor.
        /// </summary>
        [TypeId(430)]
        private sealed class ExceptionHolder
        {
            private readonly Exception exception;

            public ExceptionHolder(Exception A_1)
            {
                try
                {
                    this.exception = A_1;
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 4338, this, A_1);
                    throw;
                }
            }
        }

        /// <summary>
        /// Four states. The dockState field starts at Collapsed.
        /// </summary>
        [TypeId(428)]
        private enum DockState
        {
            Collapsed,
            Expanded,
            Pinned,
            Detached
        }

        /// <summary>
        /// A callback that takes no arguments and returns nothing.
        /// </summary>
        [TypeId(429)]
        private delegate void RefreshCallback();
    }
}
