// Visual Studio host stand-in (see Program.cs): the solution and its projects. A solution is a
// .sln file whose Project lines name project files; a project's items are the Include attributes
// in its item groups. The package sees every path in Windows form (backslashes), which Mono
// maps to this machine's paths (MONO_IOMAP=all).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace VSHost
{
    public class HostSolution : HostObject
    {
        public const uint ROOT = unchecked((uint)-2);
        public const uint NIL = unchecked((uint)-1);

        public string FilePath { get; private set; }
        public string Dir { get; private set; }
        public readonly List<HostProject> Projects = new List<HostProject>();
        public readonly List<IVsSolutionEvents> EventSinks = new List<IVsSolutionEvents>();
        private Dictionary<string, Dictionary<string, string>> _props = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The solution service is there before any solution is open, as in Visual Studio.
        /// </summary>
        public HostSolution()
            : base(typeof(IVsSolution), typeof(IVsHierarchy), typeof(IVsSccProject2), typeof(IVsSolutionPersistence))
        {
        }

        public bool IsOpen { get { return FilePath != null; } }

        public void Open(string path)
        {
            FilePath = Path.GetFullPath(path);
            Dir = Path.GetDirectoryName(FilePath);
            string text = File.ReadAllText(FilePath);
            foreach (Match project in Regex.Matches(text, @"^Project\(""[^""]*""\)\s*=\s*""([^""]*)""\s*,\s*""([^""]*)""", RegexOptions.Multiline))
                Projects.Add(new HostProject(project.Groups[1].Value, Path.Combine(Dir, project.Groups[2].Value.Replace('\\', '/'))));
            _props = ReadSections(text);
        }

        public void Close()
        {
            FilePath = null;
            Dir = null;
            Projects.Clear();
            _props.Clear();
        }

        public string Name { get { return Path.GetFileNameWithoutExtension(FilePath); } }
        public string UserOptionsPath { get { return Path.ChangeExtension(FilePath, ".suo"); } }

        /// <summary>
        /// The package's solution properties: the .sln's GlobalSection blocks, by key.
        /// </summary>
        public IEnumerable<string> PropertyKeys { get { return _props.Keys; } }

        public object PropertyBag(string key)
        {
            Dictionary<string, string> values;
            if (!_props.TryGetValue(key, out values))
                _props[key] = values = new Dictionary<string, string>();
            return new HostPropertyBag(values).Proxy;
        }

        private static Dictionary<string, Dictionary<string, string>> ReadSections(string text)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>();
            foreach (Match section in Regex.Matches(text, @"GlobalSection\(([^)]*)\)[^\n]*\n(.*?)EndGlobalSection", RegexOptions.Singleline))
            {
                var values = new Dictionary<string, string>();
                foreach (Match value in Regex.Matches(section.Groups[2].Value, @"^\s*(\S+)\s*=\s*(.*?)\s*$", RegexOptions.Multiline))
                    values[value.Groups[1].Value] = value.Groups[2].Value;
                sections[section.Groups[1].Value] = values;
            }
            return sections;
        }

        /// <summary>
        /// Writes the properties back into the .sln, each key in its GlobalSection.
        /// </summary>
        public void WriteProperties()
        {
            string text = File.ReadAllText(FilePath);
            foreach (var section in _props)
            {
                StringBuilder block = new StringBuilder("\tGlobalSection(" + section.Key + ") = preSolution\n");
                foreach (var value in section.Value)
                    block.Append("\t\t" + value.Key + " = " + value.Value + "\n");
                block.Append("\tEndGlobalSection\n");
                Regex existing = new Regex(@"\tGlobalSection\(" + Regex.Escape(section.Key) + @"\).*?EndGlobalSection\n", RegexOptions.Singleline);
                if (existing.IsMatch(text))
                    text = existing.Replace(text, block.ToString().Replace("$", "$$"));
                else if (text.Contains("EndGlobal"))
                    text = text.Replace("EndGlobal", block + "EndGlobal");
                else
                    text = text.TrimEnd('\n') + "\nGlobal\n" + block + "EndGlobal\n";
            }
            File.WriteAllText(FilePath, text);
        }

        public HostProject FindProject(IVsHierarchy hierarchy)
        {
            return Projects.FirstOrDefault(p => p.Proxy == (object)hierarchy);
        }

        // IVsSolution

        public int GetSolutionInfo(out string directory, out string file, out string userOptions)
        {
            if (!IsOpen)
            {
                directory = file = userOptions = null;
                return S_OK;
            }
            directory = Program.ToVs(Dir) + "\\";
            file = Program.ToVs(FilePath);
            userOptions = Program.ToVs(UserOptionsPath);
            return S_OK;
        }

        public int GetProjectEnum(uint flags, ref Guid type, out IEnumHierarchies projects)
        {
            // The flags and type are ignored and every project is listed, while Visual Studio
            // filters by the __VSENUMPROJFLAGS, matching the type only under EPF_MATCHTYPE.
            projects = new HostEnumHierarchies(Projects.Select(p => p.As<IVsHierarchy>()).ToList()).As<IEnumHierarchies>();
            return S_OK;
        }

        public int GetUniqueNameOfProject(IVsHierarchy hierarchy, out string name)
        {
            HostProject project = FindProject(hierarchy);
            name = project != null ? Program.ToVs(Program.Relative(Dir, project.FilePath)) : null;
            return project != null ? S_OK : E_FAIL;
        }

        public int GetProjectOfUniqueName(string name, out IVsHierarchy hierarchy)
        {
            HostProject project = Projects.FirstOrDefault(p => Program.ToVs(Program.Relative(Dir, p.FilePath)) == name);
            hierarchy = project != null ? project.As<IVsHierarchy>() : null;
            return project != null ? S_OK : E_FAIL;
        }

        public int AdviseSolutionEvents(IVsSolutionEvents sink, out uint cookie)
        {
            EventSinks.Add(sink);
            cookie = (uint)EventSinks.Count;
            return S_OK;
        }

        public int UnadviseSolutionEvents(uint cookie)
        {
            if (cookie > 0 && cookie <= EventSinks.Count)
                EventSinks[(int)cookie - 1] = null;
            return S_OK;
        }

        /// <summary>
        /// Saving the solution asks the package whether its solution properties changed, as
        /// Visual Studio does, and writes them into the .sln.
        /// </summary>
        public int SaveSolutionElement(uint options, IVsHierarchy hierarchy, uint docCookie)
        {
            // The options, hierarchy and cookie are ignored: every call saves only the solution
            // properties, whereas Visual Studio saves the given hierarchy's documents according to
            // the save options.
            Program.SaveSolutionProperties();
            return S_OK;
        }

        /// <summary>
        /// Closing the whole solution (no hierarchy) is the host's close; the package asks for it
        /// before opening a solution from source control.
        /// </summary>
        public int CloseSolutionElement(uint options, IVsHierarchy hierarchy, uint docCookie)
        {
            // For a project hierarchy this returns S_OK without closing anything, unlike Visual
            // Studio, which closes that project; the options are ignored.
            return hierarchy != null || !IsOpen || Program.CloseSolution() ? S_OK : E_FAIL;
        }

        public int OpenSolutionFile(uint options, string file)
        {
            if (IsOpen && !Program.CloseSolution())
                return E_FAIL;
            Program.OpenSolution(Program.FromVs(file));
            return S_OK;
        }

        /// <summary>
        /// Adds an existing project file to the solution, as the package does with a project got
        /// from source control.
        /// </summary>
        public int CreateProject(ref Guid type, string moniker, string location, string name, uint flags, ref Guid iid, out IntPtr project)
        {
            // Type, location, name, flags and iid are ignored: the project file must already
            // exist, its line always gets the same fixed project type GUID and a name taken from
            // the file name, and the pointer returned is the IUnknown rather than the interface
            // that iid asks for, which Visual Studio would query for.
            string path = Program.FromVs(moniker);
            HostProject added = new HostProject(Path.GetFileNameWithoutExtension(path), path);
            Projects.Add(added);
            string text = File.ReadAllText(FilePath);
            string line = "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"" + added.Name + "\", \"" +
                Program.ToVs(Program.Relative(Dir, path)) + "\", \"" + Guid.NewGuid().ToString("B").ToUpperInvariant() + "\"\nEndProject\n";
            int global = text.IndexOf("Global");
            File.WriteAllText(FilePath, global < 0 ? text + line : text.Insert(global, line));
            Program.Print("[host] ", "added project " + added.Name);
            foreach (IVsSolutionEvents sink in EventSinks.Where(e => e != null).ToList())
                Program.Call("OnAfterOpenProject", () => sink.OnAfterOpenProject(added.As<IVsHierarchy>(), 1));
            project = Marshal.GetIUnknownForObject(added.Proxy);
            return S_OK;
        }

        public int GetProperty(int propid, out object value)
        {
            value = null;
            // Only these four properties are answered; any other gives E_NOTIMPL, where Visual
            // Studio supports many more solution properties.
            switch ((__VSPROPID)propid)
            {
                case __VSPROPID.VSPROPID_IsSolutionOpen:
                    value = IsOpen;
                    return S_OK;
                case __VSPROPID.VSPROPID_SolutionDirectory:
                    value = Program.ToVs(Dir) + "\\";
                    return S_OK;
                case __VSPROPID.VSPROPID_SolutionFileName:
                    value = Program.ToVs(FilePath);
                    return S_OK;
                case __VSPROPID.VSPROPID_SolutionBaseName:
                    value = Name;
                    return S_OK;
            }
            return E_NOTIMPL;
        }

        // IVsHierarchy of the solution node

        public int GetProperty(uint itemid, int propid, out object value)
        {
            value = null;
            // Only the root's name and caption are answered; Visual Studio's solution hierarchy
            // also answers child, parent and other properties.
            if (itemid == ROOT && (propid == (int)__VSHPROPID.VSHPROPID_Name || propid == (int)__VSHPROPID.VSHPROPID_Caption))
            {
                value = Name;
                return S_OK;
            }
            return E_NOTIMPL;
        }

        /// <summary>
        /// Setting a property does nothing yet reports success, unlike Visual Studio, which stores
        /// it or rejects an unknown one.
        /// </summary>
        public int SetProperty(uint itemid, int propid, object value) { return S_OK; }

        public int GetCanonicalName(uint itemid, out string name)
        {
            // The itemid is ignored, so every node gets the .sln path.
            name = Program.ToVs(FilePath);
            return S_OK;
        }

        // IVsSccProject2 of the solution node: its one file is the .sln.

        public int GetSccFiles(uint itemid, CALPOLESTR[] files, CADWORD[] flags)
        {
            return HostProject.SccFiles(FilePath, files, flags);
        }

        public int GetSccSpecialFiles(uint itemid, string file, CALPOLESTR[] files, CADWORD[] flags)
        {
            files[0].cElems = 0;
            return S_OK;
        }

        /// <summary>
        /// Both are empty and succeed: glyph changes and a source control location for the solution
        /// node are not kept.
        /// </summary>
        public int SccGlyphChanged(int count, uint[] itemids, VsStateIcon[] glyphs, uint[] status) { return S_OK; }
        public int SetSccLocation(string projectName, string auxPath, string localPath, string provider) { return S_OK; }

        // IVsSolutionPersistence

        public int SavePackageSolutionProps(int preLoad, IVsHierarchy hierarchy, IVsPersistSolutionProps package, string key)
        {
            _props[key] = new Dictionary<string, string>();
            return package.WriteSolutionProps(hierarchy, key, (IPropertyBag)PropertyBag(key));
        }

        public int SavePackageUserOpts(IVsPersistSolutionOpts package, string key)
        {
            MemoryStream data = new MemoryStream();
            int result = package.WriteUserOptions(new HostStream(data).As<IStream>(), key);
            Dictionary<string, string> options = ReadUserOptions();
            options[key] = Convert.ToBase64String(data.ToArray());
            // Visual Studio's .suo is an OLE compound file with a stream per key; here it is a
            // text file of key=base64 lines, so Visual Studio cannot read it and it carries no
            // other options.
            File.WriteAllLines(UserOptionsPath, options.Select(o => o.Key + "=" + o.Value).ToArray());
            return result;
        }

        public int LoadPackageUserOpts(IVsPersistSolutionOpts package, string key)
        {
            string value;
            if (!ReadUserOptions().TryGetValue(key, out value))
                return S_OK;
            return package.ReadUserOptions(new HostStream(new MemoryStream(Convert.FromBase64String(value))).As<IStream>(), key);
        }

        private Dictionary<string, string> ReadUserOptions()
        {
            if (!File.Exists(UserOptionsPath))
                return new Dictionary<string, string>();
            return File.ReadAllLines(UserOptionsPath).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }
    }

    /// <summary>
    /// A project: its items are the files its project file includes, as children of its root.
    /// Its source control location is kept in the project file, as Visual Studio's projects do.
    /// </summary>
    public class HostProject : HostObject
    {
        private static readonly string[] NotItems = { "ProjectReference", "PackageReference", "Reference" };

        public readonly string Name;
        public readonly string FilePath;
        public readonly List<string> Items = new List<string>();
        public string SccProjectName, SccAuxPath, SccLocalPath, SccProvider;
        public readonly Dictionary<uint, VsStateIcon> Glyphs = new Dictionary<uint, VsStateIcon>();

        public HostProject(string name, string path)
            : base(typeof(IVsHierarchy), typeof(IVsSccProject2), typeof(IVsProject2), typeof(IVsProject))
        {
            Name = name;
            FilePath = Path.GetFullPath(path);
            XDocument project = XDocument.Load(FilePath);
            foreach (XElement item in project.Descendants().Where(e => e.Parent != null && e.Parent.Name.LocalName == "ItemGroup" && e.Attribute("Include") != null))
                if (!NotItems.Contains(item.Name.LocalName))
                    Items.Add(Path.GetFullPath(Path.Combine(Dir, item.Attribute("Include").Value.Replace('\\', '/'))));
            SccProjectName = Property(project, "SccProjectName");
            SccAuxPath = Property(project, "SccAuxPath");
            SccLocalPath = Property(project, "SccLocalPath");
            SccProvider = Property(project, "SccProvider");
        }

        public string Dir { get { return Path.GetDirectoryName(FilePath); } }

        private static string Property(XDocument project, string name)
        {
            XElement element = project.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            return element != null ? element.Value : null;
        }

        /// <summary>
        /// The file of a node, or null for an id the project does not have.
        /// </summary>
        public string PathOf(uint itemid)
        {
            return itemid == HostSolution.ROOT ? FilePath : itemid >= 1 && itemid <= Items.Count ? Items[(int)itemid - 1] : null;
        }

        public uint ItemOf(string path)
        {
            if (path == FilePath)
                return HostSolution.ROOT;
            int index = Items.IndexOf(path);
            return index < 0 ? HostSolution.NIL : (uint)index + 1;
        }

        /// <summary>
        /// Adds or removes an item in the project file too.
        /// </summary>
        public void SetItems(IEnumerable<string> added, IEnumerable<string> removed)
        {
            XDocument project = XDocument.Load(FilePath);
            XNamespace ns = project.Root.Name.Namespace;
            foreach (string path in removed)
            {
                Items.Remove(path);
                project.Descendants().Where(e => e.Attribute("Include") != null &&
                    Path.GetFullPath(Path.Combine(Dir, e.Attribute("Include").Value.Replace('\\', '/'))) == path).Remove();
            }
            foreach (string path in added)
            {
                Items.Add(path);
                XElement group = project.Root.Elements(ns + "ItemGroup").FirstOrDefault();
                if (group == null)
                    project.Root.Add(group = new XElement(ns + "ItemGroup"));
                group.Add(new XElement(ns + "Compile", new XAttribute("Include", Program.Relative(Dir, path))));
            }
            project.Save(FilePath);
        }

        // IVsHierarchy

        public int GetProperty(uint itemid, int propid, out object value)
        {
            value = null;
            bool root = itemid == HostSolution.ROOT;
            // Only these hierarchy properties are answered; others give E_NOTIMPL, where a Visual
            // Studio project answers many more, such as icons and its type GUID.
            switch ((__VSHPROPID)propid)
            {
                case __VSHPROPID.VSHPROPID_Name:
                case __VSHPROPID.VSHPROPID_Caption:
                    if (PathOf(itemid) == null)
                        return E_INVALIDARG;
                    value = root ? Name : Path.GetFileName(PathOf(itemid));
                    return S_OK;
                case __VSHPROPID.VSHPROPID_FirstChild:
                    value = (int)(root && Items.Count > 0 ? 1 : HostSolution.NIL);
                    return S_OK;
                case __VSHPROPID.VSHPROPID_NextSibling:
                    value = (int)(!root && itemid < Items.Count ? itemid + 1 : HostSolution.NIL);
                    return S_OK;
                case __VSHPROPID.VSHPROPID_Parent:
                    value = (int)(root ? HostSolution.NIL : HostSolution.ROOT);
                    return S_OK;
                case __VSHPROPID.VSHPROPID_Expandable:
                    value = root;
                    return S_OK;
                case __VSHPROPID.VSHPROPID_IsNonMemberItem:
                    value = false;
                    return S_OK;
            }
            return E_NOTIMPL;
        }

        /// <summary>
        /// Setting a property does nothing and reports success, unlike Visual Studio's projects.
        /// </summary>
        public int SetProperty(uint itemid, int propid, object value) { return S_OK; }

        public int GetCanonicalName(uint itemid, out string name)
        {
            name = PathOf(itemid) != null ? Program.ToVs(PathOf(itemid)) : null;
            return name != null ? S_OK : E_INVALIDARG;
        }

        public int ParseCanonicalName(string name, out uint itemid)
        {
            itemid = ItemOf(Program.FromVs(name));
            return itemid != HostSolution.NIL ? S_OK : E_FAIL;
        }

        // IVsProject

        public int GetMkDocument(uint itemid, out string document)
        {
            document = PathOf(itemid) != null ? Program.ToVs(PathOf(itemid)) : null;
            return document != null ? S_OK : E_INVALIDARG;
        }

        public int IsDocumentInProject(string document, out int found, VSDOCUMENTPRIORITY[] priority, out uint itemid)
        {
            itemid = ItemOf(Program.FromVs(document));
            found = itemid != HostSolution.NIL ? 1 : 0;
            if (priority != null && priority.Length > 0)
                priority[0] = found != 0 ? VSDOCUMENTPRIORITY.DP_Standard : VSDOCUMENTPRIORITY.DP_Unsupported;
            return S_OK;
        }

        // IVsSccProject2

        public int GetSccFiles(uint itemid, CALPOLESTR[] files, CADWORD[] flags)
        {
            return PathOf(itemid) != null ? SccFiles(PathOf(itemid), files, flags) : E_INVALIDARG;
        }

        /// <summary>
        /// A node's one file, in memory the caller frees.
        /// </summary>
        internal static int SccFiles(string path, CALPOLESTR[] files, CADWORD[] flags)
        {
            IntPtr strings = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.WriteIntPtr(strings, Marshal.StringToCoTaskMemAuto(Program.ToVs(path)));
            files[0].cElems = 1;
            files[0].pElems = strings;
            if (flags != null && flags.Length > 0)
            {
                flags[0].cElems = 0;
                flags[0].pElems = IntPtr.Zero;
            }
            return S_OK;
        }

        public int GetSccSpecialFiles(uint itemid, string file, CALPOLESTR[] files, CADWORD[] flags)
        {
            files[0].cElems = 0;
            files[0].pElems = IntPtr.Zero;
            return S_OK;
        }

        public int SccGlyphChanged(int count, uint[] itemids, VsStateIcon[] glyphs, uint[] status)
        {
            for (int i = 0; itemids != null && i < count; i++)
                Glyphs[itemids[i]] = glyphs[i];
            return S_OK;
        }

        public int SetSccLocation(string projectName, string auxPath, string localPath, string provider)
        {
            SccProjectName = projectName;
            SccAuxPath = auxPath;
            SccLocalPath = localPath;
            SccProvider = provider;
            XDocument project = XDocument.Load(FilePath);
            XNamespace ns = project.Root.Name.Namespace;
            XElement group = project.Root.Elements(ns + "PropertyGroup").FirstOrDefault();
            if (group == null)
                project.Root.AddFirst(group = new XElement(ns + "PropertyGroup"));
            foreach (var value in new[] { Tuple.Create("SccProjectName", projectName), Tuple.Create("SccAuxPath", auxPath),
                                          Tuple.Create("SccLocalPath", localPath), Tuple.Create("SccProvider", provider) })
            {
                group.Elements(ns + value.Item1).Remove();
                group.Add(new XElement(ns + value.Item1, value.Item2 ?? ""));
            }
            project.Save(FilePath);
            return S_OK;
        }
    }

    public class HostEnumHierarchies : HostObject
    {
        private readonly List<IVsHierarchy> _items;
        private int _next;

        public HostEnumHierarchies(List<IVsHierarchy> items) : base(typeof(IEnumHierarchies)) { _items = items; }

        public int Next(uint count, IVsHierarchy[] result, out uint fetched)
        {
            fetched = 0;
            while (fetched < count && _next < _items.Count)
                result[fetched++] = _items[_next++];
            return fetched == count ? S_OK : S_FALSE;
        }

        public int Reset() { _next = 0; return S_OK; }
        /// <summary>
        /// Skip always reports S_OK and can move past the end, while a COM enumerator gives S_FALSE
        /// when fewer than count items remain.
        /// </summary>
        public int Skip(uint count) { _next += (int)count; return S_OK; }
    }

    /// <summary>
    /// One package's solution properties, read from and written to the .sln as text.
    /// </summary>
    public class HostPropertyBag : HostObject
    {
        private readonly Dictionary<string, string> _values;

        public HostPropertyBag(Dictionary<string, string> values) : base(typeof(IPropertyBag)) { _values = values; }

        public void Read(string name, out object value, IErrorLog log, uint type, object unknown)
        {
            string text;
            if (!_values.TryGetValue(name, out text))
                throw new ArgumentException("no property " + name);
            value = text;
        }

        public void Write(string name, ref object value)
        {
            _values[name] = Convert.ToString(value);
        }
    }

    /// <summary>
    /// An OLE stream over a MemoryStream (the solution user options).
    /// </summary>
    public class HostStream : HostObject
    {
        private readonly MemoryStream _data;

        public HostStream(MemoryStream data) : base(typeof(IStream), typeof(ISequentialStream)) { _data = data; }

        public void Read(byte[] buffer, uint count, out uint read) { read = (uint)_data.Read(buffer, 0, (int)count); }
        public void Write(byte[] buffer, uint count, out uint written) { _data.Write(buffer, 0, (int)count); written = count; }
        public void Commit(uint flags) { }
        public void SetSize(ULARGE_INTEGER size) { _data.SetLength((long)size.QuadPart); }

        public void Seek(LARGE_INTEGER move, uint origin, ULARGE_INTEGER[] position)
        {
            long at = _data.Seek(move.QuadPart, (SeekOrigin)origin);
            if (position != null && position.Length > 0)
                position[0].QuadPart = (ulong)at;
        }

        /// <summary>
        /// Only the size is filled in; the flags are ignored and the other STATSTG fields, such as
        /// type and times, stay as the caller left them, unlike a full IStream.
        /// </summary>
        public void Stat(Microsoft.VisualStudio.OLE.Interop.STATSTG[] stat, uint flags)
        {
            stat[0].cbSize.QuadPart = (ulong)_data.Length;
        }
    }
}
