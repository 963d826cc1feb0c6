/*
 * Builds and runs the main shell of an assembly browser. The constructor reads the command line
 * and may hand files to a running instance or finish early for a one-off task. Otherwise it
 * creates each service, registers it by interface type in a shared table, lays out the window and
 * builds the menus and toolbar. Other code looks services up through GetService, so a service must
 * be added before anything that fetches it runs. Menu and toolbar items carry a command string;
 * the shell adds itself to the composite path registry and answers through RegisterPath and
 * IsPathRegistered. The open assemblies, cache folders, add-ins and active language are read from
 * the configuration manager when the window loads and written back when it closes.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Metadata;
using App.Tree;
using AssemblyBrowserUi;
using CSharpOutput;
using Diagnostics;
using Dialogs;
using Fusion;
using Reflector;
using Reflector.CodeModel;
using Resources2;
using SmartAssembly.SmartExceptionsCore;
using Ui;
using VisualStudioAddinSetup;

namespace Configuration2
{
    [TypeId(150)]
    internal sealed partial class AppShell
        : IDisposable, IServiceProvider, IPathRegistry
    {
        /// <summary>
        /// Services keyed by the interface Type they are looked up under. The constructor fills
        /// this table in dependency order and GetService reads it. Dispose sets it to null, after
        /// which EnsureValid throws ObjectDisposedException.
        /// </summary>
        private IDictionary m_services = new Hashtable();
        /// <summary>
        /// Path of the settings file that the constructor loads and OnWindowClosed saves. It starts
        /// empty, so when the path option is not read the default path is chosen.
        /// </summary>
        private string m_settings = string.Empty;
        private ConfigurationManager m_configurationManager;
        private IWindowManager m_windowManager;
        private ConfigurationBinder m_configurationBinder;
        private AssemblyTreeView m_assemblyBrowser;
        /// <summary>
        /// The code view under the tree: a CodeTextView when symbols is on, otherwise an
        /// HtmlCodeView. OnActiveItemChanged writes into it between Reset and Start.
        /// </summary>
        private IProgressDialog m_documentManager;
        /// <summary>
        /// Cleared while RefreshAssemblies or ShowOptions tears the assemblies down and loads them
        /// again, and set once they finish. An exception on the way leaves it false.
        /// </summary>
        private bool m_ready = true;
        /// <summary>
        /// Panes that were visible when RefreshAssemblies hid them. RestoreWindowState shows them
        /// again and sets this back to null.
        /// </summary>
        private IList m_items = null;
        /// <summary>
        /// Bar kept in the top-level container beside the tree and the code view; it is closed when
        /// its Dismissed event fires.
        /// </summary>
        private NoticeBar m_noticeBar;
        /// <summary>
        /// Copied from the constructor argument. When true, the add-ins named in the settings are
        /// not loaded, and on close their saved list is left as it was.
        /// </summary>
        private bool m_noAddins;

        internal AppShell(IWindowManager windowManager, bool noAddins)
        {
            // Every local is declared here and set to null, so that if any step throws, the catch
            // at the end can report each value reached so far.
            string assemblyLocation = null;
            StringWriter writer = null;
            string processPath = null;
            bool flag2 = false;
            int num = 0;
            string path = null;
            bool symbols = false;
            IPropertyPageManager propertyPageManager = null;
            ListHolder pathRegistry = null;
            AddinInstaller addinInstaller = null;
            IVisualStudioSetup validateSetup = null;
            IVisualStudioSetup commitSetup = null;
            ICommandBarManager commandBarManager = null;
            Form form = null;
            MainWindow mainWindow = null;
            Splitter splitter = null;
            Control contentControl = null;
            Control topLevelContainer = null;
            VisibilityFlags visibilityConfiguration = null;
            LanguageManager languageManager = null;
            TranslatorManager translatorManager = null;
            IlLanguage ilLanguage = null;
            CSharpLanguage csharpLanguage = null;
            CSharpLanguage2 csharpLanguage2 = null;
            CSharpLanguage3 csharpLanguage3 = null;
            CSharpLanguage4 csharpLanguage4 = null;
            CSharpLanguage5 csharpLanguage5 = null;
            LanguageDefinition languageDefinition = null;
            AssemblyLocator assemblyCache = null;
            IAssemblyManager assemblyManager = null;
            ItemSource itemSource = null;
            PluginHost pluginHost = null;
            AssemblyListView assemblyListView = null;
            SearchPanel searchPanel = null;
            BrowserPanel browserPanel = null;
            AssemblyBrowserPanel assemblyBrowserPanel = null;
            Control[] controls = null;
            try
            {
                // When the embedded resource reader reports enabled, the process ends at once with
                // exit code -1, before any service or window exists.
                if (Fusion.EmbeddedResourceReader.IsEnabled())
                {
                    Environment.Exit(-1);
                }
                // Throws ObjectDisposedException when the service table is null; here it still
                // holds the table made by the field initializer.
                this.EnsureValid();

                // Full path of the module that defines Reflector.IPackage. The default settings
                // file name is derived from it further down.
                assemblyLocation = typeof(Reflector.IPackage).Module.FullyQualifiedName;

                // With this option present, OpenSolution hands the command-line files to a running
                // instance. Only when that succeeds does this start stop here, with no window and
                // nothing else set up; a failed hand-off falls through to a normal start.
                if (this.OpenParameter(StringTable.GetString(10052)) != null && this.OpenSolution())
                {
                    return;
                }

                UsageTracker.TrackStart();

                // This option builds a multi-line text from the string table and shows it in an
                // information box titled with the localized product name. The start then ends
                // without creating any window.
                if (this.OpenParameter(StringTable.GetString(10061)) != null)
                {
                    writer = new StringWriter(CultureInfo.InvariantCulture);
                    try
                    {
                        writer.WriteLine(StringTable.GetString(10070));
                        writer.WriteLine(StringTable.GetString(10079));
                        writer.WriteLine();
                        writer.WriteLine(StringTable.GetString(10128));
                        writer.WriteLine(StringTable.GetString(10141));
                        writer.WriteLine(StringTable.GetString(10222));
                        writer.WriteLine(StringTable.GetString(10307));
                        writer.WriteLine(StringTable.GetString(10368));
                        writer.WriteLine(StringTable.GetString(10425));
                        writer.WriteLine(StringTable.GetString(10482));
                        writer.WriteLine(StringTable.GetString(10551));
                        MessageBox.Show(null, writer.ToString(), Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    finally
                    {
                        // The finally disposes the writer even if building or showing the message
                        // throws.
                        if (writer != null)
                        {
                            ((IDisposable)writer).Dispose();
                        }
                    }
                    return;
                }

                // This option names a file to remove, together with a second file whose name is
                // that path plus a fixed suffix. The Exists checks skip either file when it is
                // missing.
                processPath = this.OpenParameter(StringTable.GetString(10592));
                if (processPath != null)
                {
                    flag2 = true;
                    // Up to ten attempts. If the file stays locked, num runs 9, 8, … 0 over ten
                    // tries, and each failure sleeps 100 ms, about one second in all. The start
                    // then carries on without the file deleted.
                    num = 10;
                    while (flag2 && (num > 0))
                    {
                        flag2 = false;
                        num--;
                        try
                        {
                            // A retry repeats both steps; a file already deleted on an earlier try
                            // is then skipped by its Exists check.
                            if (File.Exists(processPath))
                            {
                                File.Delete(processPath);
                            }
                            path = processPath + StringTable.GetString(10605);
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                        }
                        catch (IOException)
                        {
                            // Only IO and access errors cause a retry. Any other exception leaves
                            // the loop and is reported by the outer catch.
                            flag2 = true;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            flag2 = true;
                        }
                        if (flag2)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }

                // symbols is on when its option is given or when Type.GetType can load the named
                // type. It selects the command bar host and the code view below, and it is passed
                // to BrowserPanel.
                symbols =
                    (this.OpenParameter(StringTable.GetString(10618)) != null) ||
                    (Type.GetType(StringTable.GetString(10635)) != null);

                // During a hand-off start the settings path option is not read, so m_settings
                // keeps its empty initial value and the default path is used.
                if (this.OpenParameter(StringTable.GetString(10052)) == null)
                {
                    // OpenParameter gives null when the option is absent and an empty string when
                    // it has no value; both lead to the default path below.
                    m_settings = this.OpenParameter(StringTable.GetString(10652));
                }
                if ((m_settings == null) || (m_settings.Length == 0))
                {
                    // Default path: the module's path with its extension replaced, beside the
                    // program. If that file does not exist, the same file name in the fallback
                    // storage folder is used instead, whether or not a file exists there.
                    m_settings = Path.ChangeExtension(assemblyLocation, StringTable.GetString(10673));
                    if (!File.Exists(m_settings))
                    {
                        m_settings = Path.Combine(StorageFolderLocator.GetFallbackFolder(), Path.GetFileNameWithoutExtension(assemblyLocation) + StringTable.GetString(10673));
                    }
                }

                // The configuration manager is registered and loaded first, because many later
                // steps read their sections from it.
                m_configurationManager = new ConfigurationManager();
                m_services.Add(typeof(IConfigurationManager), m_configurationManager);
                m_configurationManager.Load(m_settings);

                propertyPageManager = new PropertyPageManager();
                m_services.Add(typeof(IPropertyPageManager), propertyPageManager);
                // The password page is added first; the three pages inserted at index 0 near the
                // end push it to the back.
                propertyPageManager.OptionsPages.Add(new PasswordPage(m_configurationManager));

                // If the binder is enabled and the option tested here is absent, the viewer
                // message is shown and the start ends. The same option later selects the commit
                // task, so a commit run always gets past this check.
                m_configurationBinder = new ConfigurationBinder(m_configurationManager);
                if ((this.OpenParameter(StringTable.GetString(10682)) == null) &&
                    m_configurationBinder.IsEnabled())
                {
                    this.OpenViewer();
                    return;
                }

                // A composite registry of command paths. The shell adds itself to it, and menus
                // and the toolbar ask it which commands are enabled and hand clicks to it.
                pathRegistry = new ListHolder();
                m_services.Add(typeof(IComposablePathRegistry), pathRegistry);
                pathRegistry.AddRegistry(this);

                // A window manager passed in is used as it is; otherwise a MainWindow is created.
                // Run and the symbols branch cast it to Form.
                m_windowManager = (windowManager != null) ? windowManager : new MainWindow();
                m_services.Add(typeof(IWindowManager), m_windowManager);
                // Load opens the saved assembly list and the command-line files; Closed writes the
                // session and settings back.
                m_windowManager.Closed += new EventHandler(this.OnWindowClosed);
                m_windowManager.Load += new EventHandler(this.OnWindowLoad);

                // Registered before the validate and commit branches, which fetch it back through
                // GetService. Run calls Install on it for every start that gets this far.
                addinInstaller = new AddinInstaller();
                m_services.Add(typeof(IVisualStudioSetup), addinInstaller);

                // Validate task: the setup's Validate runs, then the window manager is dropped so
                // that Run opens no window, and the start ends.
                if (this.OpenParameter(StringTable.GetString(10699)) != null)
                {
                    UsageTracker.TrackValidate();
                    validateSetup = this.GetService(typeof(IVisualStudioSetup)) as IVisualStudioSetup;
                    if (validateSetup != null)
                    {
                        validateSetup.Validate();
                    }
                    m_windowManager = null;
                    return;
                }

                // Commit task: same shape as the validate task, with Commit on the setup.
                if (this.OpenParameter(StringTable.GetString(10682)) != null)
                {
                    UsageTracker.TrackCommit();
                    commitSetup = this.GetService(typeof(IVisualStudioSetup)) as IVisualStudioSetup;
                    if (commitSetup != null)
                    {
                        commitSetup.Commit();
                    }
                    m_windowManager = null;
                    return;
                }

                commandBarManager = null;
                // With symbols on, a menu bar is attached directly to the form and no toolbar is
                // created. LoadToolBarLocalization is later handed whatever the toolbar lookup
                // returns, and it does nothing for null.
                if (symbols)
                {
                    form = (Form) m_windowManager;
                    commandBarManager = new MenuBarManager(form);
                    m_services.Add(typeof(ICommandBarManager), commandBarManager);
                    commandBarManager.CommandBars.AddMenuBar(StringTable.GetString(10712));
                }
                else
                {
                    // Otherwise a standalone host carries a menu bar and a toolbar, and the window
                    // manager places it as its command bar control.
                    commandBarManager = new CommandBarHost();
                    m_services.Add(typeof(ICommandBarManager), commandBarManager);
                    commandBarManager.CommandBars.AddMenuBar(StringTable.GetString(10712));
                    commandBarManager.CommandBars.AddToolBar(StringTable.GetString(10725));
                    m_windowManager.CommandBarManager = (Control) commandBarManager;
                }

                m_assemblyBrowser = new AssemblyTreeView(this);
                m_services.Add(typeof(IAssemblyBrowser), m_assemblyBrowser);
                // The tree reads the same configuration section that the visibility flags and the
                // assembly resolver use. It accepts file drops, and its ActiveItemChanged event
                // drives the code view.
                m_assemblyBrowser.LoadConfiguration(m_configurationManager[StringTable.GetString(9854)]);
                ((Control) m_assemblyBrowser).TabIndex = 0;
                ((Control) m_assemblyBrowser).Dock = DockStyle.Fill;
                ((Control) m_assemblyBrowser).AllowDrop = true;
                ((Control) m_assemblyBrowser).DragEnter += new DragEventHandler(this.OnDragEnter);
                ((Control) m_assemblyBrowser).DragDrop += new DragEventHandler(this.OnDragDrop);
                m_assemblyBrowser.ActiveItemChanged += new EventHandler(this.OnActiveItemChanged);

                // Both views report the item the user picks inside them through
                // OnDocumentSelectionChanging, which selects that item in the tree.
                if (symbols)
                {
                    m_documentManager = new CodeTextView();
                    m_documentManager.SetCompletedHandler(new ItemChangedHandler(this.OnDocumentSelectionChanging));
                }
                else
                {
                    // Only the HTML view is given the command bar manager.
                    m_documentManager = new HtmlCodeView(commandBarManager, true);
                    m_documentManager.SetCompletedHandler(new ItemChangedHandler(this.OnDocumentSelectionChanging));
                }

                // Only a MainWindow restores its layout from the settings and forwards messages
                // from other starts to OnProgressChanged. A window manager of another type gets
                // neither.
                mainWindow = m_windowManager as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.LoadConfiguration(m_configurationManager[StringTable.GetString(10738)]);
                    mainWindow.SetProgressChangedHandler(new ProgressChangedHandler(this.OnProgressChanged));
                }

                splitter = new Splitter();
                splitter.Dock = DockStyle.Bottom;
                splitter.BorderStyle = BorderStyle.None;

                m_noticeBar = new NoticeBar();
                m_noticeBar.Dismissed += new EventHandler(this.OnNoticeDismissed);

                contentControl = (Control) m_documentManager;
                contentControl.Dock = DockStyle.Bottom;
                // For a control docked Bottom only the height matters: the code view starts 140
                // pixels tall, and the splitter above it lets the user resize it.
                contentControl.Size = new Size(100, 140);

                // The container cannot be tabbed to, and when it gets focus OnGotFocus moves focus
                // on to the tree.
                topLevelContainer = new Control();
                topLevelContainer.TabStop = false;
                topLevelContainer.GotFocus += new EventHandler(this.OnGotFocus);
                topLevelContainer.Dock = DockStyle.Fill;
                // WinForms lays out docking from the end of the control collection backwards. The
                // notice bar is placed first, then the code view at the bottom, then the splitter
                // above it, and the tree, docked Fill, takes what remains.
                controls = new Control[] { m_assemblyBrowser, splitter, contentControl, m_noticeBar };
                topLevelContainer.Controls.AddRange(controls);
                m_windowManager.Content = topLevelContainer;
                // Reading Handle creates the container's window handle now. The container is the
                // ISynchronizeInvoke given to the assembly resolver, and Control.Invoke needs a
                // handle to marshal calls onto the UI thread.
                IntPtr topLevelContainerHandle = topLevelContainer.Handle;

                // The visibility flags are registered as a service and also passed to the search
                // and browser panels.
                visibilityConfiguration = new VisibilityFlags();
                visibilityConfiguration.LoadConfiguration(m_configurationManager[StringTable.GetString(9854)]);
                m_services.Add(typeof(IVisibilityConfiguration), visibilityConfiguration);

                languageManager = new LanguageManager();
                m_services.Add(typeof(ILanguageManager), languageManager);
                // A change of active language makes the code view write the current item again in
                // the new language.
                languageManager.ActiveLanguageChanged += new EventHandler(this.OnActiveLanguageChanged);

                translatorManager = new TranslatorManager(m_configurationManager);
                m_services.Add(typeof(ITranslatorManager), translatorManager);

                // IL is registered first, then C# is made active, then the further C# variants and
                // the language definition are added. LoadPluginLanguages may later switch to a
                // saved choice.
                ilLanguage = new IlLanguage();
                languageManager.RegisterLanguage(ilLanguage);
                csharpLanguage = new CSharpLanguage();
                languageManager.RegisterLanguage(csharpLanguage);
                languageManager.ActiveLanguage = csharpLanguage;
                csharpLanguage2 = new CSharpLanguage2();
                languageManager.RegisterLanguage(csharpLanguage2);
                csharpLanguage3 = new CSharpLanguage3();
                languageManager.RegisterLanguage(csharpLanguage3);
                csharpLanguage4 = new CSharpLanguage4();
                languageManager.RegisterLanguage(csharpLanguage4);
                csharpLanguage5 = new CSharpLanguage5();
                languageManager.RegisterLanguage(csharpLanguage5);
                languageDefinition = new LanguageDefinition();
                languageManager.RegisterLanguage(languageDefinition);

                // The locator holds the folders searched for referenced assemblies.
                // LoadAssemblyList fills its directory list and SaveAssemblyList stores it.
                assemblyCache = new AssemblyLocator();
                m_services.Add(typeof(IAssemblyCache), assemblyCache);

                assemblyManager = new AssemblyManager();
                // References are resolved through a wrapper around this same manager. Assemblies
                // loaded to satisfy a reference therefore get the same changed-file prompt as
                // files the user opens, and resolution is marshalled onto the container's thread.
                assemblyManager.Resolver = new MarshallingAssemblyResolver(m_windowManager, topLevelContainer, new AssemblyManagerWrapper(assemblyManager, this), assemblyCache, m_configurationManager[StringTable.GetString(9854)]);
                // A load reloads the tree; an unload also hides every pane first.
                assemblyManager.AssemblyLoaded += new EventHandler(this.OnAssemblyLoaded);
                assemblyManager.AssemblyUnloaded += new EventHandler(this.OnAssemblyUnloaded);
                m_services.Add(typeof(IAssemblyManager), assemblyManager);

                itemSource = new ItemSource();
                itemSource.LoadConfiguration(m_configurationManager[StringTable.GetString(10759)]);
                m_services.Add(typeof(IListNotifier), itemSource);

                pluginHost = new PluginHost(this);
                m_services.Add(typeof(IAddinManager), pluginHost);

                assemblyListView = new AssemblyListView(itemSource, assemblyCache, assemblyManager, m_assemblyBrowser, m_windowManager, commandBarManager);
                // Each pane is added under a string-table key with a second string.
                // ShowAssemblyList, ShowSearch and RegisterPath find panes again by those same
                // keys.
                m_windowManager.Windows.Add(StringTable.GetString(10780), assemblyListView, StringTable.GetString(10801));

                searchPanel = new SearchPanel(assemblyManager, m_assemblyBrowser, m_windowManager, commandBarManager, visibilityConfiguration);
                m_windowManager.Windows.Add(StringTable.GetString(10814), searchPanel, StringTable.GetString(10831));

                browserPanel = new BrowserPanel(m_assemblyBrowser, assemblyManager, languageManager, translatorManager, commandBarManager, m_configurationManager, symbols);
                browserPanel.SetVisibilityConfiguration(visibilityConfiguration);
                m_windowManager.Windows.Add(StringTable.GetString(9954), browserPanel, StringTable.GetString(10840));

                assemblyBrowserPanel = new AssemblyBrowserPanel(m_assemblyBrowser, assemblyManager, commandBarManager, m_windowManager);
                m_windowManager.Windows.Add(StringTable.GetString(9437), assemblyBrowserPanel, StringTable.GetString(10857));

                // The menus and toolbar are built only now, after the language manager is
                // registered, because the toolbar's language box is made from that service.
                this.LoadCommandBarLocalization(commandBarManager.CommandBars[StringTable.GetString(10712)]);
                this.LoadToolBarLocalization(commandBarManager.CommandBars[StringTable.GetString(10725)]);

                m_noAddins = noAddins;
                if (!noAddins)
                {
                    this.LoadPluginWindows();
                }

                // This runs whether or not add-ins are loaded, and after every built-in language
                // is registered, so a saved language name can be matched.
                this.LoadPluginLanguages();

                // Each insert goes to index 0, so the final order is the language page, the view
                // page, the font page, then the password page added earlier. The font page also
                // receives two option values from the command line.
                propertyPageManager.OptionsPages.Insert(0, new FontPropertyPage(m_configurationManager, m_windowManager, m_documentManager, this.OpenParameter(StringTable.GetString(10870)), this.OpenParameter(StringTable.GetString(10883))));
                propertyPageManager.OptionsPages.Insert(0, new ViewOptionsPage(m_configurationManager));
                propertyPageManager.OptionsPages.Insert(0, new LanguageOptionsPage(m_configurationManager, languageManager));

                // The title starts as just the localized product name; LoadAssemblyList adds the
                // group name when the window loads.
                this.UpdateTitle(string.Empty);

                // Giving this option makes construction fail with NotSupportedException. The catch
                // below reports it and rethrows it to the caller.
                if (this.OpenParameter(StringTable.GetString(10896)) != null)
                {
                    throw new NotSupportedException();
                }

                // Hooked only on a full start and removed by Dispose. On each idle pass the
                // enabled states of the toolbar items are refreshed.
                Application.Idle += new EventHandler(this.OnApplicationIdle);
            }
            catch (Exception exception)
            {
                // Every exception is reported with a number and all the locals and arguments, then
                // rethrown unchanged. The same pattern wraps most methods below.
                ExceptionReporter.Report(exception, 692, new object[]
                {
                    assemblyLocation, writer, processPath, flag2, num, path, symbols, propertyPageManager,
                    pathRegistry, addinInstaller, validateSetup, commitSetup, commandBarManager, form,
                    mainWindow, splitter, contentControl, topLevelContainer, visibilityConfiguration,
                    languageManager, translatorManager, ilLanguage, csharpLanguage, csharpLanguage2,
                    csharpLanguage3, csharpLanguage4, csharpLanguage5, languageDefinition, assemblyCache,
                    assemblyManager, itemSource, pluginHost, assemblyListView, searchPanel, browserPanel,
                    assemblyBrowserPanel, controls, this, windowManager, noAddins
                });
                throw;
            }
        }

        /// <summary>
        /// Removes the idle handler and drops the service table and the main references. Afterwards
        /// EnsureValid throws ObjectDisposedException, and GetService, indexing a null table,
        /// throws as well. The services themselves are not disposed here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Application.Idle -= new EventHandler(this.OnApplicationIdle);

                m_assemblyBrowser = null;
                m_services = null;
                m_windowManager = null;
                m_documentManager = null;
            }
            catch(Exception e)
            {
                ExceptionReporter.Report(e, 693, this);
                throw;
            }
        }

        public object GetService(Type type)
        {
            try
            {
                // Returns the object registered for exactly this Type. A Hashtable indexer gives
                // null for a missing key, so a type never added yields null, and most callers cast
                // the result directly.
                return m_services[type];
            }
            catch(Exception e)
            {
                ExceptionReporter.Report(e, 694, this, type);
                throw;
            }
        }

        /// <summary>
        /// Installs through the setup service when one is registered. Then, if a window manager is
        /// left, it runs the message loop on it as a Form until the window closes. Early-exit
        /// starts leave the window manager null, so Run returns without showing anything.
        /// </summary>
        public void Run()
        {
            IVisualStudioSetup setup = null;
            try
            {
                setup = this.GetService(typeof(IVisualStudioSetup)) as IVisualStudioSetup;
                if (setup != null)
                {
                    setup.Install();
                }
                if (m_windowManager != null)
                {
                    // Application.Run blocks until the form closes; Load and Closed fire within
                    // this call.
                    Application.Run((Form) m_windowManager);
                }
            }
            catch(Exception e)
            {
                ExceptionReporter.Report(e, 695, setup, this);
                throw;
            }
        }

        private void OnActiveLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Writes the active item again in the new language.
                this.UpdateActiveLanguage();
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 714, this, sender, e);
                throw;
            }
        }

        private void OnAssemblyLoaded(object sender, EventArgs e)
        {
            try
            {
                // The tree reloads so that the new assembly appears in it.
                m_assemblyBrowser.Reload();
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 715, this, sender, e);
                throw;
            }
        }

        /// <summary>
        /// Every pane is hidden before the tree reloads, whatever the pane was showing.
        /// </summary>
        private void OnAssemblyUnloaded(object sender, EventArgs e)
        {
            IWindow window = null;
            IEnumerator enumerator = null;
            IDisposable disposable = null;
            try
            {
                enumerator = m_windowManager.Windows.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        window = (IWindow) enumerator.Current;
                        window.Visible = false;
                    }
                }
                finally
                {
                    disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                m_assemblyBrowser.Reload();
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 716, window, enumerator, disposable, this, sender, e);
                throw;
            }
        }

        /// <summary>
        /// Handler given to the code view in the constructor; the target the view reports becomes
        /// the tree's active item.
        /// </summary>
        private void OnDocumentSelectionChanging(object sender, TargetCancelEventArgs e)
        {
            IAssemblyBrowser assemblyBrowser = null;
            try
            {
                assemblyBrowser = (IAssemblyBrowser) this.GetService(typeof(IAssemblyBrowser));
                assemblyBrowser.ActiveItem = e.Target;
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 717, assemblyBrowser, this, sender, e);
                throw;
            }
        }

        /// <summary>
        /// Builds the main menu: four menus whose buttons each carry a command string. Commands
        /// that also appear on the toolbar use the same strings and shortcuts, so both routes end
        /// in the same command.
        /// </summary>
        private void LoadCommandBarLocalization(ICommandBar commandBar)
        {
            ICommandBarMenu fileMenu = null;
            ICommandBarMenu viewMenu = null;
            ICommandBarMenu toolsMenu = null;
            ICommandBarMenu helpMenu = null;
            try
            {
                IComposablePathRegistry pathRegistry = (IComposablePathRegistry) this.GetService(typeof(IComposablePathRegistry));
                // CreateMenu also hooks OnDropDown, so each item's enabled state is checked when
                // the menu opens; the second string is the menu's description.
                fileMenu = this.CreateMenu(commandBar, StringTable.GetString(12044), StringTable.GetString(12053));
                this.CreateButton(fileMenu, ImageStrip.GetIcon1(), StringTable.GetString(12062), Keys.Control | Keys.O, StringTable.GetString(10909));
                this.CreateButton(fileMenu, null, StringTable.GetString(12075), Keys.None, StringTable.GetString(10938));
                this.CreateButton(fileMenu, null, StringTable.GetString(12096), Keys.Control | Keys.L, StringTable.GetString(10967));
                this.CreateButton(fileMenu, ImageStrip.GetIcon6(), StringTable.GetString(9116), Keys.None, StringTable.GetString(10996));
                fileMenu.Items.AddSeparator();
                this.CreateButton(fileMenu, null, StringTable.GetString(12117), Keys.None, StringTable.GetString(11025));
                viewMenu = this.CreateMenu(commandBar, StringTable.GetString(12126), StringTable.GetString(12135));
                this.CreateButton(viewMenu, ImageStrip.GetBrowseIcon(), StringTable.GetString(12144), Keys.F2, StringTable.GetString(11050));
                this.CreateButton(viewMenu, ImageStrip.GetIcon12(), StringTable.GetString(12161), Keys.F3, StringTable.GetString(11079));
                viewMenu.Items.AddSeparator();
                this.CreateButton(viewMenu, ImageStrip.GetRefreshIcon(), StringTable.GetString(12174), Keys.F5, StringTable.GetString(11104));
                viewMenu.Items.AddSeparator();
                this.CreateButton(viewMenu, ImageStrip.GetBackIcon(), StringTable.GetString(12187), Keys.Alt | Keys.Left, StringTable.GetString(12196));
                this.CreateButton(viewMenu, ImageStrip.GetForwardIcon(), StringTable.GetString(12229), Keys.Alt | Keys.Right, StringTable.GetString(12242));
                viewMenu.Items.AddSeparator();
                this.CreateButton(viewMenu, null, StringTable.GetString(12279), Keys.None, StringTable.GetString(11133));
                this.CreateButton(viewMenu, ImageStrip.Properties, StringTable.GetString(12296), Keys.None, StringTable.GetString(11158));
                toolsMenu = this.CreateMenu(commandBar, StringTable.GetString(12313), StringTable.GetString(12322));
                this.CreateButton(toolsMenu, ImageStrip.GetCodeIcon(), StringTable.GetString(12331), Keys.Space, StringTable.GetString(12348));
                this.CreateButton(toolsMenu, null, StringTable.GetString(12385), Keys.Control | Keys.R, StringTable.GetString(12398));
                toolsMenu.Items.AddSeparator();
                this.CreateButton(toolsMenu, null, StringTable.GetString(12431), Keys.Control | Keys.I, StringTable.GetString(11187));
                toolsMenu.Items.AddSeparator();
                this.CreateButton(toolsMenu, null, StringTable.GetString(12460), Keys.Control | Keys.G, StringTable.GetString(12477));
                this.CreateButton(toolsMenu, null, StringTable.GetString(12506), Keys.Control | Keys.M, StringTable.GetString(12523));
                helpMenu = this.CreateMenu(commandBar, StringTable.GetString(12552), StringTable.GetString(12561));
                this.CreateButton(helpMenu, ImageStrip.GetIcon37(), StringTable.GetString(12570), Keys.F1, StringTable.GetString(11224));
                this.CreateButton(helpMenu, ImageStrip.GetWebIcon(), StringTable.GetString(12587), Keys.None, StringTable.GetString(11257));
                this.CreateButton(helpMenu, null, StringTable.GetString(12612), Keys.None, StringTable.GetString(11290));
                helpMenu.Items.AddSeparator();
                this.CreateButton(helpMenu, null, StringTable.GetString(12637), Keys.None, StringTable.GetString(11327));
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 718, fileMenu, viewMenu, toolsMenu, helpMenu, this, commandBar);
                throw;
            }
        }

        /// <summary>
        /// Builds the toolbar from the same command strings as the menus, plus a language combo
        /// box. It does nothing when given null.
        /// </summary>
        private void LoadToolBarLocalization(ICommandBar commandBar)
        {
            LanguageManager languageManager = null;
            try
            {
                if (commandBar != null)
                {
                    IComposablePathRegistry pathRegistry = (IComposablePathRegistry) this.GetService(typeof(IComposablePathRegistry));
                    languageManager = (LanguageManager) this.GetService(typeof(ILanguageManager));
                    this.CreateButton(commandBar, ImageStrip.GetBackIcon(), StringTable.GetString(12187), Keys.Alt | Keys.Left, StringTable.GetString(12196));
                    this.CreateButton(commandBar, ImageStrip.GetForwardIcon(), StringTable.GetString(12229), Keys.Alt | Keys.Right, StringTable.GetString(12242));
                    commandBar.Items.AddSeparator();
                    this.CreateButton(commandBar, ImageStrip.GetIcon1(), StringTable.GetString(12062), Keys.Control | Keys.O, StringTable.GetString(10909));
                    this.CreateButton(commandBar, ImageStrip.GetRefreshIcon(), StringTable.GetString(12174), Keys.F5, StringTable.GetString(11104));
                    commandBar.Items.AddSeparator();
                    this.CreateButton(commandBar, ImageStrip.GetBrowseIcon(), StringTable.GetString(12144), Keys.F2, StringTable.GetString(11050));
                    this.CreateButton(commandBar, ImageStrip.GetIcon12(), StringTable.GetString(12161), Keys.F3, StringTable.GetString(11079));
                    this.CreateButton(commandBar, ImageStrip.Properties, StringTable.GetString(12296), Keys.None, StringTable.GetString(11158));
                    // The combo box is given the language manager fetched above, cast to the
                    // concrete LanguageManager type that the constructor registers.
                    commandBar.Items.AddComboBox(StringTable.GetString(12670), new LanguageComboBox(languageManager));
                    commandBar.Items.AddSeparator();
                    this.CreateButton(commandBar, ImageStrip.GetWebIcon(), StringTable.GetString(12683), Keys.None, StringTable.GetString(11257));
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 719, languageManager, this, commandBar);
                throw;
            }
        }

        /// <summary>
        /// Adds a menu and hooks OnDropDown to it, returning the menu so that buttons can be added.
        /// </summary>
        private ICommandBarMenu CreateMenu(ICommandBar commandBar, string text, string description)
        {
            ICommandBarMenu menu = null;
            try
            {
                menu = commandBar.Items.AddMenu(text, description);
                menu.DropDown += new EventHandler(this.OnDropDown);
                return menu;
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 720, menu, this, commandBar, text, description);
                throw;
            }
        }

        /// <summary>
        /// Before a menu opens, each item whose Value is a string command is enabled only if the
        /// path registry reports that command registered. Items without a string Value keep their
        /// state.
        /// </summary>
        private void OnDropDown(object sender, EventArgs e)
        {
            ICommandBarMenu menu = null;
            IComposablePathRegistry pathRegistry = null;
            ICommandBarItem item = null;
            string str = null;
            IEnumerator enumerator = null;
            IDisposable disposable = null;
            try
            {
                menu = (ICommandBarMenu) sender;
                pathRegistry = (IComposablePathRegistry) this.GetService(typeof(IComposablePathRegistry));
                enumerator = menu.Items.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        item = (ICommandBarItem) enumerator.Current;
                        if ((item.Value != null) && (item.Value is string))
                        {
                            str = (string) item.Value;
                            item.Enabled = pathRegistry.IsPathRegistered(str);
                        }
                    }
                }
                finally
                {
                    disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 721, menu, pathRegistry, item, str, enumerator, disposable, this, sender, e);
                throw;
            }
        }

        /// <summary>
        /// Every button shares OnCommandBarButtonClicked, and Value holds the command string that
        /// handler forwards.
        /// </summary>
        private void CreateButton(ICommandBar commandBar, Image image, string text, Keys shortcut, string value)
        {
            ICommandBarButton button = null;
            try
            {
                button = commandBar.Items.AddButton(text, image, new EventHandler(this.OnCommandBarButtonClicked), shortcut);
                button.Value = value;
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 722, button, this, commandBar, image, text, shortcut, value);
                throw;
            }
        }

        /// <summary>
        /// A clicked button's command is passed to the path registry's RegisterPath; a button whose
        /// Value is null does nothing. A Value that is not a string fails the cast and is reported.
        /// </summary>
        private void OnCommandBarButtonClicked(object sender, EventArgs e)
        {
            ICommandBarButton button = null;
            IComposablePathRegistry pathRegistry = null;
            string str = null;
            try
            {
                button = (ICommandBarButton) sender;
                if (button.Value != null)
                {
                    pathRegistry = (IComposablePathRegistry) this.GetService(typeof(IComposablePathRegistry));
                    str = (string) button.Value;
                    pathRegistry.RegisterPath(str);
                }
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 723, button, pathRegistry, str, this, sender, e);
                throw;
            }
        }

        /// <summary>
        /// On each idle pass, toolbar items are enabled or disabled the way OnDropDown does it for
        /// menus. Only the bar whose Identifier equals the toolbar name is visited; menus are
        /// checked when they open.
        /// </summary>
        private void OnApplicationIdle(object sender, EventArgs e)
        {
            IComposablePathRegistry pathRegistry = null;
            ICommandBarManager commandBarManager = null;
            ICommandBar commandBar = null;
            ICommandBarItem commandBarItem = null;
            string str = null;
            IEnumerator enumerator = null;
            IEnumerator enumerator2 = null;
            IDisposable disposable = null;
            try
            {
                pathRegistry = (IComposablePathRegistry) this.GetService(typeof(IComposablePathRegistry));
                commandBarManager = (ICommandBarManager) this.GetService(typeof(ICommandBarManager));
                enumerator = commandBarManager.CommandBars.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        commandBar = (ICommandBar) enumerator.Current;
                        // Compared with the same string the toolbar was created under.
                        if (commandBar.Identifier == StringTable.GetString(10725))
                        {
                            enumerator2 = commandBar.Items.GetEnumerator();
                            try
                            {
                                while (enumerator2.MoveNext())
                                {
                                    commandBarItem = (ICommandBarItem) enumerator2.Current;
                                    if ((commandBarItem.Value != null) && (commandBarItem.Value is string))
                                    {
                                        str = (string) commandBarItem.Value;
                                        commandBarItem.Enabled = pathRegistry.IsPathRegistered(str);
                                    }
                                }
                            }
                            finally
                            {
                                disposable = enumerator2 as IDisposable;
                                if (disposable != null)
                                {
                                    disposable.Dispose();
                                }
                            }
                        }
                    }
                }
                finally
                {
                    disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 724, new object[] { pathRegistry, commandBarManager, commandBar, commandBarItem, str, enumerator, enumerator2, disposable, this, sender, e });
                throw;
            }
        }

        /// <summary>
        /// Opens every file that matches fileName, which may hold wildcards in its last part. The
        /// directory part, or the current directory when there is none, is searched for the
        /// file-name pattern; "*.dll" searches the current directory for DLLs. Each assembly that
        /// loads becomes the active item in turn, so the last one ends selected.
        /// </summary>
        private void LoadFiles(string fileName)
        {
            IAssemblyBrowser assemblyBrowser = null;
            IAssemblyManager assemblyManager = null;
            string directory = null;
            ArgumentException exception = null;
            string pattern = null;
            ArgumentException exception2 = null;
            string[] files = null;
            ArgumentException exception3 = null;
            DirectoryNotFoundException exception4 = null;
            NotSupportedException exception5 = null;
            IOException exception6 = null;
            string file = null;
            IAssembly assembly = null;
            int index = 0;
            try
            {
                assemblyBrowser = (IAssemblyBrowser) this.GetService(typeof(IAssemblyBrowser));
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                // Loads go through the wrapper, so a file that differs from an already loaded copy
                // makes the user choose.
                assemblyManager = new AssemblyManagerWrapper(assemblyManager, this);

                directory = string.Empty;
                try
                {
                    directory = Path.GetDirectoryName(fileName);
                }
                catch (ArgumentException argumentException)
                {
                    exception = argumentException;
                    MessageBox.Show(null, exception.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // GetDirectoryName returns an empty string for a bare file name, and the empty
                // initial value remains when it threw; both cases fall back to the current
                // directory.
                if ((directory == null) || (directory.Length == 0))
                {
                    directory = Environment.CurrentDirectory;
                }

                pattern = string.Empty;
                try
                {
                    pattern = Path.GetFileName(fileName);
                }
                catch (ArgumentException argumentException)
                {
                    exception2 = argumentException;
                    MessageBox.Show(null, exception2.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Starts empty so that each caught failure below leaves zero files to load instead
                // of a null array. The error is shown in a message box and the method carries on.
                files = new string[0];
                try
                {
                    files = Directory.GetFiles(directory, pattern);
                }
                catch (ArgumentException argumentException)
                {
                    exception3 = argumentException;
                    MessageBox.Show(null, exception3.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (DirectoryNotFoundException directoryNotFoundException)
                {
                    exception4 = directoryNotFoundException;
                    MessageBox.Show(null, exception4.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (NotSupportedException notSupportedException)
                {
                    exception5 = notSupportedException;
                    MessageBox.Show(null, exception5.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (IOException ioException)
                {
                    exception6 = ioException;
                    MessageBox.Show(null, exception6.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                for (index = 0; index < files.Length; index++)
                {
                    file = files[index];
                    assembly = assemblyManager.LoadFile(file);
                    // When loading gives null, the current selection is left alone.
                    if (assembly != null)
                    {
                        assemblyBrowser.ActiveItem = assembly;
                    }
                }
            }
            catch (Exception exception7)
            {
                ExceptionReporter.Report(exception7, 725, new object[] { assemblyBrowser, assemblyManager, directory, exception, pattern, exception2, files, exception3, exception4, exception5, exception6, file, assembly, files, index, this, fileName });
                throw;
            }
        }

        /// <summary>
        /// Saves the open files into the selected group first, so they are kept. It then reads the
        /// groups from the settings and then from the file, writes the result back, and loads the
        /// selected group.
        /// </summary>
        private void ImportAssemblyList(string fileName)
        {
            PathGroupCollection groups = null;
            try
            {
                this.SaveAssemblyList();
                groups = new PathGroupCollection();
                groups.LoadConfiguration(m_configurationManager);
                groups.LoadFromFile(fileName);
                groups.SaveConfiguration(m_configurationManager);
                this.LoadAssemblyList();
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 726, groups, this, fileName);
                throw;
            }
        }

        /// <summary>
        /// Restores the assembly session from the settings: comparer, symbols, cache folders, then
        /// the files of the selected group. A full garbage collection runs before and after the
        /// loads.
        /// </summary>
        private void LoadAssemblyList()
        {
            IAssemblyManager assemblyManager = null;
            IConfiguration configuration = null;
            IConfiguration browserConfiguration = null;
            string[] defaultDirectories = null;
            IAssemblyCache assemblyCache = null;
            IConfiguration cacheConfiguration = null;
            bool changed = false;
            ArrayList directories = null;
            int index = 0;
            string directory = null;
            PathGroupCollection groups = null;
            int fileIndex = 0;
            string fileName = null;
            PathGroupCollection selectedGroups = null;
            PathsDialog dialog = null;
            string selectedFile = null;
            IAssemblyComparer comparer = null;
            object[] args = null;
            StringEnumerator enumerator = null;
            try
            {
                GC.Collect();
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                configuration = m_configurationManager[StringTable.GetString(9854)];
                comparer = null;
                // A comparer that matches references by name and culture only is installed unless
                // the setting equals the string it is tested against; in that case the comparer is
                // set to null.
                if (configuration.GetProperty(StringTable.GetString(12704), StringTable.GetString(11426)) != StringTable.GetString(12733))
                {
                    comparer = new AssemblyReferenceComparer();
                }
                assemblyManager.Comparer = comparer;

                browserConfiguration = m_configurationManager[StringTable.GetString(10840)];
                // Symbols is on when the setting holds the tested value, and also when the setting
                // is absent, because that same value is the default.
                assemblyManager.Symbols = browserConfiguration.GetProperty(StringTable.GetString(12742), StringTable.GetString(12733)) == StringTable.GetString(12733);

                defaultDirectories = new string[]
                {
                    StringTable.GetString(12759),
                    StringTable.GetString(12796),
                    StringTable.GetString(12845),
                    StringTable.GetString(12886)
                };
                assemblyCache = (IAssemblyCache) this.GetService(typeof(IAssemblyCache));
                // The four built-in folders are appended on every call. CloseAssemblies empties
                // the list, so a refresh, which closes before loading, does not repeat them.
                assemblyCache.Directories.AddRange(defaultDirectories);

                cacheConfiguration = m_configurationManager[StringTable.GetString(12935)];
                // Only when the section has the property tested here are saved folders read, under
                // keys "0", "1", … until the first missing index. If both saved folders are
                // built-ins, the list stays as it is; one extra folder makes the whole saved list,
                // in its saved order, replace it.
                if (cacheConfiguration.HasProperty(StringTable.GetString(1856)))
                {
                    changed = false;
                    directories = new ArrayList();
                    index = 0;
                    while (cacheConfiguration.HasProperty(index.ToString(CultureInfo.InvariantCulture)))
                    {
                        directory = cacheConfiguration.GetProperty(index.ToString(CultureInfo.InvariantCulture));
                        directories.Add(directory);
                        index++;
                        if (Array.IndexOf(defaultDirectories, directory) == -1)
                        {
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        assemblyCache.Directories.Clear();
                        assemblyCache.Directories.AddRange(directories);
                    }
                }

                groups = new PathGroupCollection();
                groups.LoadConfiguration(m_configurationManager);
                // The title shows the selected group; an empty name shows only the product name.
                this.UpdateTitle(groups.Selected.Name);
                // Files of the selected group load through the unwrapped manager, so no
                // changed-file prompt appears here.
                if (groups.Selected.Locations.Count > 0)
                {
                    for (fileIndex = 0; fileIndex < groups.Selected.Locations.Count; fileIndex++)
                    {
                        fileName = groups.Selected.Locations[fileIndex];
                        assemblyManager.LoadFile(fileName);
                    }
                }
                else
                {
                    // An empty group offers the default groups in a dialog titled with the group's
                    // name, or a fallback string when the name is empty. On OK the files of the
                    // chosen group are loaded; on cancel, or when no group is selected, nothing is
                    // loaded.
                    selectedGroups = PathGroupCollection.CreateDefault();
                    dialog = new PathsDialog();
                    args = new object[] { (groups.Selected.Name.Length == 0) ? StringTable.GetString(12993) : groups.Selected.Name };
                    dialog.Text = string.Format(CultureInfo.InvariantCulture, StringTable.GetString(12956), args);
                    dialog.HeaderText = StringTable.GetString(13006);
                    dialog.Groups = selectedGroups;
                    if (dialog.ShowDialog(m_windowManager as IWin32Window) == DialogResult.OK)
                    {
                        selectedGroups = dialog.Groups;
                        if (selectedGroups.Selected != null)
                        {
                            enumerator = selectedGroups.Selected.Locations.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                selectedFile = enumerator.Current;
                                assemblyManager.LoadFile(selectedFile);
                            }
                        }
                    }
                }
                GC.Collect();
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 727, new object[] { assemblyManager, configuration, browserConfiguration, defaultDirectories, assemblyCache, cacheConfiguration, changed, directories, index, directory, groups, fileIndex, fileName, selectedGroups, dialog, selectedFile, comparer, defaultDirectories, args, enumerator, this });
                throw;
            }
        }

        /// <summary>
        /// Writes the session back. The selected group's files are replaced by the Location of each
        /// loaded assembly, in the manager's order. The cache section is cleared and rewritten
        /// under keys "0" to n-1. It must run before CloseAssemblies, which empties both sources.
        /// </summary>
        private void SaveAssemblyList()
        {
            IAssemblyManager assemblyManager = null;
            PathGroupCollection groups = null;
            int index = 0;
            IAssemblyCache assemblyCache = null;
            IConfiguration configuration = null;
            int directoryIndex = 0;
            try
            {
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                groups = new PathGroupCollection();
                groups.LoadConfiguration(m_configurationManager);
                groups.Selected.Locations.Clear();
                for (index = 0; index < ((ICollection) assemblyManager.Assemblies).Count; index++)
                {
                    groups.Selected.Locations.Add(((IAssemblyLocation) assemblyManager.Assemblies[index]).Location);
                }
                groups.SaveConfiguration(m_configurationManager);

                assemblyCache = (IAssemblyCache) this.GetService(typeof(IAssemblyCache));
                configuration = m_configurationManager[StringTable.GetString(12935)];
                configuration.Clear();
                for (directoryIndex = 0; directoryIndex < ((ICollection) assemblyCache.Directories).Count; directoryIndex++)
                {
                    configuration.SetProperty(directoryIndex.ToString(CultureInfo.InvariantCulture), assemblyCache.Directories[directoryIndex]);
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 728, assemblyManager, groups, index, assemblyCache, configuration, directoryIndex, this);
                throw;
            }
        }

        /// <summary>
        /// Unloads from the last index down, so removing one assembly never shifts another still to
        /// be visited. It then empties the cache folder list, which LoadAssemblyList refills.
        /// </summary>
        private void CloseAssemblies()
        {
            IAssemblyManager assemblyManager = null;
            int index = 0;
            IAssemblyCache assemblyCache = null;
            try
            {
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                for (index = ((ICollection) assemblyManager.Assemblies).Count - 1; index >= 0; index--)
                {
                    assemblyManager.Unload(assemblyManager.Assemblies[index]);
                }
                assemblyCache = (IAssemblyCache) this.GetService(typeof(IAssemblyCache));
                assemblyCache.Directories.Clear();
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 729, assemblyManager, index, assemblyCache, this);
                throw;
            }
        }

        /// <summary>
        /// Reads add-in locations under keys "0", "1", … up to the first gap and loads them all in
        /// one call. Nothing is loaded unless the section has the property tested first.
        /// </summary>
        private void LoadPluginWindows()
        {
            IAddinManager addinManager = null;
            IConfiguration configuration = null;
            ArrayList list = null;
            int index = 0;
            string str = null;
            string[] strArray = null;
            try
            {
                addinManager = (IAddinManager) this.GetService(typeof(IAddinManager));
                configuration = m_configurationManager[StringTable.GetString(13091)];
                if (configuration.HasProperty(StringTable.GetString(1856)))
                {
                    list = new ArrayList();
                    index = 0;
                    while (configuration.HasProperty(index.ToString(CultureInfo.InvariantCulture)))
                    {
                        str = configuration.GetProperty(index.ToString(CultureInfo.InvariantCulture));
                        list.Add(str);
                        index++;
                    }
                    strArray = new string[list.Count];
                    list.CopyTo(strArray, 0);
                    addinManager.Load(strArray);
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 730, addinManager, configuration, list, index, str, strArray, this);
                throw;
            }
        }

        /// <summary>
        /// Clears the add-in section and writes each add-in's Location under its index; GetAddins
        /// is called again at every step.
        /// </summary>
        private void SavePluginAppLocations()
        {
            IConfiguration configuration = null;
            IAddinManager addinManager = null;
            int index = 0;
            try
            {
                configuration = m_configurationManager[StringTable.GetString(13091)];
                configuration.Clear();
                addinManager = (IAddinManager) this.GetService(typeof(IAddinManager));
                for (index = 0; index < ((ICollection) addinManager.GetAddins()).Count; index++)
                {
                    configuration.SetProperty(index.ToString(CultureInfo.InvariantCulture), addinManager.GetAddins()[index].Location);
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 731, configuration, addinManager, index, this);
                throw;
            }
        }

        /// <summary>
        /// Unloads from the last index down so that indexes stay valid as the list shrinks.
        /// </summary>
        private void UnloadPluginWindows()
        {
            IAddinManager addinManager = null;
            int index = 0;
            try
            {
                addinManager = (IAddinManager) this.GetService(typeof(IAddinManager));
                for (index = ((ICollection) addinManager.GetAddins()).Count - 1; index >= 0; index--)
                {
                    addinManager.Unload(addinManager.GetAddins()[index]);
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 732, addinManager, index, this);
                throw;
            }
        }

        /// <summary>
        /// Restores the saved active language by name. Every language is compared, so if two share
        /// the name the later one wins. A missing or unmatched name leaves the C# language set in
        /// the constructor.
        /// </summary>
        private void LoadPluginLanguages()
        {
            IConfiguration configuration = null;
            ILanguageManager languageManager = null;
            string name = null;
            int index = 0;
            ILanguage language = null;
            try
            {
                configuration = m_configurationManager[StringTable.GetString(13108)];
                languageManager = (ILanguageManager) this.GetService(typeof(ILanguageManager));
                name = configuration.GetProperty(StringTable.GetString(13129));
                if (name != null)
                {
                    index = 0;
                    while (index < ((ICollection) languageManager.Languages).Count)
                    {
                        language = languageManager.Languages[index];
                        if (name == language.Name)
                        {
                            languageManager.ActiveLanguage = language;
                        }
                        index++;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 733, configuration, languageManager, name, index, language, this);
                throw;
            }
        }

        /// <summary>
        /// Replaces the language section with a single entry: the name of the language active now.
        /// </summary>
        private void SyncActiveLanguageConfiguration()
        {
            IConfiguration configuration = null;
            ILanguageManager languageManager = null;
            try
            {
                configuration = m_configurationManager[StringTable.GetString(13108)];
                configuration.Clear();
                languageManager = (ILanguageManager) this.GetService(typeof(ILanguageManager));
                configuration.SetProperty(StringTable.GetString(13129), languageManager.ActiveLanguage.Name);
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 734, configuration, languageManager, this);
                throw;
            }
        }

        /// <summary>
        /// Lets the user pick several files and loads each through the wrapper. If the dialog fails
        /// to show, the error is displayed and result stays None, so nothing loads.
        /// </summary>
        private void OpenFileSystemFile()
        {
            IAssemblyManager assemblyManager = null;
            OpenFileDialog dialog = null;
            DialogResult result = DialogResult.None;
            InvalidOperationException exception = null;
            SystemException exception2 = null;
            string fileName = null;
            string[] fileNames = null;
            int index = 0;
            try
            {
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                assemblyManager = new AssemblyManagerWrapper(assemblyManager, this);
                dialog = new OpenFileDialog();
                dialog.Title = StringTable.GetString(13150);
                dialog.Filter = Localizer.Localize(StringTable.GetString(9189));
                dialog.Multiselect = true;
                result = DialogResult.None;
                try
                {
                    result = dialog.ShowDialog(m_windowManager as IWin32Window);
                }
                catch (InvalidOperationException exception3)
                {
                    exception = exception3;
                    MessageBox.Show(null, exception.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (SystemException exception4)
                {
                    exception2 = exception4;
                    MessageBox.Show(null, exception2.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (result == DialogResult.OK)
                {
                    fileNames = dialog.FileNames;
                    for (index = 0; index < fileNames.Length; index++)
                    {
                        fileName = fileNames[index];
                        assemblyManager.LoadFile(fileName);
                    }
                }
            }
            catch (Exception exception5)
            {
                ExceptionReporter.Report(exception5, 735, assemblyManager, dialog, result, exception, exception2, fileName, fileNames, index, this);
                throw;
            }
        }

        /// <summary>
        /// Shows the assembly cache dialog and loads each selected location, through a fresh
        /// wrapper for every file.
        /// </summary>
        private void OpenFromCache()
        {
            IAssemblyCache assemblyCache = null;
            AssemblyCacheDialog dialog = null;
            string fileName = null;
            IAssemblyManager assemblyManager = null;
            IEnumerator enumerator = null;
            IDisposable disposable = null;
            try
            {
                assemblyCache = (IAssemblyCache) this.GetService(typeof(IAssemblyCache));
                dialog = new AssemblyCacheDialog(assemblyCache);
                if (dialog.ShowDialog(m_windowManager as IWin32Window) == DialogResult.OK)
                {
                    enumerator = dialog.GetSelectedLocations().GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            fileName = (string) enumerator.Current;
                            assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                            assemblyManager = new AssemblyManagerWrapper(assemblyManager, this);
                            assemblyManager.LoadFile(fileName);
                        }
                    }
                    finally
                    {
                        disposable = enumerator as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 736, assemblyCache, dialog, fileName, assemblyManager, enumerator, disposable, this);
                throw;
            }
        }

        /// <summary>
        /// Saves the list first so the dialog edits the current files. On OK every assembly closes,
        /// the edited groups replace those in the settings, and the selected group loads. On cancel
        /// the open assemblies stay as they were.
        /// </summary>
        private void ShowPathsDialog()
        {
            PathGroupCollection groups = null;
            PathsDialog dialog = null;
            try
            {
                this.SaveAssemblyList();
                groups = new PathGroupCollection();
                groups.LoadConfiguration(m_configurationManager);
                dialog = new PathsDialog();
                dialog.Text = StringTable.GetString(13171);
                dialog.HeaderText = StringTable.GetString(13204);
                dialog.EditMode = true;
                dialog.Groups = groups;
                dialog.AcceptButtonText = StringTable.GetString(13253);
                dialog.CancelButtonText = StringTable.GetString(13266);
                if (dialog.ShowDialog(m_windowManager as IWin32Window) == DialogResult.OK)
                {
                    this.CloseAssemblies();
                    dialog.Groups.SaveConfiguration(m_configurationManager);
                    this.LoadAssemblyList();
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 737, groups, dialog, this);
                throw;
            }
        }

        /// <summary>
        /// Unloads each assembly picked in the list dialog; nothing changes unless the dialog ends
        /// with OK.
        /// </summary>
        private void UnloadAssemblies()
        {
            IAssemblyManager assemblyManager = null;
            AssemblyListDialog dialog = null;
            IAssembly assembly = null;
            IEnumerator enumerator = null;
            IDisposable disposable = null;
            try
            {
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                dialog = new AssemblyListDialog(assemblyManager);
                if (dialog.ShowDialog(m_windowManager as IWin32Window) == DialogResult.OK)
                {
                    enumerator = dialog.GetSelectedAssemblies().GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            assembly = (IAssembly) enumerator.Current;
                            assemblyManager.Unload(assembly);
                        }
                    }
                    finally
                    {
                        disposable = enumerator as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 738, assemblyManager, dialog, assembly, enumerator, disposable, this);
                throw;
            }
        }

        /// <summary>
        /// Settings are saved by OnWindowClosed, which the constructor attaches to the window
        /// manager's Closed event.
        /// </summary>
        private void Exit()
        {
            try
            {
                if (m_windowManager != null)
                {
                    m_windowManager.Close();
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 739, this);
                throw;
            }
        }

        /// <summary>
        /// Finds the search window by the key it was added under, shows it, and activates the
        /// SearchPanel it holds. The cast fails if that content is of another type.
        /// </summary>
        private void ShowSearch()
        {
            SearchPanel searchPanel = null;
            try
            {
                m_windowManager.Windows[StringTable.GetString(10814)].Visible = true;
                searchPanel = (SearchPanel) m_windowManager.Windows[StringTable.GetString(10814)].Content;
                searchPanel.Activate();
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 740, searchPanel, this);
                throw;
            }
        }

        /// <summary>
        /// Shows the assembly list pane, found by the key it was added under.
        /// </summary>
        private void ShowAssemblyList()
        {
            try
            {
                m_windowManager.Windows[StringTable.GetString(10780)].Visible = true;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 741, this);
                throw;
            }
        }

        /// <summary>
        /// Reloads every assembly from disk while keeping the user's place. The active item is kept
        /// as a CodeIdentifier, and open panes are recorded in m_items and hidden. The list is
        /// saved, closed and loaded again, the identifier is resolved against the new assemblies,
        /// and the recorded panes are shown. An exception part way leaves m_ready false and m_items
        /// filled.
        /// </summary>
        private void RefreshAssemblies()
        {
            IAssemblyBrowser assemblyBrowser = null;
            IAssemblyManager assemblyManager = null;
            CodeIdentifier identifier = null;
            IWindow window = null;
            IEnumerator enumerator = null;
            IDisposable disposable = null;
            try
            {
                m_ready = false;
                this.EnsureValid();
                assemblyBrowser = (IAssemblyBrowser) this.GetService(typeof(IAssemblyBrowser));
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                assemblyManager = new AssemblyManagerWrapper(assemblyManager, this);
                identifier = null;
                if (assemblyBrowser.ActiveItem != null)
                {
                    identifier = new CodeIdentifier(assemblyBrowser.ActiveItem);
                }
                m_items = new ArrayList();
                enumerator = m_windowManager.Windows.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        window = (IWindow) enumerator.Current;
                        if (window.Visible)
                        {
                            m_items.Add(window);
                        }
                        window.Visible = false;
                    }
                }
                finally
                {
                    disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                // Saving must come before closing: SaveAssemblyList reads the loaded assemblies
                // and cache folders, which CloseAssemblies empties.
                this.SaveAssemblyList();
                this.CloseAssemblies();
                this.LoadAssemblyList();
                if (identifier != null)
                {
                    // The item is found again by identifier, because the object it referred to
                    // belonged to an assembly that was just unloaded.
                    assemblyBrowser.ActiveItem = identifier.Resolve(assemblyManager, null);
                }
                this.RestoreWindowState();
                m_ready = true;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 742, assemblyBrowser, assemblyManager, identifier, window, enumerator, disposable, this);
                throw;
            }
        }

        /// <summary>
        /// Shows the options pages. On OK the session is saved and closed and the panes are hidden,
        /// then the pages commit. Only after that is the list loaded again, so the reload reads the
        /// settings as committed, and the active item is found again by identifier. On Cancel the
        /// pages undo their changes; any other result does neither.
        /// </summary>
        private void ShowOptions()
        {
            IPropertyPageManager propertyPageManager = null;
            IAssemblyManager assemblyManager = null;
            IAssemblyBrowser assemblyBrowser = null;
            PropertyPagesDialog dialog = null;
            DialogResult result = DialogResult.None;
            CodeIdentifier identifier = null;
            IWindow window = null;
            IEnumerator enumerator = null;
            IDisposable disposable = null;
            try
            {
                IConfigurationManager configurationManager = (IConfigurationManager) this.GetService(typeof(IConfigurationManager));
                propertyPageManager = (IPropertyPageManager) this.GetService(typeof(IPropertyPageManager));
                ILanguageManager languageManager = (ILanguageManager) this.GetService(typeof(ILanguageManager));
                assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
                assemblyBrowser = (IAssemblyBrowser) this.GetService(typeof(IAssemblyBrowser));
                IWindowManager windowManager = (IWindowManager) this.GetService(typeof(IWindowManager));
                dialog = new PropertyPagesDialog(propertyPageManager.OptionsPages);
                result = dialog.ShowDialog(m_windowManager as IWin32Window);
                m_ready = false;
                if (result == DialogResult.OK)
                {
                    m_ready = false;
                    identifier = null;
                    if (assemblyBrowser.ActiveItem != null)
                    {
                        identifier = new CodeIdentifier(assemblyBrowser.ActiveItem);
                    }
                    this.SaveAssemblyList();
                    this.CloseAssemblies();
                    enumerator = m_windowManager.Windows.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            window = (IWindow) enumerator.Current;
                            window.Visible = false;
                        }
                    }
                    finally
                    {
                        disposable = enumerator as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    dialog.Commit();
                    this.LoadAssemblyList();
                    if (identifier != null)
                    {
                        assemblyBrowser.ActiveItem = identifier.Resolve(assemblyManager, null);
                    }
                }
                if (result == DialogResult.Cancel)
                {
                    dialog.Cancel();
                }
                m_ready = true;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 743, propertyPageManager, assemblyManager, assemblyBrowser, dialog, result, identifier, window, enumerator, disposable, this);
                throw;
            }
        }

        /// <summary>
        /// Shows the install dialog and compares the install count before and after. On OK, a
        /// higher count, say 1 becoming 2, shows the image message; otherwise, when showForms is
        /// true and the count is 0, the notice appears. Returns whether the dialog ended with OK.
        /// </summary>
        private bool ManageAddInsDialog(bool showForms)
        {
            IVisualStudioSetup setup = null;
            int num = 0;
            VisualStudioInstallDialog form = null;
            DialogResult result = DialogResult.None;
            ImageMessageDialog imageDialog = null;
            NoticeDialog noticeDialog = null;
            try
            {
                setup = (IVisualStudioSetup) this.GetService(typeof(IVisualStudioSetup));
                num = setup.GetInstallCount();
                form = new VisualStudioInstallDialog(setup);
                result = form.ShowDialog(m_windowManager as IWin32Window);
                if (result == DialogResult.OK)
                {
                    if (setup.GetInstallCount() > num)
                    {
                        imageDialog = new ImageMessageDialog();
                        imageDialog.ShowDialog();
                    }
                    else if (showForms && (setup.GetInstallCount() == 0))
                    {
                        noticeDialog = new NoticeDialog();
                        noticeDialog.ShowDialog();
                    }
                }
                return result == DialogResult.OK;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 744, setup, num, form, result, imageDialog, noticeDialog, this, showForms);
                throw;
            }
        }

        private void SyncContext()
        {
            try
            {
                // Logs an info entry through ContextId with a fixed number.
                ContextId.LogInfo(10501L);
            }
            catch (Exception x)
            {
                ExceptionReporter.Report(x, 746, this);
                throw;
            }
        }

        private string OpenParameter(string name)
        {
            // Reads the process arguments again on every call. Index 0, the program itself, is
            // scanned too, which matters only if it looks like an option.
            return FindOption(Environment.GetCommandLineArgs(), name);
        }

        private string[] GetFileArguments()
        {
            return FindFiles(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// The value of an option among the program's arguments: "-name" gives an empty string
        /// and "-name:value" the value; an absent option gives null. Names match without regard to
        /// case. On Windows "/" also starts an option; elsewhere it starts an absolute path.
        /// </summary>
        internal static string FindOption(string[] arguments, string name)
        {
            foreach (string argument in arguments)
            {
                if (IsOption(argument))
                {
                    // Splits at the first colon, so values may contain colons:
                    // "-settings:C:\x.cfg" gives option "settings" and value "C:\x.cfg". The first
                    // matching argument wins, and Substring(1) drops the leading "-" or "/".
                    int index = argument.IndexOf(':');
                    string option = (index == -1) ? argument.Substring(1) : argument.Substring(1, index - 1);
                    if (string.Compare(option, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return (index == -1) ? string.Empty : argument.Substring(index + 1);
                    }
                }
            }
            return null;
        }

        private static bool IsOption(string argument)
        {
            // Where '/' is the directory separator, "/tmp/a.dll" counts as a file; where it is
            // not, as on Windows, "/x" is an option.
            return argument.StartsWith("-") || (argument.StartsWith("/") && (Path.DirectorySeparatorChar != '/'));
        }

        /// <summary>
        /// The arguments after the program itself that are not options: the files to open,
        /// wildcards allowed.
        /// </summary>
        internal static string[] FindFiles(string[] arguments)
        {
            ArrayList files = new ArrayList();
            // Starts at 1 to skip the program path. For example {"app.exe", "-x", "a.dll",
            // "*.exe"} gives {"a.dll", "*.exe"}.
            for (int index = 1; index < arguments.Length; index++)
            {
                if (!IsOption(arguments[index]))
                {
                    files.Add(arguments[index]);
                }
            }
            return (string[]) files.ToArray(typeof(string));
        }

        /// <summary>
        /// Hands the files on the command line to a program already running, which opens them
        /// and comes to the front. True when one took them, so this start shows no window.
        /// </summary>
        private bool OpenSolution()
        {
            // Full paths are sent because the receiving process resolves names against its own
            // current directory. Stops and returns false at the first file that cannot be sent, so
            // this start goes on normally. When every file is sent, the result of the final
            // default message decides; with no files, only that message is sent.
            WindowMessageSender sender = new WindowMessageSender();
            foreach (string fileName in this.GetFileArguments())
            {
                if (!sender.SendVariantOne(Path.GetFullPath(fileName)))
                {
                    return false;
                }
            }
            return sender.SendDefault();
        }

        /// <summary>
        /// A message from another start of the program: come to the front, open files, select
        /// an item by its identifier, or import an assembly list.
        /// </summary>
        private void OnProgressChanged(object sender, TextEventArgs e)
        {
            // Each message is tested against one exact text and then three prefixes, in that
            // order; the text after a prefix is the argument. A matched message is marked handled,
            // and any other message is left unhandled.
            IAssemblyManager assemblyManager = (IAssemblyManager) this.GetService(typeof(IAssemblyManager));
            if (e.Text == StringTable.GetString(42807))
            {
                m_windowManager.Activate();
                e.SetHandled(true);
            }
            else if (e.Text.StartsWith(StringTable.GetString(42832)))
            {
                // The rest of the text goes through LoadFiles, so it may be a pattern as well as a
                // path.
                this.LoadFiles(e.Text.Substring(StringTable.GetString(42832).Length));
                e.SetHandled(true);
            }
            else if (e.Text.StartsWith(StringTable.GetString(42845)))
            {
                // The identifier is resolved with both the assembly manager and the assembly
                // cache, and whatever it resolves to becomes the tree's active item.
                m_assemblyBrowser.ActiveItem = new CodeIdentifier(e.Text.Substring(StringTable.GetString(42845).Length)).Resolve(assemblyManager, (IAssemblyCache) this.GetService(typeof(IAssemblyCache)));
                e.SetHandled(true);
            }
            else if (e.Text.StartsWith(StringTable.GetString(42866)))
            {
                this.ImportAssemblyList(e.Text.Substring(StringTable.GetString(42866).Length));
                e.SetHandled(true);
            }
        }

        /// <summary>
        /// The shell can't be used once it is disposed.
        /// </summary>
        private void EnsureValid()
        {
            if (m_services == null)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        /// <summary>
        /// Shown instead of the main window while the configuration binder is enabled.
        /// </summary>
        private void OpenViewer()
        {
            // The message text is looked up by its literal localization key.
            MessageBox.Show(null, Localizer.Localize("ConfigurationBinder.Viewer"), Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The window shows the product and the name of the active assembly list.
        /// </summary>
        private void UpdateTitle(string groupName)
        {
            Form form = m_windowManager as Form;
            if (form != null)
            {
                // For group "Work" the title becomes the localized product name followed by " -
                // Work"; a null or empty name adds nothing. A window manager that is not a Form
                // keeps its title.
                form.Text = Localizer.Localize(StringTable.GetString(9073)) + (((groupName != null) && (groupName.Length > 0)) ? (" - " + groupName) : string.Empty);
            }
        }

        private void UpdateActiveLanguage()
        {
            // Writes the active item again, now in the newly active language.
            this.OnActiveItemChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The view under the tree shows the active item as the active language writes its
        /// declaration, without bodies.
        /// </summary>
        private void OnActiveItemChanged(object sender, EventArgs e)
        {
            // Reset runs even when no node is active, so the view is cleared; Start runs in every
            // case. The writer configuration carries only the visibility flags.
            ServiceTreeNode node = m_assemblyBrowser.GetActiveNode();
            m_documentManager.Reset();
            if (node != null)
            {
                ILanguageManager languageManager = (ILanguageManager) this.GetService(typeof(ILanguageManager));
                LanguageWriterConfiguration configuration = new LanguageWriterConfiguration(null);
                configuration.Visibility = (IVisibilityConfiguration) this.GetService(typeof(IVisibilityConfiguration));
                node.Write(m_documentManager, languageManager.ActiveLanguage, configuration);
            }
            m_documentManager.Start();
        }

        /// <summary>
        /// Opens the active assembly list, then the files named on the command line.
        /// </summary>
        private void OnWindowLoad(object sender, EventArgs e)
        {
            // The saved list loads first, so files named on the command line are added to it and,
            // loading last, end up selected.
            this.LoadAssemblyList();
            foreach (string fileName in this.GetFileArguments())
            {
                this.LoadFiles(fileName);
            }
        }

        /// <summary>
        /// Keeps the open assemblies, the add-ins and the active language in the settings, unloads
        /// the add-ins and writes the settings file. The list of add-ins stays as it was when they
        /// were not loaded.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Order matters: the session and the add-in list are written while the add-ins are
            // still loaded, and the file is saved last, after every section is updated, to the
            // path chosen at start-up.
            this.SaveAssemblyList();
            if (!m_noAddins)
            {
                this.SavePluginAppLocations();
            }
            this.SyncActiveLanguageConfiguration();
            this.UnloadPluginWindows();
            m_configurationManager.Save(m_settings);
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect; other data keeps the default effect and cannot
            // be dropped.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Files dropped on the tree are opened.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // Each dropped path goes through LoadFiles, which treats it as a pattern too; the last
            // assembly opened becomes active.
            string[] fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileNames != null)
            {
                foreach (string fileName in fileNames)
                {
                    this.LoadFiles(fileName);
                }
            }
        }

        private void OnNoticeDismissed(object sender, EventArgs e)
        {
            m_noticeBar.Close();
        }

        /// <summary>
        /// Focus reaching the container is moved on to the tree.
        /// </summary>
        private void OnGotFocus(object sender, EventArgs e)
        {
            ((Control) m_assemblyBrowser).Focus();
        }

        /// <summary>
        /// Shows again the panes that were open before a refresh hid them.
        /// </summary>
        private void RestoreWindowState()
        {
            // Does nothing when no refresh has recorded panes, and clearing m_items makes a second
            // call do nothing.
            if (m_items != null)
            {
                foreach (IWindow window in m_items)
                {
                    window.Visible = true;
                }
                m_items = null;
            }
        }

        /// <summary>
        /// Runs a command of the menus or the toolbar.
        /// </summary>
        public void RegisterPath(string path)
        {
            // Compares path with each command string in turn and runs the first match; a string
            // that matches none does nothing. The active item is used by the help, web and
            // analyzer commands.
            IAssemblyBrowser assemblyBrowser = (IAssemblyBrowser) this.GetService(typeof(IAssemblyBrowser));
            if (path == StringTable.GetString(10909))
            {
                this.OpenFileSystemFile();
            }
            else if (path == StringTable.GetString(10938))
            {
                this.OpenFromCache();
            }
            else if (path == StringTable.GetString(10967))
            {
                this.ShowPathsDialog();
            }
            else if (path == StringTable.GetString(10996))
            {
                this.UnloadAssemblies();
            }
            else if (path == StringTable.GetString(11025))
            {
                this.Exit();
            }
            else if (path == StringTable.GetString(11050))
            {
                this.ShowAssemblyList();
            }
            else if (path == StringTable.GetString(11079))
            {
                this.ShowSearch();
            }
            else if (path == StringTable.GetString(11104))
            {
                this.RefreshAssemblies();
            }
            else if (path == StringTable.GetString(11158))
            {
                this.ShowOptions();
            }
            else if (path == StringTable.GetString(11187))
            {
                // The dialog's result is ignored here; with showForms true, the notice appears
                // when nothing is installed.
                this.ManageAddInsDialog(true);
            }
            else if (path == StringTable.GetString(11224))
            {
                new LinkNode(assemblyBrowser.ActiveItem).OpenDocs();
            }
            else if (path == StringTable.GetString(11327))
            {
                new AboutDialog().ShowDialog(m_windowManager as IWin32Window);
            }
            else if (path == StringTable.GetString(11257))
            {
                new LinkOpener(assemblyBrowser.ActiveItem).Open();
            }
            else if (path == StringTable.GetString(12398))
            {
                // Shows the AssemblyBrowserPanel window, found by the key it was added under, and
                // adds the active item to it.
                m_windowManager.Windows[StringTable.GetString(9437)].Visible = true;
                ((AssemblyBrowserPanel) m_windowManager.Windows[StringTable.GetString(9437)].Content).Add(assemblyBrowser.ActiveItem);
            }
        }

        /// <summary>
        /// The commands of the shell; help on an item needs one that has help, the web search
        /// needs an active item, and the analyzer an active item of a kind that it takes.
        /// </summary>
        public bool IsPathRegistered(string path)
        {
            // With a namespace selected the analyzer command is enabled; with nothing selected,
            // web search and the analyzer are both disabled. Any string not listed here gives
            // false.
            IAssemblyBrowser assemblyBrowser = (IAssemblyBrowser) this.GetService(typeof(IAssemblyBrowser));
            if (path == StringTable.GetString(11224))
            {
                return new LinkNode(assemblyBrowser.ActiveItem).Enabled;
            }
            if (path == StringTable.GetString(11327))
            {
                return true;
            }
            if (path == StringTable.GetString(11257))
            {
                return assemblyBrowser.ActiveItem != null;
            }
            if (path == StringTable.GetString(12398))
            {
                object item = assemblyBrowser.ActiveItem;
                return (item is ITypeReference) || (item is IMemberReference) || (item is IAssemblyReference) || (item is IModuleReference) || (item is INamespace);
            }
            // The remaining commands that RegisterPath handles are always enabled.
            return (path == StringTable.GetString(10909)) || (path == StringTable.GetString(10938)) || (path == StringTable.GetString(10967)) || (path == StringTable.GetString(10996)) || (path == StringTable.GetString(11025)) || (path == StringTable.GetString(11050)) || (path == StringTable.GetString(11079)) || (path == StringTable.GetString(11104)) || (path == StringTable.GetString(11158)) || (path == StringTable.GetString(11187));
        }

        /// <summary>
        /// Forwards every IAssemblyManager member to the wrapped manager and reports exceptions.
        /// The one exception is LoadFile, which checks whether the loaded assembly still matches
        /// the file on disk and offers to reload it, using the host's window as owner of the
        /// prompt.
        /// </summary>
        [TypeId(152)]
        private sealed class AssemblyManagerWrapper : IAssemblyManager
        {
            private IAssemblyManager m_assemblyManager;
            private AppShell m_host;

            /// <summary>
            /// Both event accessors pass the handler straight to the inner manager, so subscribing
            /// through the wrapper subscribes on the inner manager.
            /// </summary>
            public event EventHandler AssemblyLoaded
            {
                add
                {
                    try
                    {
                        m_assemblyManager.AssemblyLoaded += value;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 767, this, value);
                        throw;
                    }
                }
                remove
                {
                    try
                    {
                        m_assemblyManager.AssemblyLoaded -= value;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 768, this, value);
                        throw;
                    }
                }
            }

            public event EventHandler AssemblyUnloaded
            {
                add
                {
                    try
                    {
                        m_assemblyManager.AssemblyUnloaded += value;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 769, this, value);
                        throw;
                    }
                }
                remove
                {
                    try
                    {
                        m_assemblyManager.AssemblyUnloaded -= value;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 770, this, value);
                        throw;
                    }
                }
            }

            public AssemblyManagerWrapper(IAssemblyManager assemblyManager, AppShell host)
            {
                try
                {
                    m_assemblyManager = assemblyManager;
                    m_host = host;
                }
                catch(Exception e)
                {
                    ExceptionReporter.Report(e, 771, this, assemblyManager, host);
                    throw;
                }
            }

            /// <summary>
            /// The inner manager may return an assembly already loaded earlier. A fresh
            /// AssemblyModel of the file on disk is compared with it, and the user is asked when
            /// AssemblyUtilities.Equals fails or any module's Version GUID differs at the same
            /// index. Yes unloads the loaded copy and loads again, with the same check; No or
            /// Cancel keep the loaded copy and return it.
            /// </summary>
            public IAssembly LoadFile(string fileName)
            {
                IAssembly assembly = null;
                IAssembly assembly2 = null;
                bool flag = false;
                int index = 0;
                string str = null;
                Guid guid = Guid.Empty;
                object[] args = null;
                try
                {
                    assembly = m_assemblyManager.LoadFile(fileName);
                    if (assembly != null)
                    {
                        assembly2 = new AssemblyModel(m_assemblyManager, fileName);
                        flag = false;
                        if (!AssemblyUtilities.Equals(assembly, assembly2))
                        {
                            flag = true;
                        }
                        else
                        {
                            index = 0;
                            // Module versions are compared pairwise by index. This relies on
                            // Equals having already matched the two assemblies, so both module
                            // lists are taken to line up.
                            while (index < ((ICollection) assembly2.Modules).Count)
                            {
                                guid = assembly2.Modules[index].Version;
                                // A rebuilt file with the same identity but a new module GUID at
                                // index 0 stops the loop at once and sets flag.
                                if (!guid.Equals(assembly.Modules[index].Version))
                                {
                                    flag = true;
                                    break;
                                }
                                index++;
                            }
                        }
                        if (flag)
                        {
                            // The question is formatted with the loaded copy's location and the
                            // requested file name.
                            args = new object[] { ((IAssemblyLocation) assembly).Location, fileName };
                            str = string.Format(CultureInfo.InvariantCulture, StringTable.GetString(13315), args);
                            if (MessageBox.Show(m_host.m_windowManager as Form, str, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                this.Unload(assembly);
                                // The recursive call repeats the comparison, so a mismatch found
                                // again asks again.
                                return this.LoadFile(fileName);
                            }
                        }
                    }
                    return assembly;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 772, assembly, assembly2, flag, index, str, guid, args, this, fileName);
                    throw;
                }
            }

            public IAssembly Load(IAssemblyReference assemblyReference, string localPath)
            {
                try
                {
                    return m_assemblyManager.Load(assemblyReference, localPath);
                }
                catch(Exception e)
                {
                    ExceptionReporter.Report(e, 773, this, assemblyReference, localPath);
                    throw;
                }
            }

            public void Unload(IAssembly assembly)
            {
                try
                {
                    m_assemblyManager.Unload(assembly);
                }
                catch(Exception e)
                {
                    ExceptionReporter.Report(e, 774, this, assembly);
                    throw;
                }
            }

            public void SaveFile(IAssembly assembly, string filename)
            {
                try
                {
                    m_assemblyManager.SaveFile(assembly, filename);
                }
                catch(Exception e)
                {
                    ExceptionReporter.Report(e, 775, this, assembly, filename);
                    throw;
                }
            }

            public IAssemblyCollection Assemblies
            {
                get
                {
                    try
                    {
                        return m_assemblyManager.Assemblies;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 776, this);
                        throw;
                    }
                }
            }

            public IAssemblyComparer Comparer
            {
                get
                {
                    try
                    {
                        return m_assemblyManager.Comparer;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 777, this);
                        throw;
                    }
                }

                set
                {
                    try
                    {
                        m_assemblyManager.Comparer = value;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 778, this, value);
                        throw;
                    }
                }
            }

            public IAssemblyResolver Resolver
            {
                get
                {
                    try
                    {
                        return m_assemblyManager.Resolver;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 779, this);
                        throw;
                    }
                }

                set
                {
                    try
                    {
                        m_assemblyManager.Resolver = value;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 780, this, value);
                        throw;
                    }
                }
            }
            public bool Symbols
            {
                get
                {
                    try
                    {
                        return m_assemblyManager.Symbols;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 781, this);
                        throw;
                    }
                }

                set
                {
                    try
                    {
                        m_assemblyManager.Symbols = value;
                    }
                    catch(Exception e)
                    {
                        ExceptionReporter.Report(e, 782, this, value);
                        throw;
                    }
                }
            }
        }

        [TypeId(154)]
        private sealed partial class MarshallingAssemblyResolver : IAssemblyResolver
        {
            /// <summary>
            /// Used to run resolution on the thread that owns the top-level container. When it is
            /// null, Resolve runs directly on the caller's thread.
            /// </summary>
            private ISynchronizeInvoke m_synchronizeInvoke;
            private IWindowManager m_windowManager;
            private IAssemblyCache m_assemblyCache;
            private IAssemblyManager m_assemblyManager;
            private IConfiguration m_config;

            public MarshallingAssemblyResolver(IWindowManager windowManager, ISynchronizeInvoke synchronizeInvoke, IAssemblyManager assemblyManager, IAssemblyCache assemblyCache, IConfiguration configuration)
            {
                try
                {
                    m_windowManager = windowManager;
                    m_synchronizeInvoke = synchronizeInvoke;
                    m_assemblyCache = assemblyCache;
                    m_assemblyManager = assemblyManager;
                    m_config = configuration;
                }
                catch(Exception e)
                {
                    ExceptionReporter.Report(e, 784, this, windowManager, synchronizeInvoke, assemblyManager, assemblyCache, configuration);
                    throw;
                }
            }

            public IAssembly Resolve(IAssemblyReference assemblyReference, string localPath)
            {
                object[] e = null;
                try
                {
                    if (m_synchronizeInvoke != null)
                    {
                        e = new object[] { assemblyReference, localPath };
                        // Invoke blocks the caller until ResolveCore has run on the container's
                        // thread and returned its result. Resolution started on any thread
                        // therefore does its loading, and any prompt, on the UI thread.
                        return (IAssembly) m_synchronizeInvoke.Invoke(new ResolveAssemblyHandler(this.ResolveCore), e);
                    }
                    return this.ResolveCore(assemblyReference, localPath);
                }
                catch(Exception exception)
                {
                    ExceptionReporter.Report(exception, 785, e, this, assemblyReference, localPath);
                    throw;
                }
            }

            /// <summary>
            /// Looks for the referenced assembly in the assembly cache's folders and beside the
            /// referring file; a file found there is opened. Null when none is found.
            /// </summary>
            private IAssembly ResolveCore(IAssemblyReference assemblyReference, string localPath)
            {
                string location = m_assemblyCache.QueryLocation(assemblyReference, localPath);
                if ((location == null) || (location.Length == 0))
                {
                    return null;
                }
                // The manager here is the wrapper built in the shell's constructor, so a file
                // found this way goes through the changed-file check.
                return m_assemblyManager.LoadFile(location);
            }

            /// <summary>
            /// Its signature matches ResolveCore, so ResolveCore can be passed to
            /// ISynchronizeInvoke.Invoke with the two arguments as an object array.
            /// </summary>
            [TypeId(155)]
            internal delegate IAssembly ResolveAssemblyHandler(IAssemblyReference assemblyReference, string localPath);
        }

        /// <summary>
        /// Treats two references as the same assembly when their names match exactly and their
        /// cultures are equal, whatever their versions. For example, Foo 1.0 and Foo 2.0, both
        /// culture-neutral, compare equal. A null name on the first reference never matches.
        /// LoadAssemblyList installs this comparer depending on a setting.
        /// </summary>
        [TypeId(157)]
        private sealed class AssemblyReferenceComparer : IAssemblyComparer
        {
            public bool Equals(IAssemblyReference a, IAssemblyReference b)
            {
                try
                {
                    if ((a.Name != null) && ((a.Name == b.Name) && (a.Culture == b.Culture)))
                    {
                        return true;
                    }
                    return false;
                }
                catch(Exception e)
                {
                    ExceptionReporter.Report(e, 792, this, a, b);
                    throw;
                }
            }
        }
    }
}
