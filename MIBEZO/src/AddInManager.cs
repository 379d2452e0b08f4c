/*
 * Finds DLLs in the Plugins folder next to the executable, loads them, and creates every type
 * marked with AddInAttribute that implements IAddIn. It keeps the live instances in a list, a name
 * map and a per-instance status record. LoadAllAddIns drives the whole path: shut down the current
 * instances, list the files, skip libraries whose assembly name is already loaded, load the
 * assembly, then check, create, initialise and register each marked type. A static AssemblyResolve
 * handler, shared by every manager in the process, finds missing dependencies in the plugin
 * folders. Running an add-in goes through ResolveAddIn, and reloads, shutdowns and language
 * changes end in the AddInsChanged event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Discovers, loads and tracks AMS add-ins.
    /// 
    /// Features:
    ///  * Subfolder scanning of the Plugins folder (optional)
    ///  * Skip / update of already-loaded assemblies (idempotent reload)
    ///  * Libraries the host or another add-in already provides are reused
    ///    instead of being loaded a second time
    ///  * Status + failure tracking (AddInInfo) and a load report
    ///  * Safe iteration of the live add-in collection
    ///  * AddInsChanged event so the UI can refresh after (re)loading
    /// </summary>
    public class AddInManager
    {
        /// <summary>
        /// Created once in the constructor and handed to every add-in through Initialize and
        /// AddInContext, so all add-ins of this manager share one API instance.
        /// </summary>
        private readonly AMSAPI api;
        private readonly string pluginsFolder;

        /// <summary>
        /// Static, because the AssemblyResolve handler is attached once per process. A second
        /// manager only replaces resolverRoot and does not attach another handler.
        /// </summary>
        private static bool resolverInstalled;
        private static string resolverRoot;

        /// <summary>
        /// Holds instances in the order they loaded successfully. ShutdownCore walks this list to
        /// call Shutdown on each one.
        /// </summary>
        private readonly List<IAddIn> loadedAddIns = new List<IAddIn>();
        /// <summary>
        /// Keys are add-in names and are compared ordinally, so "Export" and "export" are separate
        /// keys. ResolveAddIn adds the case-insensitive fallback on top of this.
        /// </summary>
        private readonly Dictionary<string, IAddIn> addInMap = new Dictionary<string, IAddIn>(StringComparer.Ordinal);
        /// <summary>
        /// Holds one record per add-in type marked with the attribute, and one record per file
        /// whose load threw. It is cleared only by LoadAllAddIns and ShutdownAll.
        /// </summary>
        private readonly List<AddInInfo> report = new List<AddInInfo>();

        // Live status records, keyed by instance
        private readonly Dictionary<IAddIn, AddInInfo> infoByInstance = new Dictionary<IAddIn, AddInInfo>();
        // DLLs that actually declare add-ins; these are loaded from bytes,
        // helper libraries always come from the host's copies. Shared by every manager in the
        // process, since a second manager finds the add-in assemblies already loaded.
        private static readonly HashSet<string> ownedAssemblyPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public AMSAPI Api { get { return api; } }

        /// <summary>
        /// When true, the scan goes exactly one level below Plugins. DLLs in deeper folders are
        /// never listed.
        /// </summary>
        public bool SearchSubfolders { get; set; } = true;

        /// <summary>Result of the most recent load; one entry per plugin file.</summary>
        public IReadOnlyList<AddInInfo> LoadReport { get { return report; } }

        /// <summary>Raised after add-ins were (re)loaded or shut down.</summary>
        public event Action AddInsChanged;

        /// <summary>
        /// Creates the Plugins folder if it is missing, so the enumeration later does not fail on a
        /// fresh install. Then it points the process-wide resolver at that folder.
        /// </summary>
        public AddInManager(MainForm mainForm)
        {
            api = new AMSAPI(mainForm);
            pluginsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            if (!Directory.Exists(pluginsFolder)) Directory.CreateDirectory(pluginsFolder);
            InstallResolver(pluginsFolder);

            api.LanguageChanged += OnApiLanguageChanged;
        }

        /// <summary>
        /// Loops over a snapshot of the report, so the loop is not disturbed if add-in code called
        /// from GetDisplayInfo changes the report. Failed and incompatible records are skipped
        /// because they have no instance to ask.
        /// </summary>
        private void OnApiLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            // Re-query every live add-in for that language (see ApplyLocalizedInfo).
            foreach (AddInInfo r in report.ToList())
            {
                if (r.State != AddInState.Loaded) continue;
                ApplyLocalizedInfo(r, e.NewLanguage);
            }

            RaiseChanged();
        }

        /// <summary>Sets DisplayName/DisplayDescription/DisplayCategory from GetDisplayInfo
        /// (if available), otherwise from the neutral add-in info.</summary>
        private void ApplyLocalizedInfo(AddInInfo info, AmsLanguage language)
        {
            // The neutral values are set first, so a missing IAddInLocalized, a null result, blank
            // fields or an exception all leave usable display text. A blank localized field falls
            // back per field, not for the whole record.
            info.DisplayName = info.Name;
            info.DisplayDescription = info.Description;
            info.DisplayCategory = info.Category;

            IAddInLocalized localized = info.Instance as IAddInLocalized;
            if (localized == null) return;

            try
            {
                AddInDisplayInfo d = localized.GetDisplayInfo(language);
                if (d == null) return;
                if (!string.IsNullOrWhiteSpace(d.Name)) info.DisplayName = d.Name;
                if (!string.IsNullOrWhiteSpace(d.Description)) info.DisplayDescription = d.Description;
                if (!string.IsNullOrWhiteSpace(d.Category)) info.DisplayCategory = d.Category;
            }
            catch (Exception ex)
            {
                api.Log("Add-in '" + info.Name + "': GetDisplayInfo failed: " + ex.Message, LogLevel.Warning);
            }
        }

        public string PluginsFolder { get { return pluginsFolder; } }

        // ---------------------------------------------------------------
        // Loading
        // ---------------------------------------------------------------

        /// <summary>Scans the Plugins folder and (re)loads all add-ins found there.
        /// Previously loaded add-ins are shut down first. Safe to call repeatedly.</summary>
        public void LoadAllAddIns()
        {
            // The report has to outlive shutdown so that shutdown does not touch the new load.
            // Shutdown also runs the settings save before any new instances exist.
            ShutdownCore();      // shut down + clear tracked instances (no report clear yet)
            report.Clear();      // start a fresh report AFTER shutdown

            // The file list is sorted and fixed before any load starts. Assemblies loaded during
            // this loop therefore do not change which files are tried.
            List<string> files = EnumerateCandidateFiles();
            api.Log(string.Format("Loading add-ins from {0} ({1} DLL(s)). API {2}",
                pluginsFolder, files.Count, "2.29"), LogLevel.Info);

            foreach (string dllFile in files)
            {
                // An exception from one file is caught here, so the remaining files still load.
                // The file gets a Failed record named after the file, because no add-in name could
                // be read.
                try { LoadAddInFromFile(dllFile); }
                catch (Exception ex)
                {
                    api.Log("Failed to load add-in from " + Path.GetFileName(dllFile) + ": " + ex.Message, LogLevel.Error);
                    api.Log(ex.ToString(), LogLevel.Debug);
                    report.Add(new AddInInfo
                    {
                        Name = Path.GetFileName(dllFile),
                        AssemblyPath = dllFile,
                        State = AddInState.Failed,
                        Error = ex.Message,
                        LoadedAtUtc = DateTime.UtcNow
                    });
                }
            }

            // The first count takes the records in the Loaded state. The second takes every other
            // record, whether Failed or Incompatible, and any record makes the summary a warning.
            int failed = report.Count(r => r.State == AddInState.Loaded);
            int problems = report.Count(r => r.State != AddInState.Loaded);
            api.Log("Loaded " + failed + " add-in(s)" +
                    (problems > 0 ? ", " + problems + " problem(s) (see add-in report)." : "."),
                    problems > 0 ? LogLevel.Warning : LogLevel.Info);

            RaiseChanged();
        }

        /// <summary>Same as LoadAllAddIns but intended for the user-facing "reload" command.</summary>
        public void ReloadAll()
        {
            api.Log("Reloading add-ins...", LogLevel.Info);
            LoadAllAddIns();
        }

        /// <summary>
        /// Errors from the folder scan are logged and swallowed. Whatever was collected before the
        /// error is still returned, so an unreadable subfolder can cut the list short.
        /// </summary>
        private List<string> EnumerateCandidateFiles()
        {
            List<string> files = new List<string>();
            try
            {
                files.AddRange(Directory.GetFiles(pluginsFolder, "*.dll"));
                if (SearchSubfolders)
                {
                    foreach (string sub in Directory.GetDirectories(pluginsFolder))
                        files.AddRange(Directory.GetFiles(sub, "*.dll"));
                }
            }
            catch (Exception ex)
            {
                api.Log("Could not enumerate the Plugins folder: " + ex.Message, LogLevel.Error);
            }

            // Order for determinism.
            return files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                        .ToList();
        }

        /// <summary>Returns true when the assembly is just a library (e.g. netstandard, Clipper)
        /// that the host or another add-in already provides – in that case we must not load it
        /// a second time. Files that are not managed assemblies are skipped as well.</summary>
        private bool IsHostProvided(string dllFile)
        {
            // Reads only the assembly identity from the file. A native DLL throws
            // BadImageFormatException here and is skipped as if the host provided it, so it is
            // never passed to Assembly loading.
            AssemblyName asmName;
            try { asmName = AssemblyName.GetAssemblyName(dllFile); }
            catch (BadImageFormatException) { api.Log("Skipped " + Path.GetFileName(dllFile) + " (not a managed assembly).", LogLevel.Debug); return true; }
            catch (Exception ex) { api.Log("Skipped " + Path.GetFileName(dllFile) + ": " + ex.Message, LogLevel.Debug); return true; }
            // A path already known to declare add-ins must pass this check. Otherwise, on a
            // reload, the copy loaded the first time would match by name, and the add-in would be
            // skipped.
            if (ownedAssemblyPaths.Contains(Path.GetFullPath(dllFile))) return false;

            // Compares only the simple assembly name, not its version or key. A plugin-folder DLL
            // is skipped whenever any assembly with that name is already in the AppDomain.
            return AppDomain.CurrentDomain.GetAssemblies().Any(a =>
                string.Equals(a.GetName().Name, asmName.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The first time a file is seen, its path is not yet in ownedAssemblyPaths, so it is
        /// loaded with LoadFrom. Once a type in it is found to carry AddInAttribute, every later
        /// reload takes the byte branch and creates a fresh assembly copy.
        /// </summary>
        private Assembly LoadAssembly(string dllFile)
        {
            // Libraries are loaded via LoadFrom; missing dependencies are handled
            // by the resolver installed by InstallResolver().
            string fullPath = Path.GetFullPath(dllFile);
            if (ownedAssemblyPaths.Contains(fullPath))
            {
                // An add-in DLL that we recognised as a known add-in: reload it
                // from bytes from the original location so the assembly file does not remain locked.
                byte[] image = File.ReadAllBytes(fullPath);
                // A matching .pdb next to the DLL is loaded together with the image, so stack
                // traces from add-ins loaded from bytes can still carry symbol information.
                string pdbPath = Path.ChangeExtension(fullPath, ".pdb");
                byte[] symbols = File.Exists(pdbPath) ? File.ReadAllBytes(pdbPath) : null;
                return symbols != null ? Assembly.Load(image, symbols) : Assembly.Load(image);
            }

            // Assemblies loaded with LoadFrom keep their file location. The resolver can then
            // probe the requester's own folder for its dependencies.
            return Assembly.LoadFrom(fullPath);
        }

        private void LoadAddInFromFile(string dllFile)
        {
            if (IsHostProvided(dllFile)) return;

            api.Log("Loading: " + Path.GetFileName(dllFile), LogLevel.Debug);
            Assembly asm = LoadAssembly(dllFile);
            Type[] types;
            // When GetTypes fails partway, the types that did load are still used. The null
            // entries in rtle.Types are the types that failed, and they are filtered out.
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException rtle)
            {
                // Load what we can; the bad types are logged.
                api.Log("Type load errors in " + Path.GetFileName(dllFile) + ":", LogLevel.Error);
                foreach (Exception le in rtle.LoaderExceptions) api.Log("  - " + le?.Message, LogLevel.Error);
                types = rtle.Types.Where(t => t != null).ToArray();
            }

            foreach (Type type in types)
            {
                AddInAttribute attr = type.GetCustomAttribute<AddInAttribute>();
                if (attr == null) continue;
                // The path is recorded before the type is checked. A DLL with a marked but broken
                // type is still treated as an add-in file on the next reload. The HashSet ignores
                // the repeat adds when there are several types.
                ownedAssemblyPaths.Add(Path.GetFullPath(dllFile));

                LoadAddInType(dllFile, type, attr);
            }
        }

        private void LoadAddInType(string dllFile, Type type, AddInAttribute attr)
        {
            // The record is built from the attribute alone and added to the report before any
            // checks, so every failure below shows up in the report with this metadata. A blank
            // attribute Id falls back to the type's full name.
            AddInInfo info = new AddInInfo
            {
                Id = string.IsNullOrWhiteSpace(attr.Id) ? type.FullName : attr.Id,
                Name = attr.Name,
                Description = attr.Description,
                Version = attr.Version,
                Author = attr.Author,
                Category = attr.Category,
                MinApiVersion = attr.MinApiVersion,
                Order = attr.Order,
                AssemblyPath = dllFile,
                TypeName = type.FullName,
                LoadedAtUtc = DateTime.UtcNow
            };
            report.Add(info);

            // The IAddIn check and the abstract/interface check come before CreateInstance. A type
            // that fails either one is never constructed.
            if (!typeof(IAddIn).IsAssignableFrom(type))
            {
                Fail(info, AddInState.Failed, "Type " + type.FullName +
                                              " has AddInAttribute but does not implement IAddIn.", LogLevel.Warning);
                return;
            }
            if (type.IsAbstract || type.IsInterface)
            {
                Fail(info, AddInState.Failed, "Type " + type.FullName + " is abstract and cannot be created.", LogLevel.Warning);
                return;
            }

            // An incompatible add-in is marked Incompatible instead of Failed, so the report can
            // tell the two cases apart.
            string apiError = CheckApiVersion(attr.MinApiVersion);
            if (apiError != null)
            {
                Fail(info, AddInState.Incompatible, "Add-in '" + attr.Name + "' refused: " + apiError, LogLevel.Error);
                return;  // do not instantiate an add-in that wants a newer/incompatible API
            }

            IAddIn addIn = null;
            try
            {
                // Activator.CreateInstance needs a public parameterless constructor. An exception
                // thrown by the constructor arrives wrapped in TargetInvocationException and is
                // unwrapped in the catch below.
                addIn = (IAddIn)Activator.CreateInstance(type);
                if (addIn == null)
                {
                    Fail(info, AddInState.Failed, "Failed to create instance of " + type.FullName + ".", LogLevel.Error);
                    return;
                }

                // A non-blank Name from the instance wins over the attribute's Name. The winning
                // name is the one used for the duplicate check and as the map key.
                string name = string.IsNullOrWhiteSpace(addIn.Name) ? attr.Name : addIn.Name;
                info.Name = name;
                if (string.IsNullOrWhiteSpace(name))
                {
                    Fail(info, AddInState.Failed, "Add-in " + type.FullName + " has no name.", LogLevel.Error);
                    return;
                }
                // The check runs before Initialize, so a duplicate is never initialised. Files are
                // processed in sorted path order, which decides which of two add-ins with the same
                // name survives.
                if (addInMap.ContainsKey(name))
                {
                    Fail(info, AddInState.Failed,
                         "Duplicate add-in name '" + name + "' (" + Path.GetFileName(dllFile) + "); the first one is kept.",
                         LogLevel.Error);
                    return;
                }

                // Initialize runs before OnLoaded. If either one throws, the catch calls Shutdown
                // on the instance and the add-in is never registered.
                addIn.Initialize(api);

                IAddInV2 v2 = addIn as IAddInV2;
                if (v2 != null) v2.OnLoaded(new AddInContext(api, info.Id, name, dllFile));

                // Each metadata property that throws or returns null keeps the attribute's value
                // instead.
                info.Description = SafeText(() => addIn.Description, info.Description);
                info.Version = SafeText(() => addIn.Version, info.Version);
                info.Author = SafeText(() => addIn.Author, info.Author);

                // Registration happens only after initialisation succeeded, so the list, the map
                // and infoByInstance contain only add-ins in the Loaded state.
                loadedAddIns.Add(addIn);
                addInMap[name] = addIn;
                infoByInstance[addIn] = info;
                info.Instance = addIn;
                info.State = AddInState.Loaded;
                ApplyLocalizedInfo(info, api.CurrentLanguage);
                api.Log("Loaded add-in: " + name + " v" + info.Version + " by " + info.Author, LogLevel.Info);
            }
            catch (Exception ex)
            {
                // Shutdown is attempted so a partly initialised add-in can release what it took.
                // An exception from Shutdown itself is ignored, so the original failure is the one
                // reported.
                if (addIn != null) { try { addIn.Shutdown(); } catch { } }
                Exception inner = (ex is TargetInvocationException) && ex.InnerException != null ? ex.InnerException : ex;
                Fail(info, AddInState.Failed, "Add-in '" + info.Name + "' failed to initialise: " + inner.Message, LogLevel.Error);
                api.Log(inner.ToString(), LogLevel.Debug);
            }
        }

        /// <summary>Optional compatibility gate: refuses add-ins built for a newer API than this AMS.
        /// Returns null when the add-in is compatible, otherwise an explanation.</summary>
        private string CheckApiVersion(string minApiVersion)
        {
            // A missing or blank MinApiVersion counts as compatible, so the add-in is not checked
            // at all.
            if (string.IsNullOrWhiteSpace(minApiVersion)) return null;

            // A null result means the text could not be read as a version. That gives a different
            // message than a version that parses but is not supported.
            Version required = AMSAPI.TryParseApiVersion(minApiVersion);
            if (required == null)
                return "MinApiVersion '" + minApiVersion + "' is not a valid version (expected e.g. \"2.29\").";

            if (!AMSAPI.IsApiVersionSupported(required))
                return "it requires API " + minApiVersion.Trim() + " but this AMS provides API 2.29" +
                       ". Update AMS or use an older add-in build.";

            return null;
        }

        private void Fail(AddInInfo info, AddInState state, string message, LogLevel level)
        {
            info.State = state;
            info.Error = message;
            api.Log(message, level);
        }

        /// <summary>
        /// Turns both a null result and an exception from add-in code into the fallback text. This
        /// keeps a misbehaving property getter from aborting a load or a shutdown.
        /// </summary>
        private static string SafeText(Func<string> getter, string fallback)
        {
            try { return getter() ?? fallback; } catch { return fallback; }
        }

        /// <summary>
        /// The root is set on every call but the handler is attached only once, so the most recent
        /// manager's folder is the one that gets probed.
        /// </summary>
        private static void InstallResolver(string root)
        {
            resolverRoot = root;
            if (resolverInstalled) return;
            resolverInstalled = true;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPluginFolders;
        }

        private static Assembly ResolveFromPluginFolders(object sender, ResolveEventArgs args)
        {
            try
            {
                if (string.IsNullOrEmpty(resolverRoot) || !Directory.Exists(resolverRoot)) return null;
                string wanted = new AssemblyName(args.Name).Name;

                List<string> probeFolders = new List<string>();
                // An assembly loaded from bytes has an empty Location. For those requesters the
                // own-folder probe is skipped and the search starts at the root.
                if (args.RequestingAssembly != null && !args.RequestingAssembly.IsDynamic)
                {
                    string requesterDir = args.RequestingAssembly.Location;
                    if (!string.IsNullOrEmpty(requesterDir)) probeFolders.Add(Path.GetDirectoryName(requesterDir));
                }
                probeFolders.Add(resolverRoot);
                probeFolders.AddRange(Directory.GetDirectories(resolverRoot));

                // Duplicate folders are removed without regard to case, so a requester that lives
                // in the root is not probed twice.
                foreach (string folder in probeFolders.Where(d => !string.IsNullOrEmpty(d)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    string candidate = Path.Combine(folder, wanted + ".dll");
                    // The version in the request is not compared. Any file whose name matches is
                    // loaded.
                    if (File.Exists(candidate)) return Assembly.LoadFrom(candidate);
                }
            }
            catch
            {
                // never let the resolver throw during assembly binding
            }
            return null;
        }

        // ---------------------------------------------------------------
        // Queries / execution
        // ---------------------------------------------------------------

        public List<IAddIn> GetAddIns() { return loadedAddIns; }
        /// <summary>
        /// Uses the same lenient lookup as execution, so it can return an instance whose key
        /// differs only in case, or that matches only by display name.
        /// </summary>
        public IAddIn GetAddIn(string name) { return ResolveAddIn(name); }

        /// <summary>Status record for a loaded add-in (or null).</summary>
        public AddInInfo GetAddInInfo(IAddIn addIn)
        {
            AddInInfo info;
            // A null add-in, or an instance from before the last reload or shutdown, returns null,
            // because infoByInstance is cleared on every shutdown.
            return (addIn != null && infoByInstance.TryGetValue(addIn, out info)) ? info : null;
        }

        /// <summary>
        /// Lists every record in the order it was added. The error text goes on an indented line
        /// below the record it belongs to.
        /// </summary>
        public string BuildReport()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("AMS add-in API 2.29");
            sb.AppendLine("Plugins folder: " + pluginsFolder);
            sb.AppendLine();
            if (report.Count == 0) sb.AppendLine("No add-ins were found.");
            foreach (AddInInfo r in report)
            {
                sb.AppendLine(string.Format("[{0}] {1} {2} ({3})", r.State, r.Name, r.Version, Path.GetFileName(r.AssemblyPath)));
                if (!string.IsNullOrEmpty(r.Error)) sb.AppendLine("    " + r.Error);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The name is read from the given instance and then looked up again. After a reload, a
        /// caller holding an old instance runs the live instance with the same name, and the old
        /// one is used only when no match is found.
        /// </summary>
        public void ExecuteAddIn(IAddIn addIn)
        {
            if (addIn == null) { api.Log("ExecuteAddIn: add-in instance is null.", LogLevel.Warning); return; }

            string displayName;
            // If reading Name throws, the type name is used instead. That name usually fails the
            // lookup, and the given instance runs as is.
            try { displayName = addIn.Name; } catch { displayName = addIn.GetType().Name; }

            IAddIn live = ResolveAddIn(displayName);
            IAddIn toRun = live ?? addIn;
            try
            {
                IAddInV2 v2 = toRun as IAddInV2;
                // A V2 add-in can refuse to run. That is logged as a warning, not shown to the
                // user.
                if (v2 != null && !v2.CanExecute())
                {
                    api.Log("Add-in " + displayName + " cannot run right now (CanExecute returned false).", LogLevel.Warning);
                    return;
                }
                // The elapsed time is logged only when Execute returns normally. Exceptions go to
                // the catch, which logs the error and also shows it in a message box.
                Stopwatch sw = Stopwatch.StartNew();
                toRun.Execute();
                api.Log(string.Format("Add-in {0} finished in {1} ms.", displayName, sw.ElapsedMilliseconds), LogLevel.Debug);
            }
            catch (Exception ex)
            {
                Exception inner = (ex is TargetInvocationException) && ex.InnerException != null ? ex.InnerException : ex;
                api.Log("Error while executing add-in " + displayName + ": " + inner.Message, LogLevel.Error);
                api.Log(inner.ToString(), LogLevel.Debug);
                api.ShowMessage("An error occurred while running the add-in:\n" + inner.Message, "Error", MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Unlike the instance overload, a name that does not resolve only logs a warning. Nothing
        /// is run and no message box is shown.
        /// </summary>
        public void ExecuteAddIn(string name)
        {
            IAddIn addIn = ResolveAddIn(name);
            if (addIn == null)
            {
                api.Log("Add-in '" + (name ?? "(null)") + "' is not loaded (missing or null map entry). Reload add-ins or check the add-in report.", LogLevel.Warning);
                return;
            }
            try
            {
                IAddInV2 v2 = addIn as IAddInV2;
                if (v2 != null && !v2.CanExecute())
                {
                    api.Log("Add-in " + name + " cannot run right now (CanExecute returned false).", LogLevel.Warning);
                    return;
                }
                Stopwatch sw = Stopwatch.StartNew();
                addIn.Execute();
                api.Log(string.Format("Add-in {0} finished in {1} ms.", name, sw.ElapsedMilliseconds), LogLevel.Debug);
            }
            catch (Exception ex)
            {
                Exception inner = (ex is TargetInvocationException) && ex.InnerException != null ? ex.InnerException : ex;
                api.Log("Error while executing add-in " + name + ": " + inner.Message, LogLevel.Error);
                api.Log(inner.ToString(), LogLevel.Debug);
                api.ShowMessage("An error occurred while running the add-in:\n" + inner.Message, "Error", MessageBoxIcon.Error);
            }
        }

        /// <summary>Finds the live add-in for a command name / add-in name.
        /// Robust against a null dictionary entry and against stale keys:
        /// falls back to a case-insensitive scan of loaded instances.</summary>
        private IAddIn ResolveAddIn(string name)
        {
            // Lookup stages: an exact ordinal key, then a case-insensitive key or instance Name,
            // then a Loaded report record by Name or DisplayName. For example, with the key
            // "Export", the name "export" is found in the second stage.
            if (string.IsNullOrWhiteSpace(name)) return null;

            IAddIn found;
            if (addInMap.TryGetValue(name, out found) && found != null) return found;
            // A key mapped to null is removed, so later lookups do not find it again.
            if (addInMap.ContainsKey(name) && addInMap[name] == null) addInMap.Remove(name);

            // Case-insensitive / live-scan fallback
            foreach (KeyValuePair<string, IAddIn> kv in addInMap)
            {
                if (kv.Value == null) continue;
                if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
                try
                {
                    // Reading Name runs add-in code. An exception from one add-in must not end the
                    // search through the others.
                    if (string.Equals(kv.Value.Name, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
                }
                catch
                {
                    // swallow read exceptions from one misbehaving add-in
                }
            }

            // Last resort: scan loaded instances (instance property may differ from map key)
            foreach (AddInInfo info in report)
            {
                if (info == null || info.State != AddInState.Loaded || info.Instance == null) continue;
                if (string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(info.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                {
                    // A match by display name is stored under the add-in's neutral name. A later
                    // lookup by that exact neutral name then hits the first stage.
                    if (!string.IsNullOrWhiteSpace(info.Name)) addInMap[info.Name] = info.Instance;
                    return info.Instance;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike LoadAllAddIns, this also empties the report, so BuildReport afterwards says that
        /// no add-ins were found.
        /// </summary>
        public void ShutdownAll()
        {
            ShutdownCore();
            report.Clear();
            RaiseChanged();
        }

        private void ShutdownCore()
        {
            // Iterates a copy, so a Shutdown that changes the list does not break the loop. A
            // failure in one add-in is logged and the others still get their Shutdown.
            foreach (IAddIn addIn in loadedAddIns.ToList())
            {
                try { addIn.Shutdown(); }
                catch (Exception ex) { api.Log("Shutdown of add-in " + SafeText(() => addIn.Name, addIn.GetType().Name) + " failed: " + ex.Message, LogLevel.Warning); }
            }
            // All three lookups are cleared together. After a shutdown, no stale instance can be
            // found by name or by instance.
            loadedAddIns.Clear();
            addInMap.Clear();
            infoByInstance.Clear();

            // Persist add-in settings.
            AddInSettingsStore.SaveAll();
        }

        /// <summary>
        /// Each subscriber is called separately, so a handler that throws is logged and the
        /// remaining handlers still run.
        /// </summary>
        private void RaiseChanged()
        {
            Action handler = AddInsChanged;
            if (handler == null) return;
            foreach (Delegate d in handler.GetInvocationList())
            {
                try { ((Action)d)(); }
                catch (Exception ex) { api.Log("AddInsChanged handler failed: " + ex.Message, LogLevel.Warning); }
            }
        }

        public void OpenPluginsFolder()
        {
            // Passes the folder path to Process.Start, which lets the operating system open it in
            // its file browser. The folder exists because the constructor creates it.
            Process.Start(pluginsFolder);
        }
    }
}
