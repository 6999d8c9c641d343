/// <summary>
/// Hosts the desktop assembly browser. Main registers shell verbs, handles the help and expiry
/// checks, and then builds the host, which creates the managers, registers them under their
/// interfaces in a service container, and runs the main window. The host is itself the
/// IServiceProvider given to the browser, the command managers and the language and add-in
/// managers, so these parts reach one another through GetService. Persistent state lives in one
/// configuration manager. It is filled from a .cfg file beside the executable during construction,
/// and the components write their state back into it before the file is saved when the window
/// closes. Menu, toolbar and context-menu clicks go to private handlers that act on the assembly
/// manager, the assembly loader and the browser.
/// </summary>
internal class ApplicationHost : System.IServiceProvider {
        private MainWindow mainWindow;
        /// <summary>
        /// Path of the .cfg file, derived from the module path in the constructor; it is read there
        /// and overwritten in MainWindow_Closed.
        /// </summary>
        private string configurationFile;
        private ConfigurationManager configurationManager;
        private AssemblyManager assemblyManager;
        private AssemblyLoader assemblyLoader;
        private LanguageManager languageManager;
        /// <summary>
        /// There are two command managers: view commands feed the View menu, the toolbar and the
        /// context menu, and tools commands feed the Tools menus and the context menu.
        /// </summary>
        private CommandManager viewCommandManager;
        private CommandManager toolsCommandManager;
        private DocumentationManager documentationManager;
        private BookmarkManager bookmarkManager;
        private AddInManager addInManager;
        private VisibilityFilter visibilityFilter;
        private UserSettings settings;
        /// <summary>
        /// GetService forwards to this container, so a type is available only after its AddService
        /// call in the constructor has run.
        /// </summary>
        private System.ComponentModel.Design.IServiceContainer serviceContainer = new System.ComponentModel.Design.ServiceContainer();

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for the clipboard, drag
        /// and drop and common dialogs. Main wraps all startup in one try, so an exception from the
        /// host constructor also ends in the error report dialog.
        /// </summary>
        [System.STAThread]
        private static void Main(string[] args) {
            try {
                // Hooked before anything else so that exceptions on the UI thread go to the report
                // dialog while the window runs. The hook is removed only after Run returns
                // normally.
                ErrorReporter.HookThreadException();
                try {
                    // Adds a shell verb for .dll and .exe files. Its command runs this executable
                    // with the clicked file as a quoted argument, which MainWindow_Load then
                    // opens. Writing under ClassesRoot needs rights; an access failure is ignored
                    // and startup continues.
                    Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(".dll").SetValue(null, "dllfile");
                    Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("dllfile\\shell\\Browse with .NET Reflector\\command").SetValue(null, "\"" + typeof(ApplicationHost).Module.FullyQualifiedName + "\" \"%1\"");
                    Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(".exe").SetValue(null, "exefile");
                    Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("exefile\\shell\\Browse with .NET Reflector\\command").SetValue(null, "\"" + typeof(ApplicationHost).Module.FullyQualifiedName + "\" \"%1\"");
                }
                catch (System.UnauthorizedAccessException) {
                }

                // Every CommandLineArguments instance parses the process command line again.
                // GetArgument throws if a switch is repeated, and that exception lands in the
                // outer catch.
                CommandLineArguments arguments = new CommandLineArguments();
                // The /exception switch throws straight into the outer catch, which opens the
                // error report dialog without creating a host.
                if (arguments.GetArgument("exception") != null) {
                    throw new System.Exception();
                }

                // /help or /? shows the usage text and returns before any host or window exists.
                if (arguments.GetArgument("help") != null) {
                    HelpDialog helpDialog = new HelpDialog();
                    string fileName = System.IO.Path.GetFileName(typeof(CommandLineArguments).Module.FullyQualifiedName);
                    helpDialog.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultLocation;
                    helpDialog.Text = ResourceStrings.GetString("ApplicationName");
                    // The usage shows the real executable file name, followed by optional assembly
                    // paths and a /member switch whose value is a member key.
                    helpDialog.Message = "Usage: " + fileName + " [AssemblyFiles] [/member:XmlMemberKey]";
                    helpDialog.ShowDialog();
                    return;
                }

                // Once the current time passes a fixed cutoff, the user is asked whether to fetch
                // a newer version. Yes opens the homepage and exits without starting; No falls
                // through and the browser starts normally.
                if (System.DateTime.Now > new System.DateTime(2004, 3, 31)) {
                    System.IO.StringWriter writer = new System.IO.StringWriter();
                    writer.WriteLine("This version of " + ResourceStrings.GetString("ApplicationName") + " is out of date. Do you want to download a more recent version?");
                    if (System.Windows.Forms.MessageBox.Show(null, writer.ToString(), ResourceStrings.GetString("ApplicationName"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes) {
                        System.Diagnostics.Process.Start(ResourceStrings.GetString("Homepage"));
                        return;
                    }
                }

                // Run blocks until the main window closes.
                new ApplicationHost().Run();
                ErrorReporter.UnhookThreadException();
            }
            catch (System.Exception exception) {
                ErrorReporter.ReportException(exception);
            }
        }

        /// <summary>
        /// Order matters here. The configuration manager comes first and is loaded from the .cfg
        /// file because most later managers read from it while they are built. ErrorReporter gets
        /// it too, so later reports can include it. The main window's browser, tool window and
        /// status bar are registered before the command and language managers, which receive this
        /// host as their provider.
        /// </summary>
        public ApplicationHost() {
            this.configurationManager = new ConfigurationManager();
            this.serviceContainer.AddService(typeof(Reflector.Configuration.IConfigurationManager), this.configurationManager);
            ErrorReporter.Configuration = this.configurationManager;

            // A .config file beside the executable is deleted, and only the .cfg file with the
            // same base name is used. For example, app.exe is paired with app.cfg.
            if (System.IO.File.Exists(System.IO.Path.ChangeExtension(this.GetType().Module.FullyQualifiedName, ".config"))) {
                System.IO.File.Delete(System.IO.Path.ChangeExtension(this.GetType().Module.FullyQualifiedName, ".config"));
            }

            this.configurationFile = System.IO.Path.ChangeExtension(this.GetType().Module.FullyQualifiedName, ".cfg");
            if (System.IO.File.Exists(this.configurationFile)) {
                using (System.IO.Stream stream = System.IO.File.OpenRead(this.configurationFile)) {
                    this.configurationManager.Load(stream);
                }
            }

            this.assemblyManager = new AssemblyManager();
            this.serviceContainer.AddService(typeof(Reflector.Reflection.IAssemblyManager), this.assemblyManager);

            this.assemblyLoader = new AssemblyLoader();
            this.serviceContainer.AddService(typeof(Reflector.Reflection.IAssemblyLoader), this.assemblyLoader);

            // The window reads its own settings at LoadSettings. Its Load event restores the
            // assemblies, and its Closed event saves all state.
            this.mainWindow = new MainWindow(this.configurationManager);
            this.serviceContainer.AddService(typeof(Reflector.Browser.IBrowser), this.mainWindow.Browser);
            this.serviceContainer.AddService(typeof(Reflector.IToolWindow), this.mainWindow.ToolWindow);
            this.serviceContainer.AddService(typeof(Reflector.IStatusBar), this.mainWindow.StatusBar);
            this.mainWindow.LoadSettings();
            this.mainWindow.Load += new System.EventHandler(this.MainWindow_Load);
            this.mainWindow.Closed += new System.EventHandler(this.MainWindow_Closed);
            // The browser resolves services through this host, not directly through the container.
            this.mainWindow.Browser.ServiceProvider = this;
            this.mainWindow.Browser.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Browser_KeyDown);
            // A change of browser node and a change of active language both rerender the document
            // view and rebuild the context menu through UpdateActiveNode.
            this.mainWindow.Browser.ActiveNodeChanged += new System.EventHandler(this.UpdateActiveNode);
            this.mainWindow.Browser.ContextMenu = new Reflector.UserInterface.CommandBarContextMenu();
            this.mainWindow.DocumentView.Navigate += new Reflector.UserInterface.MemberEventHandler(this.DocumentView_Navigate);

            this.viewCommandManager = new CommandManager(this);
            this.viewCommandManager.AddCommand(new DocumentationCommand(), "&Documentation", CommandBarImages.Image15, System.Windows.Forms.Keys.F1);
            this.viewCommandManager.AddCommand(new BookmarksCommand(), "Book&marks", CommandBarImages.Image20, System.Windows.Forms.Keys.F2);
            this.viewCommandManager.AddCommand(new TypeSearchCommand(), "&Type Search", CommandBarImages.Image13, System.Windows.Forms.Keys.F3);
            this.viewCommandManager.AddCommand(new MemberSearchCommand(), "&Member Search", CommandBarImages.Image11, System.Windows.Forms.Keys.F4);
            this.viewCommandManager.AddCommand(new TypeReferencesCommand(), "T&ype References", null, System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F3);
            this.viewCommandManager.AddCommand(new MemberReferencesCommand(), "M&ember References", null, System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F4);

            this.toolsCommandManager = new CommandManager(this);
            this.toolsCommandManager.AddCommand(new DisassemblerCommand(), "&Disassembler", CommandBarImages.Image30, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D);
            this.toolsCommandManager.AddCommand(new DecompilerCommand(), "Decom&piler", null, System.Windows.Forms.Keys.Space);
            this.toolsCommandManager.AddCommand(new OutlineCommand(), "&Outline", null, System.Windows.Forms.Keys.Space);
            this.toolsCommandManager.AddCommand(new CallTreeCommand(), "Call &Tree", null, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T);
            this.toolsCommandManager.AddCommand(new CopyCommand(), "&Copy", CommandBarImages.Image5, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C);
            this.toolsCommandManager.AddCommand(new MsdnHelpCommand(), "&MSDN Documentation", CommandBarImages.Image15, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.M);
            // Only the tools manager is registered as ICommandManager; the view manager is
            // reachable only through this class.
            this.serviceContainer.AddService(typeof(Reflector.ComponentModel.ICommandManager), this.toolsCommandManager);

            this.languageManager = new LanguageManager(this.configurationManager, this);
            this.languageManager.AddLanguage(new CSharpLanguage(), "C#");
            this.languageManager.AddLanguage(new VisualBasicLanguage(), "Visual Basic");
            this.languageManager.AddLanguage(new DelphiLanguage(), "Delphi");
            this.languageManager.ActiveLanguageChanged += new System.EventHandler(this.UpdateActiveNode);
            // C# stays the active language until RestoreActiveLanguage applies the saved choice
            // further down, after the remaining services exist.
            this.languageManager.ActiveLanguage = this.languageManager.FindLanguage(typeof(CSharpLanguage));
            this.serviceContainer.AddService(typeof(Reflector.ComponentModel.ILanguageManager), this.languageManager);

            this.addInManager = new AddInManager(this.configurationManager, this);
            this.serviceContainer.AddService(typeof(Reflector.ComponentModel.IAddInManager), this.addInManager);
            // Add-ins load here with this host as their provider. The documentation, bookmark,
            // visibility and settings services are added below, so they are not yet in the
            // container while LoadAddIns runs.
            this.addInManager.LoadAddIns();

            this.documentationManager = new DocumentationManager(this.configurationManager, this.assemblyLoader);
            this.serviceContainer.AddService(typeof(Reflector.Library.IDocumentationManager), this.documentationManager);

            this.bookmarkManager = new BookmarkManager(this.configurationManager);
            this.serviceContainer.AddService(typeof(Reflector.Library.IBookmarkManager), this.bookmarkManager);

            this.visibilityFilter = new VisibilityFilter(this.configurationManager);
            this.serviceContainer.AddService(typeof(Reflector.Reflection.IVisibility), this.visibilityFilter);

            // UserSettings reads its flags immediately; Options_Click makes it read them again
            // later.
            this.settings = new UserSettings(this.configurationManager);
            this.serviceContainer.AddService(typeof(Reflector.ISettings), this.settings);

            this.languageManager.RestoreActiveLanguage();

            // The menus and toolbar are built last because they take items from both command
            // managers.
            this.BuildMenuBar(this.mainWindow.MenuBar);
            this.BuildToolBar(this.mainWindow.ToolBar);
        }

        /// <summary>
        /// Returns the instance registered for the type. ServiceContainer returns null for a type
        /// that was never added.
        /// </summary>
        public object GetService(System.Type serviceType) {
            return this.serviceContainer.GetService(serviceType);
        }

        /// <summary>
        /// Runs the message loop. MainWindow_Load and MainWindow_Closed fire inside this call.
        /// </summary>
        public void Run() {
            System.Windows.Forms.Application.Run(this.mainWindow);
        }

        /// <summary>
        /// Each selected file is loaded and then opened in turn. An exception from one file goes to
        /// the thread exception handler and stops the loop, leaving the earlier files open.
        /// </summary>
        private void Open_Click(object sender, System.EventArgs e) {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "Open Assembly";
            dialog.Filter = ResourceStrings.GetString("AssemblyFilter");
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                foreach (string fileName in dialog.FileNames) {
                    Reflector.Reflection.IAssembly assembly = this.assemblyLoader.LoadAssemblyFile(fileName);
                    this.assemblyManager.OpenAssembly(assembly);
                }
            }
        }

        private void OpenName_Click(object sender, System.EventArgs e) {
            GlobalAssemblyCacheForm form = new GlobalAssemblyCacheForm();
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                foreach (System.Reflection.AssemblyName assemblyName in form.GetSelectedAssemblies()) {
                    // Assemblies picked from the global assembly cache form are loaded by full
                    // name, not by file path.
                    Reflector.Reflection.IAssembly assembly = this.assemblyLoader.LoadAssembly(assemblyName.FullName);
                    this.assemblyManager.OpenAssembly(assembly);
                }
            }
        }

        /// <summary>
        /// When the active node holds an assembly, that assembly is closed. Otherwise, including
        /// when no node is active, a picker asks which one to close. Closing takes two steps: the
        /// assembly is first closed in the manager and then unloaded from the loader, the same
        /// order CloseAllAssemblies uses.
        /// </summary>
        private void Close_Click(object sender, System.EventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            if (browser.ActiveNode != null) {
                Reflector.Browser.IBrowserNode node = browser.ActiveNode;
                if (node.Value != null && node.Value is Reflector.Reflection.IAssembly) {
                    Reflector.Reflection.IAssembly assembly = (Reflector.Reflection.IAssembly)node.Value;
                    this.assemblyManager.CloseAssembly(assembly);
                    this.assemblyLoader.UnloadAssembly(assembly);
                    return;
                }
            }

            RemoveAssemblyForm form = new RemoveAssemblyForm(this);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK && form.SelectedAssembly != null) {
                this.assemblyManager.CloseAssembly(form.SelectedAssembly);
                this.assemblyLoader.UnloadAssembly(form.SelectedAssembly);
            }
        }

        private void Exit_Click(object sender, System.EventArgs e) {
            this.mainWindow.Close();
        }

        /// <summary>
        /// Reloads everything by round-tripping the list through configuration. The tool window is
        /// closed, the current list is saved, all assemblies are closed and unloaded, and the saved
        /// list is read back.
        /// </summary>
        private void Refresh_Click(object sender, System.EventArgs e) {
            Reflector.IToolWindow toolWindow = (Reflector.IToolWindow)this.GetService(typeof(Reflector.IToolWindow));
            toolWindow.Close();
            this.SaveAssemblyList();
            this.CloseAllAssemblies();
            this.LoadAssemblyList();
        }

        private void Forward_Click(object sender, System.EventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            browser.History.Forward();
        }

        private void Back_Click(object sender, System.EventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            browser.History.Back();
        }

        private void AddIns_Click(object sender, System.EventArgs e) {
            AddInsDialog dialog = new AddInsDialog(this.addInManager);
            dialog.ShowDialog(this.mainWindow);
        }

        /// <summary>
        /// Nothing changes on Cancel. On OK, the active member is captured before the assemblies
        /// are closed. After the form saves its settings, the visibility filter and user settings
        /// reload, the saved list is reopened, and the browser goes back to that member. The member
        /// is null when no node is active or the node's value is not a MemberInfo.
        /// </summary>
        private void Options_Click(object sender, System.EventArgs e) {
            OptionsForm form = new OptionsForm(this.configurationManager);
            if (form.ShowDialog(this.mainWindow) == System.Windows.Forms.DialogResult.OK) {
                Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
                System.Reflection.MemberInfo member = browser.ActiveNode == null ? null : browser.ActiveNode.Value as System.Reflection.MemberInfo;
                this.SaveAssemblyList();
                this.CloseAllAssemblies();
                Reflector.IToolWindow toolWindow = (Reflector.IToolWindow)this.GetService(typeof(Reflector.IToolWindow));
                toolWindow.Close();
                form.SaveSettings();
                this.visibilityFilter.LoadSettings();
                this.settings.Load();
                this.LoadAssemblyList();
                browser.GoToMember(member);
            }
        }

        /// <summary>
        /// Feedback is sent only on OK; send failures are shown by FeedbackSender.
        /// </summary>
        private void Feedback_Click(object sender, System.EventArgs e) {
            FeedbackForm form = new FeedbackForm();
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                FeedbackSender.SendFeedback(form.Email, form.Subject, form.Message);
            }
        }

        private void CheckForUpdates_Click(object sender, System.EventArgs e) {
            System.Diagnostics.Process.Start(ResourceStrings.GetString("Homepage"));
        }

        private void About_Click(object sender, System.EventArgs e) {
            HelpDialog dialog = new HelpDialog();
            dialog.ShowDialog(this.mainWindow);
        }

        /// <summary>
        /// Restores the saved or default list first, then opens each bare argument, which is stored
        /// under the empty key, and then navigates to each /member key. For example, "Foo.dll
        /// /member:K" opens Foo.dll after the saved assemblies and then goes to K if it resolves.
        /// </summary>
        private void MainWindow_Load(object sender, System.EventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            this.LoadAssemblyList();

            CommandLineArguments arguments = new CommandLineArguments();
            if (arguments.GetArguments(string.Empty) != null) {
                foreach (string fileName in arguments.GetArguments(string.Empty)) {
                    Reflector.Reflection.IAssembly assembly = this.assemblyLoader.LoadAssemblyFile(fileName);
                    this.assemblyManager.OpenAssembly(assembly);
                }
            }

            // Keys are resolved only after the files are opened, so a key can refer to an assembly
            // named on the same command line. Keys that resolve to nothing are skipped.
            if (arguments.GetArguments("member") != null) {
                foreach (string memberKey in arguments.GetArguments("member")) {
                    System.Reflection.MemberInfo member = Reflector.Reflection.MemberKey.GetMemberInfo(memberKey, this.assemblyLoader.GetAssemblies());
                    if (member != null) {
                        browser.GoToMember(member);
                    }
                }
            }
        }

        /// <summary>
        /// Every component first writes its state into the configuration manager, and only then is
        /// the whole configuration written to the .cfg file. IO and access errors while writing are
        /// swallowed so that shutdown completes, and the finally block closes any stream that was
        /// opened.
        /// </summary>
        private void MainWindow_Closed(object sender, System.EventArgs e) {
            this.SaveAssemblyList();
            this.mainWindow.SaveSettings();
            this.languageManager.SaveActiveLanguage();
            this.addInManager.SaveAddIns();
            this.bookmarkManager.SaveBookmarks();

            System.IO.Stream stream = null;
            try {
                stream = System.IO.File.Create(this.configurationFile);
                this.configurationManager.Save(stream);
            }
            catch (System.IO.IOException) {
            }
            catch (System.UnauthorizedAccessException) {
            }
            finally {
                if (stream != null) {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Rebuilds the menu each time it opens, so the list comes fresh from the language manager.
        /// The separator placed at build time is cleared on the first drop-down.
        /// </summary>
        private void Languages_DropDown(object sender, System.EventArgs e) {
            Reflector.UserInterface.CommandBarMenu menu = (Reflector.UserInterface.CommandBarMenu)sender;
            menu.Items.Clear();
            menu.Items.AddRange(this.languageManager.GetLanguageMenuItems(false));
            menu.Items.AddSeparator();
            menu.Items.AddButton(CommandBarImages.Image8, "&Add-Ins...", new System.EventHandler(this.AddIns_Click));
        }

        /// <summary>
        /// Lists the tools commands enabled when the menu drops down, followed by the add-ins
        /// entry, rebuilt on every opening.
        /// </summary>
        private void Tools_DropDown(object sender, System.EventArgs e) {
            Reflector.UserInterface.CommandBarMenu menu = (Reflector.UserInterface.CommandBarMenu)sender;
            menu.Items.Clear();
            menu.Items.AddRange(this.toolsCommandManager.GetEnabledCommandItems(false));
            menu.Items.AddSeparator();
            menu.Items.AddButton(CommandBarImages.Image8, "&Add-Ins...", new System.EventHandler(this.AddIns_Click));
        }

        /// <summary>
        /// A member link clicked in the document view moves the browser to that member.
        /// </summary>
        private void DocumentView_Navigate(object sender, Reflector.UserInterface.MemberEventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            browser.GoToMember(e.Member);
        }

        /// <summary>
        /// This item is offered only when the active node's value is a MemberInfo, which is why the
        /// cast holds. Bookmarks are stored as member key strings.
        /// </summary>
        private void AddBookmark_Click(object sender, System.EventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            System.Reflection.MemberInfo member = (System.Reflection.MemberInfo)browser.ActiveNode.Value;
            this.bookmarkManager.AddBookmark(Reflector.Reflection.MemberKey.GetMemberKey(member));
        }

        private void RemoveBookmark_Click(object sender, System.EventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            System.Reflection.MemberInfo member = (System.Reflection.MemberInfo)browser.ActiveNode.Value;
            this.bookmarkManager.RemoveBookmark(Reflector.Reflection.MemberKey.GetMemberKey(member));
        }

        /// <summary>
        /// Pressing Delete in the tree runs the close path: the active assembly is closed, or the
        /// picker opens when the node is not an assembly.
        /// </summary>
        private void Browser_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (e.KeyData == System.Windows.Forms.Keys.Delete) {
                this.Close_Click(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Renders the active node in the active language into a fresh HTML formatter and rebuilds
        /// the browser context menu. Without a node or a language, an empty formatter is still
        /// assigned.
        /// </summary>
        private void UpdateActiveNode(object sender, System.EventArgs e) {
            Reflector.Browser.IBrowser browser = (Reflector.Browser.IBrowser)this.serviceContainer.GetService(typeof(Reflector.Browser.IBrowser));
            Reflector.Browser.IBrowserNode node = browser.ActiveNode;

            Reflector.Library.HtmlFormatter formatter = new Reflector.Library.HtmlFormatter();
            Reflector.ComponentModel.ILanguage language = this.languageManager.ActiveLanguage;
            if (language != null && node != null) {
                node.Format(formatter, language);
            }
            this.mainWindow.DocumentView.HtmlFormatter = formatter;

            // The menu is built in this order: the node's own items with a separator if it has
            // any, then Back and Forward, a bookmark toggle for member nodes, and the enabled view
            // and tools commands. Each group is preceded by a separator only when it has items.
            Reflector.UserInterface.CommandBarItemCollection items = new Reflector.UserInterface.CommandBarItemCollection();
            if (node != null) {
                Reflector.UserInterface.CommandBarItem[] nodeItems = node.GetContextMenu();
                if (nodeItems != null && nodeItems.Length != 0) {
                    items.AddRange(nodeItems);
                    items.AddSeparator();
                }
            }

            items.AddButton(CommandBarImages.Image18, "&Back", new System.EventHandler(this.Back_Click), System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Left);
            items.AddButton(CommandBarImages.Image19, "&Forward", new System.EventHandler(this.Forward_Click), System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Right);

            if (node != null && node.Value != null && node.Value is System.Reflection.MemberInfo) {
                System.Reflection.MemberInfo member = (System.Reflection.MemberInfo)node.Value;
                items.AddSeparator();
                // The toggle shows Remove when the member key is already bookmarked and Add
                // otherwise, so at most one of the two appears.
                if (this.bookmarkManager.Bookmarks.Contains(Reflector.Reflection.MemberKey.GetMemberKey(member))) {
                    items.AddButton("Remove Bookmark", new System.EventHandler(this.RemoveBookmark_Click), System.Windows.Forms.Keys.Delete);
                }
                else {
                    items.AddButton(CommandBarImages.Image21, "Add Bookmark", new System.EventHandler(this.AddBookmark_Click), System.Windows.Forms.Keys.Insert);
                }
            }

            Reflector.UserInterface.CommandBarItem[] viewItems = this.viewCommandManager.GetEnabledCommandItems(true);
            if (viewItems.Length != 0) {
                items.AddSeparator();
                items.AddRange(viewItems);
            }

            Reflector.UserInterface.CommandBarItem[] toolsItems = this.toolsCommandManager.GetEnabledCommandItems(true);
            if (toolsItems.Length != 0) {
                items.AddSeparator();
                items.AddRange(toolsItems);
            }

            this.viewCommandManager.UpdateCommandItems();
            this.toolsCommandManager.UpdateCommandItems();

            // The constructor installed a CommandBarContextMenu on the browser, so this cast finds
            // it. The old items are cleared, not appended to.
            Reflector.UserInterface.CommandBarContextMenu contextMenu = this.mainWindow.Browser.ContextMenu as Reflector.UserInterface.CommandBarContextMenu;
            contextMenu.Items.Clear();
            contextMenu.Items.AddRange(items);
        }

        /// <summary>
        /// Builds the File, View, Languages, Tools and Help menus. Languages and Tools are filled
        /// lazily from their DropDown handlers.
        /// </summary>
        private void BuildMenuBar(Reflector.UserInterface.CommandBar commandBar) {
            Reflector.UserInterface.CommandBarMenu fileMenu = commandBar.Items.AddMenu("&File");
            fileMenu.Items.AddButton(CommandBarImages.Image2, "&Open...", new System.EventHandler(this.Open_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O);
            fileMenu.Items.AddButton("Open &Name...", new System.EventHandler(this.OpenName_Click));
            fileMenu.Items.AddButton(CommandBarImages.Image7, "&Close", new System.EventHandler(this.Close_Click));
            fileMenu.Items.AddSeparator();
            fileMenu.Items.AddButton("E&xit", new System.EventHandler(this.Exit_Click));

            Reflector.UserInterface.CommandBarMenu viewMenu = commandBar.Items.AddMenu("&View");
            viewMenu.Items.AddRange(this.viewCommandManager.GetEnabledCommandItems(false));
            viewMenu.Items.AddSeparator();
            viewMenu.Items.AddButton(CommandBarImages.Image23, "&Refresh", new System.EventHandler(this.Refresh_Click), System.Windows.Forms.Keys.F5);
            viewMenu.Items.AddSeparator();
            viewMenu.Items.AddButton(CommandBarImages.Image18, "&Back", new System.EventHandler(this.Back_Click), System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Left);
            viewMenu.Items.AddButton(CommandBarImages.Image19, "&Forward", new System.EventHandler(this.Forward_Click), System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Right);
            viewMenu.Items.AddSeparator();
            viewMenu.Items.AddButton(CommandBarImages.Image8, "&Options...", new System.EventHandler(this.Options_Click));

            Reflector.UserInterface.CommandBarMenu languagesMenu = commandBar.Items.AddMenu("&Languages");
            languagesMenu.Items.AddSeparator();
            languagesMenu.DropDown += new System.EventHandler(this.Languages_DropDown);

            Reflector.UserInterface.CommandBarMenu toolsMenu = commandBar.Items.AddMenu("&Tools");
            toolsMenu.Items.AddSeparator();
            toolsMenu.DropDown += new System.EventHandler(this.Tools_DropDown);

            Reflector.UserInterface.CommandBarMenu helpMenu = commandBar.Items.AddMenu("&Help");
            helpMenu.Items.AddButton(CommandBarImages.Image35, "&Your Feedback", new System.EventHandler(this.Feedback_Click));
            helpMenu.Items.AddButton("Check for &Updates", new System.EventHandler(this.CheckForUpdates_Click));
            helpMenu.Items.AddSeparator();
            helpMenu.Items.AddButton("&About .NET Reflector...", new System.EventHandler(this.About_Click));
        }

        /// <summary>
        /// The toolbar takes the first four view command items, which by registration order are
        /// Documentation, Bookmarks, Type Search and Member Search. It assumes at least four items
        /// are returned.
        /// </summary>
        private void BuildToolBar(Reflector.UserInterface.CommandBar commandBar) {
            commandBar.Items.AddButton(CommandBarImages.Image18, "&Back", new System.EventHandler(this.Back_Click), System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Left);
            commandBar.Items.AddButton(CommandBarImages.Image19, "&Forward", new System.EventHandler(this.Forward_Click), System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Right);
            commandBar.Items.AddSeparator();
            commandBar.Items.AddButton(CommandBarImages.Image2, "&Open...", new System.EventHandler(this.Open_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O);

            Reflector.UserInterface.CommandBarItem[] viewItems = this.viewCommandManager.GetEnabledCommandItems(false);
            commandBar.Items.Add(viewItems[0]);
            commandBar.Items.Add(viewItems[1]);
            commandBar.Items.Add(viewItems[2]);
            commandBar.Items.Add(viewItems[3]);

            Reflector.UserInterface.CommandBarMenu languagesMenu = commandBar.Items.AddMenu("&Languages");
            languagesMenu.Image = CommandBarImages.Image33;
            languagesMenu.DropDown += new System.EventHandler(this.Languages_DropDown);

            Reflector.UserInterface.CommandBarMenu toolsMenu = commandBar.Items.AddMenu("&Tools");
            toolsMenu.Image = CommandBarImages.Image26;
            toolsMenu.Text = "&Tools";
            toolsMenu.DropDown += new System.EventHandler(this.Tools_DropDown);

            commandBar.Items.AddSeparator();
            commandBar.Items.AddButton(CommandBarImages.Image35, "&Your Feedback", new System.EventHandler(this.Feedback_Click));
        }

        /// <summary>
        /// Counts down from the end so that indices still to be visited stay valid if closing
        /// removes entries. The manager is emptied before the loader.
        /// </summary>
        private void CloseAllAssemblies() {
            for (int i = this.assemblyManager.Assemblies.Count - 1; i >= 0; i--) {
                this.assemblyManager.CloseAssembly(this.assemblyManager.Assemblies[i]);
            }

            for (int i = this.assemblyLoader.Assemblies.Count - 1; i >= 0; i--) {
                this.assemblyLoader.UnloadAssembly(this.assemblyLoader.Assemblies[i]);
            }
        }

        /// <summary>
        /// The resolver is switched off while the list loads and switched on again afterwards. An
        /// entry with neither a CodeBase nor a FullName throws NotSupportedException.
        /// </summary>
        private void LoadAssemblyList() {
            this.assemblyLoader.UseResolver = false;

            Reflector.Configuration.IConfiguration configuration = this.configurationManager.Open("AssemblyManager");
            if (configuration != null) {
                foreach (Reflector.Configuration.IConfiguration item in configuration.Select("Assembly")) {
                    Reflector.Reflection.IAssembly assembly = null;
                    if (item.HasProperty("CodeBase")) {
                        assembly = this.assemblyLoader.LoadAssemblyFile(item.GetProperty("CodeBase"));
                    }
                    else if (item.HasProperty("FullName")) {
                        assembly = this.assemblyLoader.LoadAssembly(item.GetProperty("FullName"));
                    }
                    else {
                        throw new System.NotSupportedException();
                    }

                    this.assemblyManager.OpenAssembly(assembly);
                }
            }
            else {
                // Without a saved section, nine framework assemblies are opened from the runtime
                // directory, which is the folder of the assembly that defines object.
                string directory = System.IO.Directory.GetParent(typeof(object).Assembly.Location).ToString();
                string[] names = new string[] { "mscorlib", "System", "System.Data", "System.Design", "System.Drawing", "System.Web", "System.Web.Services", "System.Windows.Forms", "System.Xml" };
                foreach (string name in names) {
                    string fileName = System.IO.Path.Combine(directory, name + ".dll");
                    Reflector.Reflection.IAssembly assembly = this.assemblyLoader.LoadAssemblyFile(fileName);
                    this.assemblyManager.OpenAssembly(assembly);
                }
            }

            this.assemblyLoader.UseResolver = true;
        }

        /// <summary>
        /// Writes one Assembly entry per open assembly. CodeBase is preferred so that the same file
        /// is reopened, and FullName is used only when there is no code base; LoadAssemblyList
        /// reads both forms back.
        /// </summary>
        private void SaveAssemblyList() {
            Reflector.Configuration.IConfiguration configuration = this.configurationManager.Create("AssemblyManager");
            foreach (Reflector.Reflection.IAssembly assembly in this.assemblyManager.Assemblies) {
                Reflector.Configuration.IConfiguration item = configuration.Add("Assembly");
                if (assembly.CodeBase != null && assembly.CodeBase.Length != 0) {
                    item.SetProperty("CodeBase", assembly.CodeBase);
                }
                else if (assembly.FullName != null && assembly.FullName.Length != 0) {
                    item.SetProperty("FullName", assembly.FullName);
                }
            }
        }
    }
