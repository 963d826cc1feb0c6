/*
 * A Windows Forms tree that lists the assemblies held by the assembly manager and moves the
 * selection to an assembly, type, member, resource or module handed to ActiveItem. It shows either
 * one root node per assembly, or the assemblies' visible types merged under shared namespace root
 * nodes. Each selection flows through OnAfterSelect into RecordNavigation (user actions only) and
 * then SetActiveNode. SetActiveNode swaps the node registered with the composable path registry,
 * picks the context menu named by the node's label, enables its buttons and raises
 * ActiveItemChanged. Menu buttons carry path strings that Button_Click hands to that registry, and
 * the tree itself answers two of those paths as back and forward over a doubly linked
 * NavigationEntry history. LoadConfiguration must run before Reload or any type lookup, because
 * both read the view setting from the stored configuration.
 */
namespace App.Tree {
    using global::System;
    using global::System.Collections;
    using global::System.Drawing;
    using global::System.Globalization;
    using global::System.Windows.Forms;
    using global::Reflector;
    using global::Reflector.CodeModel;
    using global::Configuration2;
    using global::Dialogs;
    using global::Resources2;

    internal sealed partial class AssemblyTreeView : TreeView, IAssemblyBrowser, IPathRegistry {
        /// <summary>
        /// Null until LoadConfiguration runs. Reload and FindTypeNode read its
        /// "AssemblyBrowser.View" property, so calling either of them before LoadConfiguration
        /// dereferences null.
        /// </summary>
        private IConfiguration configuration;
        /// <summary>
        /// Supplies every service this view uses: path registry, command bar manager, assembly
        /// manager, language and window managers, and visibility settings. It is set once in the
        /// constructor and never replaced.
        /// </summary>
        private IServiceProvider serviceProvider;
        /// <summary>
        /// The node currently added to the composable path registry. SetActiveNode removes it from
        /// the registry before replacing it, so at most one node is registered at a time.
        /// </summary>
        private ServiceTreeNode activeNode;
        /// <summary>
        /// The history position. It stays null until RecordNavigation first stores a node, and
        /// while it is null both CanGoBack and CanGoForward return false.
        /// </summary>
        private NavigationEntry currentEntry = null;
        /// <summary>
        /// GoBack and GoForward clear this flag while they change the selection, so any
        /// RecordNavigation call made during that change adds no entry.
        /// </summary>
        private bool historyEnabled = true;
        /// <summary>
        /// Assemblies already merged into the namespace roots by RebuildTree, compared by
        /// reference. Only RebuildTree adds to it, and only Reload clears it, in the assembly view.
        /// </summary>
        private ArrayList loadedAssemblies = new ArrayList();

        /// <summary>
        /// Raised at the end of every SetActiveNode call. That includes selections made in code and
        /// the reset to null when the tree becomes empty, so handlers can see the same node twice.
        /// </summary>
        public event EventHandler ActiveItemChanged;

        /// <summary>
        /// The provider must supply IComposablePathRegistry and ICommandBarManager. Their results
        /// are cast and used without a null check, so a missing service fails here with a
        /// NullReferenceException rather than an ArgumentNullException.
        /// </summary>
        public AssemblyTreeView(IServiceProvider serviceProvider) {
            IComposablePathRegistry registry;
            ICommandBarManager commandBarManager;
            ICommandBar commandBar;
            if (serviceProvider == null) {
                throw new ArgumentNullException("serviceProvider");
            }
            this.serviceProvider = serviceProvider;
            this.activeNode = null;
            // HideSelection false keeps the selected node highlighted when focus moves to another
            // control. ShowLines starts off, and Ctrl+Shift+G in OnKeyDown toggles it.
            base.AllowDrop = true;
            base.HotTracking = true;
            base.HideSelection = false;
            base.ShowLines = false;
            base.ImageList = StaticHelper.GetImageList();
            // Adding the view itself lets its RegisterPath and IsPathRegistered answer the back
            // and forward paths. Node-specific paths come from whichever node SetActiveNode adds
            // later.
            registry = (IComposablePathRegistry) serviceProvider.GetService(typeof(IComposablePathRegistry));
            registry.AddRegistry(this);
            commandBarManager = (ICommandBarManager) serviceProvider.GetService(typeof(ICommandBarManager));

            // Each bar is stored in the manager under the name passed here. SetActiveNode later
            // looks bars up by a node's GetLabel(), so a bar is only ever shown for nodes whose
            // label equals its name. This first bar uses the same string-table key that
            // SetActiveNode uses when there is no node, and it also becomes the initial context
            // menu.
            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(19068));
            // Every bar starts with this same pair, bound to Alt+Left and Alt+Right. The paths
            // "serShowAllMembers" and "serShowAssemblyView" are the ones RegisterPath turns into
            // GoBack and GoForward.
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            // The cast requires the bar returned by AddContextMenu to be a ContextMenu.
            // SetActiveNode applies the same cast whenever it swaps menus.
            base.ContextMenu = (ContextMenu) commandBar;

            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(19417));
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");
            this.AddButton(commandBar, ImageStrip.GetIcon2(), "serOpenDisassembler", Keys.None, "serOpenInILDasmOrGraphEdit");
            this.AddButton(commandBar, null, "serShowInExplorer", Keys.None, "serShowFileInWindowsExplorer");
            this.AddButton(commandBar, ImageStrip.GetIcon6(), "serProperties", Keys.Control | Keys.F4, "serShowFileProperties");

            // Some bar names are literal strings and others come from the string table. Either way
            // the name is only a lookup key that must equal the label of the node that should show
            // the bar.
            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:Namespace");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, null, "serShowInAssemblyView", Keys.None, "serShowInAssemblyViewOnly");

            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(19471));
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");

            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(19625));
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");

            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:Method");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serShowInWindowInILForm", Keys.None, "serShowInWindowInILFormat");
            this.AddButton(commandBar, ImageStrip.GetIcon2(), "serOpenGraphEditor", Keys.F12, "serBuildGraphEditor");

            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.adu(19600));
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");
            this.AddButton(commandBar, null, "serOpenGraph", Keys.Control | Keys.M, "serOpenGraph");

            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(20053));
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");
            this.AddButton(commandBar, null, "serOpenGraph", Keys.Control | Keys.M, "serOpenGraph");
            commandBar.Items.AddSeparator();
            // Here the button text and the path both come from the string table rather than
            // literals. Button_Click forwards the path string exactly as stored in the button's
            // Value.
            this.AddButton(commandBar, null, StringTable.adu(19658), Keys.Control | Keys.I, StringTable.adu(19695));
            this.AddButton(commandBar, null, StringTable.adu(19740), Keys.Control | Keys.T, StringTable.adu(19765));

            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(20144));
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, null, StringTable.adu(19827), Keys.Control | Keys.T, StringTable.adu(19860));

            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:Event");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");
            this.AddButton(commandBar, null, "serOpenGraph", Keys.Control | Keys.M, "serOpenGraph");

            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:Constructor");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, null, StringTable.adu(19971), Keys.None, StringTable.adu(20008));

            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:OverloadedConstructor");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");
            this.AddButton(commandBar, null, "serOpenGraph", Keys.Control | Keys.M, "serOpenGraph");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, null, StringTable.adu(20086), Keys.Control | Keys.T, StringTable.adu(20111));

            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:OverloadedMethod");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");
            this.AddButton(commandBar, null, "serOpenGraph", Keys.Control | Keys.M, "serOpenGraph");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, null, StringTable.adu(20181), Keys.Control | Keys.T, StringTable.adu(20210));

            commandBar = commandBarManager.CommandBars.AddContextMenu(StringTable.adu(20247));
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bak(), "serMakeTreeViewText", Keys.Control | Keys.K, "serNextTab");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.bam(), "serViewOnly", Keys.None, "serOpenOnlyThisAssembly");
            this.AddButton(commandBar, null, "serOpenReferences", Keys.Control | Keys.R, "serOpenReferencedAssemblies");
            this.AddButton(commandBar, null, "serOpenGraph", Keys.Control | Keys.M, "serOpenGraph");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, null, StringTable.adu(20280), Keys.Control | Keys.T, StringTable.adu(20305));

            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:OverloadedField");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");

            commandBar = commandBarManager.CommandBars.AddContextMenu("AssemblyBrowser:OverloadedProperty");
            this.AddButton(commandBar, ImageStrip.GetBackIcon(), "serNormalView", Keys.Alt | Keys.Left, "serShowAllMembers");
            this.AddButton(commandBar, ImageStrip.GetForwardIcon(), "serShowNamespaceView", Keys.Alt | Keys.Right, "serShowAssemblyView");
            commandBar.Items.AddSeparator();
            this.AddButton(commandBar, ImageStrip.GetIcon4(), "serMakeTreeViewSource", Keys.Control | Keys.C, "serShowInWindow");
        }

        /// <summary>
        /// The section whose view setting picks the assembly or the namespace view.
        /// </summary>
        public void LoadConfiguration(IConfiguration configuration) {
            // Only the reference is stored. Nothing in the tree changes until Reload runs with the
            // new setting.
            this.configuration = configuration;
        }

        /// <summary>
        /// Returns the same provider held in serviceProvider. Some methods call this accessor and
        /// others read the field directly, to the same effect.
        /// </summary>
        internal IServiceProvider GetServiceProvider() {
            return this.serviceProvider;
        }

        /// <summary>
        /// Reading returns the active node's Value, or null with no active node. Writing searches
        /// the tree for the node that shows the given object and selects it through SelectNode.
        /// </summary>
        public object ActiveItem {
            get {
                if (this.GetActiveNode() != null) {
                    return this.GetActiveNode().Value;
                }
                return null;
            }
            set {
                IAssemblyReference assemblyReference;
                IAssembly assembly;
                AssemblyNode assemblyNode;
                ITypeReference typeReference;
                ITypeDeclaration typeDeclaration;
                TypeNode typeNode;
                IMemberReference memberReference;
                IMemberDeclaration memberDeclaration;
                IMethodReference methodReference;
                IFieldReference fieldReference;
                IPropertyReference propertyReference;
                IEventReference eventReference;
                ITypeDeclaration declaringType;
                TypeNode declaringTypeNode;
                ReferenceNode memberNode;
                IResource resource;
                ResourceNode resourceNode;
                IModule module;
                AssemblyNode moduleAssemblyNode;
                ModuleNode moduleNode;
                // The kinds are tried in a fixed order: assembly reference, type reference, member
                // reference, resource, module. A successful find returns at once. A failed find
                // shows its message and then falls through to the later checks, so an object that
                // implements several of these interfaces can be searched for again under another
                // kind.
                assemblyReference = value as IAssemblyReference;
                if (assemblyReference != null) {
                    // Assembly roots exist only in the assembly view. In the namespace view
                    // FindAssemblyNode finds no AssemblyNode, and the message below is shown.
                    assembly = assemblyReference.Resolve();
                    if (assembly != null) {
                        assemblyNode = this.FindAssemblyNode(assembly);
                        if (assemblyNode != null) {
                            this.SelectNode(assemblyNode);
                            return;
                        }
                    }
                    MessageBox.Show("The selected assembly could not be found in any of the assembly directories.", Localizer.Localize("Reflector for .NET"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                typeReference = value as ITypeReference;
                if (typeReference != null) {
                    // When GenericType is set, that reference is resolved instead of the one
                    // passed in, so the lookup uses the type declaration that the tree holds.
                    if (typeReference.GenericType != null) {
                        typeReference = typeReference.GenericType;
                    }
                    // A null result from Resolve skips the search and goes straight to the message
                    // below.
                    typeDeclaration = typeReference.Resolve();
                    if (typeDeclaration != null) {
                        typeNode = this.FindTypeNode(typeDeclaration);
                        if (typeNode != null) {
                            this.SelectNode(typeNode);
                            return;
                        }
                    }
                    MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "The selected type [{0}] could not be found in any of the loaded assemblies.", new object[] { MemberNameFormatter.GetFullName(typeReference) }), Localizer.Localize("Reflector for .NET"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                // Each of the four casts below that succeeds overwrites memberDeclaration. If an
                // object matched more than one, the last matching kind (event) decides what is
                // searched for. When none match, memberDeclaration stays null and the message is
                // shown.
                memberReference = value as IMemberReference;
                if (memberReference != null) {
                    memberDeclaration = null;
                    methodReference = memberReference as IMethodReference;
                    if (methodReference != null) {
                        if (methodReference.GenericMethod != null) {
                            methodReference = methodReference.GenericMethod;
                        }
                        memberDeclaration = methodReference.Resolve();
                    }
                    fieldReference = memberReference as IFieldReference;
                    if (fieldReference != null) {
                        if (fieldReference.GenericField != null) {
                            fieldReference = fieldReference.GenericField;
                        }
                        memberDeclaration = fieldReference.Resolve();
                    }
                    propertyReference = memberReference as IPropertyReference;
                    if (propertyReference != null) {
                        if (propertyReference.GenericProperty != null) {
                            propertyReference = propertyReference.GenericProperty;
                        }
                        memberDeclaration = propertyReference.Resolve();
                    }
                    eventReference = memberReference as IEventReference;
                    if (eventReference != null) {
                        if (eventReference.GenericEvent != null) {
                            eventReference = eventReference.GenericEvent;
                        }
                        memberDeclaration = eventReference.Resolve();
                    }
                    if (memberDeclaration != null) {
                        // DeclaringType is expected to be an ITypeReference that resolves to a
                        // declaration. If the cast yields null, or Resolve does, the next call
                        // throws instead of showing the message.
                        declaringType = (memberDeclaration.DeclaringType as ITypeReference).Resolve();
                        declaringTypeNode = this.FindTypeNode(declaringType);
                        if (declaringTypeNode != null) {
                            // A member is found in two steps: first its declaring type's node
                            // through FindTypeNode, which handles nesting and the current view,
                            // then the member node inside that type node.
                            memberNode = declaringTypeNode.FindMemberNode(memberDeclaration);
                            if (memberNode != null) {
                                this.SelectNode(memberNode);
                                return;
                            }
                        }
                    }
                    MessageBox.Show("The selected member could not be found in any of the loaded assemblies.", Localizer.Localize("Reflector for .NET"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                resource = value as IResource;
                if (resource != null) {
                    // Resources are found through their module's assembly root, so in the
                    // namespace view this always fails and shows the message.
                    resourceNode = this.FindResourceNode(resource);
                    if (resourceNode != null) {
                        this.SelectNode(resourceNode);
                        return;
                    }
                    MessageBox.Show("The selected resource could not be found in any of the loaded assemblies.", Localizer.Localize("Reflector for .NET"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                module = value as IModule;
                // A module without an assembly is ignored silently: no search is made and no
                // message is shown.
                if ((module != null) && (module.Assembly != null)) {
                    moduleAssemblyNode = this.FindAssemblyNode(module.Assembly);
                    if (moduleAssemblyNode != null) {
                        moduleNode = moduleAssemblyNode.FindModuleNode(module);
                        if (moduleNode != null) {
                            this.SelectNode(moduleNode);
                            return;
                        }
                    }
                    MessageBox.Show("The selected module could not be found in any of the loaded assemblies.", Localizer.Localize("Reflector for .NET"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// Returns the node last passed to SetActiveNode, which may differ from SelectedNode until
        /// OnAfterSelect runs.
        /// </summary>
        public ServiceTreeNode GetActiveNode() {
            return this.activeNode;
        }

        /// <summary>
        /// The old active node is taken out of the path registry before the new one is added. This
        /// way only the active node's commands are registered at any time. The context menu is then
        /// swapped to the bar named by the node's label. With no node, the Assembly bar is used.
        /// A label that matches no bar created in the constructor leaves the tree without one.
        /// </summary>
        public void SetActiveNode(ServiceTreeNode node) {
            ICommandBarManager commandBarManager;
            IComposablePathRegistry registry;
            string label;
            ICommandBar commandBar;
            // Both services are fetched on every call. Neither is checked for null.
            commandBarManager = (ICommandBarManager) this.GetServiceProvider().GetService(typeof(ICommandBarManager));
            registry = (IComposablePathRegistry) this.GetServiceProvider().GetService(typeof(IComposablePathRegistry));
            if (this.activeNode != null) {
                registry.RemoveRegistry(this.activeNode);
            }
            this.activeNode = node;
            if (this.activeNode != null) {
                registry.AddRegistry(this.activeNode);
            }
            label = (this.activeNode == null) ? StringTable.GetString(19068) : this.activeNode.GetLabel();
            commandBar = commandBarManager.CommandBars[label];
            // Button states are refreshed before the menu is shown, after the registry holds the
            // new node's paths. A node whose label names no menu has none.
            if (commandBar != null) {
                this.UpdateCommandStates(commandBar);
            }
            base.ContextMenu = (ContextMenu) commandBar;
            // Listeners are notified even when the node did not change, because no comparison with
            // the previous node is made.
            this.OnActiveItemChanged(EventArgs.Empty);
        }

        protected override void WndProc(ref Message message) {
            // Message 0x14 is dropped without calling the base window procedure. Every other
            // message is passed on unchanged.
            if (message.Msg != 0x14) {
                base.WndProc(ref message);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            ServiceTreeNode node;
            base.OnMouseDown(e);
            // Right clicks also select the node under the pointer. That selection runs
            // SetActiveNode, so the context menu that then opens belongs to the clicked node and
            // not the previously selected one.
            if ((e.Button == MouseButtons.Left) || (e.Button == MouseButtons.Right)) {
                // Every node in this tree must be a ServiceTreeNode, or this cast throws. A click
                // on empty space returns null and changes nothing.
                node = (ServiceTreeNode) base.GetNodeAt(e.X, e.Y);
                if (node != null) {
                    base.SelectedNode = node;
                    // Only a left double click on a node with no child nodes calls Activate. A
                    // node that has children is not activated this way.
                    if ((e.Button == MouseButtons.Left) && ((e.Clicks == 2) && (node.Nodes.Count == 0))) {
                        node.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Return toggles the selected node and Space activates it. Delete or Backspace closes only
        /// an assembly node. Ctrl+D shows the code window with the first registered language.
        /// Keys that are handled return true and do not reach the base control.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData) {
            ServiceTreeNode toggleNode;
            ServiceTreeNode activateNode;
            AssemblyNode assemblyNode;
            ILanguageManager languageManager;
            IWindowManager windowManager;
            IWindow window;
            BrowserPanel browserPanel;
            if (keyData == Keys.Return) {
                // If the selected node is not a ServiceTreeNode, the key is not consumed here and
                // continues to the checks below and then to the base control.
                toggleNode = base.SelectedNode as ServiceTreeNode;
                if (toggleNode != null) {
                    toggleNode.Toggle();
                    return true;
                }
            }
            if (keyData == Keys.Space) {
                activateNode = base.SelectedNode as ServiceTreeNode;
                if (activateNode != null) {
                    activateNode.Activate();
                    return true;
                }
            }
            if ((keyData == Keys.Delete) || (keyData == Keys.Back)) {
                // For any other node type, Delete and Backspace fall through to the base control's
                // handling.
                assemblyNode = base.SelectedNode as AssemblyNode;
                if (assemblyNode != null) {
                    assemblyNode.Close();
                    return true;
                }
            }
            if (keyData == (Keys.Control | Keys.D)) {
                // The service provider field and GetServiceProvider() return the same provider, so
                // both lookups use one source.
                languageManager = (ILanguageManager) this.serviceProvider.GetService(typeof(ILanguageManager));
                windowManager = (IWindowManager) this.GetServiceProvider().GetService(typeof(IWindowManager));
                // The code window is expected to exist and to hold a BrowserPanel. The
                // language manager must list at least one language.
                window = windowManager.Windows[StringTable.GetString(9954)];
                browserPanel = (BrowserPanel) window.Content;
                browserPanel.ActiveLanguage = languageManager.Languages[0];
                window.Visible = true;
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            TreeNode node;
            object activeItem;
            CodeIdentifier codeIdentifier;
            IAssembly assembly;
            IAssemblyManager assemblyManager;
            // Starting from the selection, each node is expanded before NextVisibleNode is read.
            // The expanded node's new children are therefore visible, and the walk descends into
            // them, so the whole subtree and every node below it gets expanded. Each expansion
            // runs OnBeforeExpand, which calls Refresh on the node.
            if (e.KeyData == (Keys.Control | Keys.Shift | Keys.D)) {
                node = base.SelectedNode;
                while (node != null) {
                    node.Expand();
                    node = node.NextVisibleNode;
                    if (node != null) {
                        // Selection set in code raises OnAfterSelect with an unknown action. Each
                        // step therefore runs SetActiveNode but adds nothing to the history, and
                        // the selection ends on the last visible node.
                        base.SelectedNode = node;
                    }
                    // Pending window messages, including paints and user input, are processed
                    // between steps. This keeps the window responsive during a long expansion, but
                    // lets other handlers run in the middle of the loop.
                    Application.DoEvents();
                }
                e.Handled = true;
            }
            if (e.KeyData == (Keys.Control | Keys.Shift | Keys.C)) {
                activeItem = this.ActiveItem;
                // Only these eight declaration kinds are copied. References and any other active
                // item are ignored without a message.
                if (((((activeItem is IAssembly) || (activeItem is IModule)) || ((activeItem is ITypeDeclaration) || (activeItem is IFieldDeclaration))) || ((activeItem is IMethodDeclaration) || (activeItem is IPropertyDeclaration))) || ((activeItem is IEventDeclaration) || (activeItem is IResource))) {
                    codeIdentifier = new CodeIdentifier(activeItem);
                    try {
                        // Passing true asks the clipboard to keep the data after the application
                        // exits. Any SystemException from the clipboard call is shown in an error
                        // box instead of propagating.
                        Clipboard.SetDataObject(codeIdentifier.Identifier, true);
                    }
                    catch (SystemException exception) {
                        MessageBox.Show(null, exception.Message, Localizer.Localize("Reflector for .NET"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            // Unlike Ctrl+Shift+C and Ctrl+Shift+S, this shortcut and Ctrl+Shift+D set Handled.
            // The other two still reach base.OnKeyDown handling and KeyDown subscribers.
            if (e.KeyData == (Keys.Control | Keys.Shift | Keys.G)) {
                base.ShowLines = !base.ShowLines;
                e.Handled = true;
            }
            if (e.KeyData == (Keys.Control | Keys.Shift | Keys.S)) {
                assembly = this.ActiveItem as IAssembly;
                if (assembly != null) {
                    assemblyManager = (IAssemblyManager) this.serviceProvider.GetService(typeof(IAssemblyManager));
                    // The copy is written next to the original with ".copy" appended to the full
                    // file name. For example, Lib.dll is saved as Lib.dll.copy. The assembly
                    // manager is fetched without a null check.
                    assemblyManager.SaveFile(assembly, assembly.Location + ".copy");
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e) {
            ServiceTreeNode node;
            base.OnBeforeExpand(e);
            // The node's Refresh runs between BeginUpdate and EndUpdate, so rebuilding its
            // children paints once. The finally block ends the update batch even if Refresh
            // throws.
            base.BeginUpdate();
            try {
                node = (ServiceTreeNode) e.Node;
                node.Refresh();
            }
            finally {
                base.EndUpdate();
            }
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e) {
            ServiceTreeNode node;
            base.OnAfterCollapse(e);
            base.BeginUpdate();
            try {
                node = (ServiceTreeNode) e.Node;
                // Each collapse passes the node to its NotifyLoaded, batched the same way as the
                // refresh before an expansion.
                node.NotifyLoaded();
            }
            finally {
                base.EndUpdate();
            }
        }

        protected void OnActiveItemChanged(EventArgs e) {
            EventHandler handler;
            // The delegate is copied to a local before the null check, so the check and the call
            // use the same handler list.
            handler = this.ActiveItemChanged;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e) {
            ServiceTreeNode node;
            base.OnAfterSelect(e);
            node = (ServiceTreeNode) e.Node;
            // Mouse and keyboard selections carry a known action and are recorded. Selections made
            // in code arrive as Unknown and are skipped. That is why SelectNode records its own
            // target and GoBack and GoForward move the history position themselves.
            if (e.Action != TreeViewAction.Unknown) {
                this.RecordNavigation(node);
            }
            // The active node follows every selection, recorded or not, so menus, button states
            // and ActiveItemChanged stay in step with SelectedNode.
            this.SetActiveNode(node);
        }

        public void Reload() {
            // The namespace view is updated incrementally by comparing with loadedAssemblies. The
            // assembly view empties that list first, so a later RebuildTree treats every loaded
            // assembly as new.
            if (this.configuration.GetProperty("AssemblyBrowser.View") == "namespace") {
                this.RebuildTree();
            }
            else {
                this.loadedAssemblies.Clear();
                this.RefreshAssemblies();
            }
            // Queued window messages are processed before trimming. TrimHistory then unlinks
            // history entries whose nodes were removed by the refresh, since those nodes no longer
            // belong to a tree.
            Application.DoEvents();
            this.TrimHistory();
        }

        public void RefreshAssemblies() {
            IAssemblyManager assemblyManager;
            AssemblyNode assemblyNode;
            bool removed;
            IAssembly assembly;
            AssemblyNode existingNode;
            AssemblyNode insertedNode;
            AssemblyNode addedNode;
            // Assumes the assembly view: every root must be an AssemblyNode, or the cast below
            // throws. Assemblies are matched by reference, not by name or location.
            assemblyManager = (IAssemblyManager) this.serviceProvider.GetService(typeof(IAssemblyManager));
            try {
                base.BeginUpdate();
                // The first pass walks backwards so that removing a root does not shift the
                // indexes still to be visited.
                for (int i = base.Nodes.Count - 1; i >= 0; i--) {
                    assemblyNode = (AssemblyNode) base.Nodes[i];
                    if (assemblyNode != null) {
                        removed = true;
                        foreach (IAssembly loadedAssembly in assemblyManager.Assemblies) {
                            if (loadedAssembly == assemblyNode.Assembly) {
                                removed = false;
                            }
                        }
                        if (removed) {
                            // A root whose assembly the manager no longer lists has its children
                            // cleared, is detached, and drops its Assembly reference.
                            assemblyNode.Nodes.Clear();
                            assemblyNode.Remove();
                            assemblyNode.Assembly = null;
                            // Once the last root is gone, SetActiveNode(null) unregisters the old
                            // active node and swaps in the no-node menu.
                            if (base.Nodes.Count == 0) {
                                this.SetActiveNode(null);
                            }
                        }
                    }
                }
                // The second pass lines the roots up with the manager's list, expecting the
                // surviving roots to be in the manager's order. Trace with roots [A, C] and
                // manager list [A, B, C]: at index 0, A matches; at index 1, C differs from B, so
                // B is inserted there, giving [A, B, C]; at index 2, C now matches.
                for (int i = 0; i < assemblyManager.Assemblies.Count; i++) {
                    assembly = assemblyManager.Assemblies[i];
                    if (i < base.Nodes.Count) {
                        existingNode = base.Nodes[i] as AssemblyNode;
                        if ((existingNode != null) && (assembly != existingNode.Assembly)) {
                            insertedNode = new AssemblyNode();
                            insertedNode.Assembly = assembly;
                            base.Nodes.Insert(i, insertedNode);
                            // After an insertion, an empty selection is filled with the shifted
                            // existing node rather than the one just inserted.
                            if (base.SelectedNode == null) {
                                base.SelectedNode = existingNode;
                            }
                        }
                    }
                    else {
                        // Manager entries beyond the current root count are appended in order. The
                        // first one is selected if nothing is selected yet.
                        addedNode = new AssemblyNode();
                        addedNode.Assembly = assembly;
                        base.Nodes.Add(addedNode);
                        if (base.SelectedNode == null) {
                            base.SelectedNode = addedNode;
                        }
                    }
                }
            }
            finally {
                base.EndUpdate();
            }
        }

        public void RebuildTree() {
            IAssemblyManager assemblyManager;
            IVisibilityConfiguration visibility;
            IAssembly loadedAssembly;
            bool removed;
            NamespaceCollection removedNamespaces;
            NamespaceNode namespaceNode;
            INamespace removedNamespace;
            IAssembly assembly;
            bool added;
            NamespaceCollection addedNamespaces;
            NamespaceNode addedNode;
            int index;
            // In the namespace view, roots are NamespaceNodes that each collect the visible types
            // of one namespace name from every merged assembly.
            assemblyManager = (IAssemblyManager) this.serviceProvider.GetService(typeof(IAssemblyManager));
            visibility = (IVisibilityConfiguration) this.serviceProvider.GetService(typeof(IVisibilityConfiguration));
            // Walks loadedAssemblies backwards so that RemoveAt(i) does not disturb the indexes
            // still to be checked.
            for (int i = this.loadedAssemblies.Count - 1; i >= 0; i--) {
                loadedAssembly = (IAssembly) this.loadedAssemblies[i];
                removed = true;
                foreach (IAssembly currentAssembly in assemblyManager.Assemblies) {
                    if (loadedAssembly == currentAssembly) {
                        removed = false;
                    }
                }
                if (removed) {
                    // The removed assembly's types are grouped by namespace without the visibility
                    // filter used when adding. Every type it declared is therefore asked to be
                    // removed from the matching namespace roots.
                    removedNamespaces = new NamespaceCollection();
                    foreach (IModule module in loadedAssembly.Modules) {
                        foreach (ITypeDeclaration typeDeclaration in module.Types) {
                            removedNamespaces.AddType(typeDeclaration);
                        }
                    }
                    base.BeginUpdate();
                    for (int j = base.Nodes.Count - 1; j >= 0; j--) {
                        namespaceNode = base.Nodes[j] as NamespaceNode;
                        if (namespaceNode != null) {
                            // The group is looked up by the root's namespace name. A null result
                            // means the removed assembly had no types in that namespace.
                            removedNamespace = removedNamespaces[namespaceNode.Namespace.Name];
                            if (removedNamespace != null) {
                                foreach (ITypeDeclaration typeDeclaration in removedNamespace.Types) {
                                    namespaceNode.Namespace.Types.Remove(typeDeclaration);
                                }
                                // A namespace left without types loses its root. Otherwise the
                                // root is collapsed and its children cleared so stale type nodes
                                // are not shown; OnBeforeExpand calls Refresh on it when it is
                                // next opened.
                                if (namespaceNode.Namespace.Types.Count == 0) {
                                    namespaceNode.Remove();
                                }
                                else {
                                    namespaceNode.Collapse();
                                    namespaceNode.ClearChildren();
                                }
                            }
                        }
                    }
                    base.EndUpdate();
                    if (base.Nodes.Count == 0) {
                        this.SetActiveNode(null);
                    }
                    this.loadedAssemblies.RemoveAt(i);
                }
            }
            // Manager assemblies that are not yet in loadedAssemblies are merged in, compared by
            // reference.
            for (int i = 0; i < assemblyManager.Assemblies.Count; i++) {
                assembly = assemblyManager.Assemblies[i];
                added = true;
                foreach (IAssembly knownAssembly in this.loadedAssemblies) {
                    if (assembly == knownAssembly) {
                        added = false;
                    }
                }
                if (added) {
                    addedNamespaces = new NamespaceCollection();
                    foreach (IModule module in assembly.Modules) {
                        foreach (ITypeDeclaration typeDeclaration in module.Types) {
                            // Only types that pass the visibility settings are grouped. A
                            // namespace whose types are all hidden gets no root from this
                            // assembly.
                            if (MemberNameFormatter.IsVisible(typeDeclaration, visibility)) {
                                addedNamespaces.AddType(typeDeclaration);
                            }
                        }
                    }
                    try {
                        base.BeginUpdate();
                        foreach (INamespace addedNamespace in addedNamespaces) {
                            // A namespace already shown by another assembly gets the new types
                            // merged into its existing root through LoadTypes, instead of a second
                            // root.
                            addedNode = this.FindNamespaceNode(addedNamespace.Name);
                            if (addedNode == null) {
                                addedNode = new NamespaceNode();
                                addedNode.Namespace = addedNamespace;
                                index = 0;
                                // A linear search finds the first root whose Text does not sort
                                // before the new node's Text, keeping roots in order. For example,
                                // with roots ["A", "C"] and a new "B", index stops at 1, giving
                                // ["A", "B", "C"].
                                while ((index < base.Nodes.Count) && (base.Nodes[index].Text.CompareTo(addedNode.Text) < 0)) {
                                    index++;
                                }
                                base.Nodes.Insert(index, addedNode);
                                // The new root is selected when nothing is selected or when it is
                                // the first root in the tree.
                                if ((base.SelectedNode == null) || (base.Nodes.Count == 1)) {
                                    base.SelectedNode = addedNode;
                                }
                                // New roots start collapsed with no children. Their types are
                                // built when OnBeforeExpand refreshes them.
                                addedNode.Collapse();
                                addedNode.ClearChildren();
                            }
                            else {
                                addedNode.LoadTypes(addedNamespace.Types);
                            }
                        }
                    }
                    finally {
                        base.EndUpdate();
                    }
                    // The assembly is recorded even when it contributed no visible types, so it is
                    // not examined again until it leaves the manager.
                    this.loadedAssemblies.Add(assembly);
                }
            }
        }

        /// <summary>
        /// The node that was selected before the jump is recorded first, so Back returns to where
        /// the user came from. SelectNode then records the target itself, because a selection made
        /// in code raises OnAfterSelect with an unknown action, which is not recorded there.
        /// </summary>
        private void SelectNode(TreeNode node) {
            this.RecordNavigation(base.SelectedNode);
            base.SelectedNode = node;
            this.RecordNavigation(node);
            // Focus moves keyboard input to the tree, so the keys handled in ProcessDialogKey and
            // OnKeyDown act on the node just selected.
            base.Focus();
        }

        /// <summary>
        /// Searches only root nodes, comparing assemblies by reference. Root NamespaceNodes are
        /// skipped, so in the namespace view this returns null.
        /// </summary>
        private AssemblyNode FindAssemblyNode(IAssembly assembly) {
            AssemblyNode assemblyNode;
            for (int i = 0; i < base.Nodes.Count; i++) {
                assemblyNode = base.Nodes[i] as AssemblyNode;
                if ((assemblyNode != null) && (assembly == assemblyNode.Assembly)) {
                    return assemblyNode;
                }
            }
            return null;
        }

        /// <summary>
        /// The module must have a non-null Assembly. Its assembly's root node is found first, and
        /// the module is then searched for inside that root.
        /// </summary>
        private ModuleNode FindModuleNode(IModule module) {
            AssemblyNode assemblyNode;
            assemblyNode = this.FindAssemblyNode(module.Assembly);
            if (assemblyNode != null) {
                return assemblyNode.FindModuleNode(module);
            }
            return null;
        }

        /// <summary>
        /// Checks root nodes only, with exact string equality. In the assembly view the roots are
        /// AssemblyNodes, so this returns null.
        /// </summary>
        private NamespaceNode FindNamespaceNode(string name) {
            NamespaceNode namespaceNode;
            for (int i = 0; i < base.Nodes.Count; i++) {
                namespaceNode = base.Nodes[i] as NamespaceNode;
                if ((namespaceNode != null) && (name == namespaceNode.Namespace.Name)) {
                    return namespaceNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a type node from the outside in. For a nested type whose Owner is Outer, it
        /// first finds Outer's node recursively and then asks that node for the child. A top-level
        /// type is found under a namespace root in the namespace view, or through module node, then
        /// namespace node, then type node in the assembly view.
        /// </summary>
        private TypeNode FindTypeNode(ITypeDeclaration typeDeclaration) {
            ITypeReference ownerType;
            TypeNode ownerNode;
            NamespaceNode namespaceNode;
            IModule module;
            ModuleNode moduleNode;
            NamespaceNode moduleNamespaceNode;
            TypeNode typeNode;
            ownerType = typeDeclaration.Owner as ITypeReference;
            if (ownerType != null) {
                // The owner reference must resolve to a declaration. A null result would be
                // dereferenced by the recursive call.
                ownerNode = this.FindTypeNode(ownerType.Resolve());
                if (ownerNode == null) {
                    return null;
                }
                return ownerNode.FindChildNode(typeDeclaration);
            }
            // Reads the stored configuration, so LoadConfiguration must have run before any type
            // lookup.
            if (this.configuration.GetProperty("AssemblyBrowser.View") == "namespace") {
                namespaceNode = this.FindNamespaceNode(typeDeclaration.Namespace);
                if (namespaceNode != null) {
                    return namespaceNode.FindTypeNode(typeDeclaration);
                }
                return null;
            }
            // A top-level type whose Owner is neither a type reference nor a module is not found,
            // and null is returned.
            module = typeDeclaration.Owner as IModule;
            if (module != null) {
                moduleNode = this.FindModuleNode(module);
                if (moduleNode != null) {
                    moduleNamespaceNode = moduleNode.FindNamespaceNode(typeDeclaration.Namespace);
                    if (moduleNamespaceNode != null) {
                        typeNode = moduleNamespaceNode.FindTypeNode(typeDeclaration);
                        return typeNode;
                    }
                }
            }
            return null;
        }

        private ResourceNode FindResourceNode(IResource resource) {
            AssemblyNode assemblyNode;
            ResourceNode resourceNode;
            // Resource.Module must be non-null, or this line throws before any search is made.
            assemblyNode = this.FindAssemblyNode(resource.Module.Assembly);
            if (assemblyNode != null) {
                resourceNode = assemblyNode.FindResourceNode(resource);
                if (resourceNode != null) {
                    return resourceNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Enables each button whose Value is a path string according to IsPathRegistered. This
        /// view's own IsPathRegistered answers the back and forward paths through CanGoBack and
        /// CanGoForward.
        /// </summary>
        private void UpdateCommandStates(ICommandBar commandBar) {
            IComposablePathRegistry registry;
            string path;
            registry = (IComposablePathRegistry) this.GetServiceProvider().GetService(typeof(IComposablePathRegistry));
            foreach (ICommandBarItem item in commandBar.Items) {
                // Items whose Value is not a string, separators for example, keep their current
                // enabled state.
                if ((item.Value != null) && (item.Value is string)) {
                    path = (string) item.Value;
                    item.Enabled = registry.IsPathRegistered(path);
                }
            }
        }

        /// <summary>
        /// All buttons share one click handler. The path stored in Value, not the displayed text,
        /// decides what a click does.
        /// </summary>
        private void AddButton(ICommandBar commandBar, Image image, string text, Keys shortcut, string path) {
            ICommandBarButton button;
            button = commandBar.Items.AddButton(text, image, new EventHandler(this.Button_Click), shortcut);
            button.Value = path;
        }

        /// <summary>
        /// The click does no work itself. It hands the button's path to the composable path
        /// registry, to which the constructor added this view and SetActiveNode adds the active
        /// node.
        /// </summary>
        private void Button_Click(object sender, EventArgs e) {
            ICommandBarButton button;
            IComposablePathRegistry registry;
            string path;
            button = (ICommandBarButton) sender;
            // A button with no Value does nothing when clicked.
            if (button.Value != null) {
                registry = (IComposablePathRegistry) this.serviceProvider.GetService(typeof(IComposablePathRegistry));
                path = (string) button.Value;
                registry.RegisterPath(path);
            }
        }

        /// <summary>
        /// The tree takes back and forward, from the main menu and from its context menus.
        /// </summary>
        public void RegisterPath(string path) {
            // Each path is matched against both a string-table entry and a literal, so the main
            // menu entries and the context-menu buttons reach the same action. Any other path is
            // ignored here.
            if ((path == StringTable.GetString(12196)) || (path == "serShowAllMembers")) {
                this.GoBack();
            }
            if ((path == StringTable.GetString(12242)) || (path == "serShowAssemblyView")) {
                this.GoForward();
            }
        }

        /// <summary>
        /// Reports true only for the back or forward path, and only when that step is possible.
        /// Every other path gets false from this view.
        /// </summary>
        public bool IsPathRegistered(string path) {
            if ((path == StringTable.GetString(12196)) || (path == "serShowAllMembers")) {
                return this.CanGoBack();
            }
            if ((path == StringTable.GetString(12242)) || (path == "serShowAssemblyView")) {
                return this.CanGoForward();
            }
            return false;
        }

        /// <summary>
        /// True only when history exists and the current entry still links to an earlier one.
        /// </summary>
        public bool CanGoBack() {
            if (this.currentEntry != null) {
                return (this.currentEntry.Back != null);
            }
            return false;
        }

        /// <summary>
        /// True only when the current entry links to a later entry. Recording a new entry replaces
        /// that link.
        /// </summary>
        public bool CanGoForward() {
            if (this.currentEntry != null) {
                return (this.currentEntry.Forward != null);
            }
            return false;
        }

        public void GoBack() {
            // Trimming first unlinks entries whose nodes have left the tree, so the step below
            // cannot land on a removed node.
            this.TrimHistory();
            if (this.CanGoBack()) {
                // The programmatic selection still runs OnAfterSelect, and through it
                // SetActiveNode, which refreshes menu button states. The history position, though,
                // is moved here and not by recording.
                this.historyEnabled = false;
                this.currentEntry = this.currentEntry.Back;
                base.SelectedNode = this.currentEntry.Node;
                this.historyEnabled = true;
                // Trims again around the new position, so the 32-step limit is measured from where
                // the user now is.
                this.TrimHistory();
            }
        }

        public void GoForward() {
            // Mirrors GoBack, stepping along Forward links instead of Back links.
            this.TrimHistory();
            if (this.CanGoForward()) {
                this.historyEnabled = false;
                this.currentEntry = this.currentEntry.Forward;
                base.SelectedNode = this.currentEntry.Node;
                this.historyEnabled = true;
                this.TrimHistory();
            }
        }

        /// <summary>
        /// Does nothing while history is disabled, for a null node, or when the node equals the
        /// current entry. Duplicate consecutive selections therefore add nothing.
        /// </summary>
        internal void RecordNavigation(TreeNode node) {
            NavigationEntry entry;
            if (this.historyEnabled && (node != null)) {
                if ((this.currentEntry == null) || (this.currentEntry.Node != node)) {
                    entry = new NavigationEntry();
                    entry.Node = node;
                    // The new entry links back to the current one. Setting the current entry's
                    // Forward below detaches any later entries, the way browser history drops
                    // forward pages after a new visit. For example, with history A then B, going
                    // back to A and selecting C yields A then C, and B is no longer reachable
                    // forward.
                    entry.Back = this.currentEntry;
                    if (this.currentEntry != null) {
                        this.currentEntry.Forward = entry;
                    }
                    this.currentEntry = entry;
                    this.TrimHistory();
                }
            }
        }

        /// <summary>
        /// Two walks start at the current entry, one along Back links and one along Forward links,
        /// each counting steps from zero. An entry is spliced out when it is more than 32 steps
        /// away, or when its node no longer belongs to a tree view.
        /// </summary>
        public void TrimHistory() {
            NavigationEntry entry;
            int count;
            NavigationEntry forward;
            NavigationEntry back;
            count = 0;
            entry = this.currentEntry;
            while (entry != null) {
                // The count is checked before it is incremented, so entries up to 32 steps away
                // are kept. Entry 33 is the first one cut.
                if ((count > 0x20) || ((entry.Node != null) && (entry.Node.TreeView == null))) {
                    forward = entry.Forward;
                    back = entry.Back;
                    // Splicing joins the entry's neighbours to each other. Because the removed
                    // entry keeps its own Back link, the walk continues past it, and every later
                    // entry is spliced onto the same kept neighbour. That neighbour's link ends up
                    // null once the walk reaches the end of the list.
                    if (forward != null) {
                        forward.Back = back;
                    }
                    if (back != null) {
                        back.Forward = forward;
                    }
                    // Clearing Node releases the tree node and exempts the entry from the
                    // removed-node test. The current entry itself can be spliced this way while
                    // still being the current entry.
                    entry.Node = null;
                }
                count++;
                entry = entry.Back;
            }
            // The forward walk restarts the count at the current entry. The limit therefore
            // applies separately in each direction: 32 steps back and 32 steps forward.
            count = 0;
            entry = this.currentEntry;
            while (entry != null) {
                if ((count > 0x20) || ((entry.Node != null) && (entry.Node.TreeView == null))) {
                    forward = entry.Forward;
                    back = entry.Back;
                    if (forward != null) {
                        forward.Back = back;
                    }
                    if (back != null) {
                        back.Forward = forward;
                    }
                    entry.Node = null;
                }
                count++;
                entry = entry.Forward;
            }
        }

        /// <summary>
        /// One step of the selection history, in a doubly linked list that RecordNavigation extends
        /// and TrimHistory prunes.
        /// </summary>
        private sealed class NavigationEntry {
            /// <summary>
            /// The later entry, or null at the newest end of the list.
            /// </summary>
            public AssemblyTreeView.NavigationEntry Forward;
            /// <summary>
            /// The earlier entry, or null at the oldest end of the list.
            /// </summary>
            public AssemblyTreeView.NavigationEntry Back;
            /// <summary>
            /// The selected tree node. TrimHistory sets it to null when it splices the entry out.
            /// </summary>
            public TreeNode Node;
        }
    }
}
