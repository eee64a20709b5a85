/*
 * Writes a project's namespaces and entities as a nested graph description file, and can run an
 * external executable on that file to render an image. GenerateImage calls Generate, which first
 * gives every namespace a hue and then walks the root namespaces recursively. Each namespace
 * becomes a nested block holding its child namespaces and then its entities. Each entity emits a
 * node, its relation edges and, when derived, an edge to its base. Font, size and edge settings
 * fall back through their getters to defaults. The executable path is cached in a static field
 * after the first successful lookup.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Reflection;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using Microsoft.Win32;
using System.Globalization;
using GalreTo.Runtime.Utilities;
using License = SytaRa.License;

namespace GalreTo.Model.Design
{
public class DotGenerator
{
private const DotGeneratorFlags DefaultFlags = DotGeneratorFlags.Default;
/// <summary>
/// Shared by all instances and set only after the executable file is confirmed to exist, so a
/// failed lookup is tried again on the next read.
/// </summary>
private static string _dotExePath;
private readonly Project _project;
private string _defaultFontName;
private string _nodeFontName;
private string _namespaceFontName;
private string _relationFontName;
/// <summary>
/// A value of -1, or any other non-positive number, means unset, and the size getters then fall
/// back to derived defaults.
/// </summary>
private int _defaultFontSize = -1;
private int _nodeFontSize = -1;
private int _namespaceFontSize = -1;
private int _relationFontSize = -1;
private int _edgeSize = -1;
/// <summary>
/// Starting hue for the first namespace; the FirstNamespaceHue getter replaces it if it lies
/// outside the accepted range.
/// </summary>
private float _firstNameSpaceHue = License.Handler.GetValue<float>(2509, Assembly.GetExecutingAssembly());
/// <summary>
/// Filled by ComputeNamespacesColor before any writing; GetNamespaceColor reads it by key, so a
/// namespace that was not collected has no colour.
/// </summary>
private readonly Dictionary<Namespace, Hsb> _colors = new Dictionary<Namespace, Hsb>();
/// <summary>
/// Remembers relations already drawn across all entities, so a relation whose two sides both have
/// an unspecified origin yields one edge, not two.
/// </summary>
private readonly DistinctDictionary<Relation> _relations = new DistinctDictionary<Relation>();

public DotGenerator(Project project)
{
if (project == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(1414, Assembly.GetExecutingAssembly()));
}

// Reading IsGraphvizInstalled resolves and caches DotExePath, so a constructed generator can later
// start the process without a null path.
if (IsGraphvizInstalled == false)
{
throw new CodeFluentException(ModelResources.GetMessage(License.Handler.GetValue<string>(1032, Assembly.GetExecutingAssembly())));
}

_project = project;
}

public static bool IsGraphvizInstalled => string.IsNullOrEmpty(DotExePath) == false;

/// <summary>
/// Tries a registry value under the local machine hive first. If that is absent, it scans the
/// subfolders of a special folder for one whose name starts with a set prefix and that holds the
/// executable file. It returns the folder, not the file.
/// </summary>
private static string GetGraphVizInstallPath()
{
using (RegistryKey key = Registry.LocalMachine.OpenSubKey(License.Handler.GetValue<string>(2745, Assembly.GetExecutingAssembly())))
{
if (key != null)
{
// A missing value or a non-string value gives null and falls through to the folder scan.
string result = key.GetValue(License.Handler.GetValue<string>(2003, Assembly.GetExecutingAssembly())) as string;
if (result != null)
return result;
}
}

string programDirectory = Environment.GetFolderPath((Environment.SpecialFolder)License.Handler.GetValue<int>(1622, Assembly.GetExecutingAssembly()));
foreach (string directory in Directory.GetDirectories(programDirectory))
{
string dotdir = Path.GetFileName(directory);
if (dotdir.StartsWith(License.Handler.GetValue<string>(2820, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase))
{
string dotPath = Path.Combine(Path.Combine(programDirectory, dotdir), License.Handler.GetValue<string>(64, Assembly.GetExecutingAssembly()));
if (File.Exists(dotPath))
{
// The first matching folder in directory enumeration order wins, and that order is not sorted.
return Path.Combine(programDirectory, dotdir);
}
}
}

return null;
}

public static string DotExePath
{
get
{
if (_dotExePath == null)
{
// Any exception from the lookup, such as a failure to read the registry or a folder, is swallowed
// and reported as null.
try
{
string installPath = GetGraphVizInstallPath();
if (string.IsNullOrEmpty(installPath))
{
return null;
}

string exePath = Path.Combine(installPath, License.Handler.GetValue<string>(64, Assembly.GetExecutingAssembly()));

// The registry branch returns a folder without checking the file, so the existence check is
// repeated here for both branches.
if (!File.Exists(exePath))
{
return null;
}

_dotExePath = exePath;
}
catch
{
return null;
}
}

return _dotExePath;
}
}

public string NodeFontName
{
get
{
// Null falls back to DefaultFontName, which itself falls back to Verdana, so setting null restores
// the fallback.
if (_nodeFontName == null)
{
return DefaultFontName;
}
return _nodeFontName;
}
set
{
_nodeFontName = value;
}
}

public string NamespaceFontName
{
get
{
if (_namespaceFontName == null)
{
return DefaultFontName;
}
return _namespaceFontName;
}
set
{
_namespaceFontName = value;
}
}

public string RelationFontName
{
get
{
if (_relationFontName == null)
{
return DefaultFontName;
}
return _relationFontName;
}
set
{
_relationFontName = value;
}
}

public string DefaultFontName
{
get
{
if (_defaultFontName == null)
{
return "Verdana";
}
return _defaultFontName;
}
set
{
_defaultFontName = value;
}
}

public int EdgeSizeRatio
{
get
{
// Values outside 1 to 100 read as 50; the setter stores the raw value, so 0 and 150 both read back
// as 50.
if (_edgeSize <= 0 || _edgeSize > 100)
{
return 50;
}

return _edgeSize;
}
set { _edgeSize = value; }
}

public int NodeFontSize
{
get
{
if (_nodeFontSize <= 0)
{
return DefaultFontSize;
}
return _nodeFontSize;
}
set
{
_nodeFontSize = value;
}
}

public int NamespaceFontSize
{
get
{
if (_namespaceFontSize <= 0)
{
// With default sizes, NodeFontSize 10 gives 13 here (10 × 1.3, truncated) and 8 for
// RelationFontSize (10 × 0.8).
return (int)(NodeFontSize * 1.3f);
}
return _namespaceFontSize;
}
set
{
_namespaceFontSize = value;
}
}

public int RelationFontSize
{
get
{
if (_relationFontSize <= 0)
{
return (int)(NodeFontSize * 0.8f);
}
return _relationFontSize;
}
set
{
_relationFontSize = value;
}
}

public int DefaultFontSize
{
get
{
if (_defaultFontSize <= 0)
{
return 10;
}
return _defaultFontSize;
}
set
{
_defaultFontSize = value;
}
}

public float FirstNamespaceHue
{
get
{
// An out-of-range value is overwritten in the field, not just in the result. The new value is the
// hue of blue (240 degrees from Color.GetHue) divided by a configured value.
if (_firstNameSpaceHue < License.Handler.GetValue<float>(180, Assembly.GetExecutingAssembly()) || _firstNameSpaceHue >= License.Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()))
{
_firstNameSpaceHue = Color.Blue.GetHue() / License.Handler.GetValue<float>(2548, Assembly.GetExecutingAssembly());
}

return _firstNameSpaceHue;
}
set { _firstNameSpaceHue = value; }
}

public virtual DotGeneratorFlags Flags => DefaultFlags;

public Project Project => _project;

/// <summary>
/// Spreads hues evenly round the colour wheel, one step per namespace, wrapping past the top.
/// Colours from any earlier call are cleared first, so Generate may run more than once on the same
/// generator.
/// </summary>
protected virtual void ComputeNamespacesColor(IList<Namespace> namespaces)
{
_colors.Clear();
float hue = FirstNamespaceHue;
foreach (Namespace ns in namespaces)
{
Hsb color = new Hsb(hue, License.Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()), License.Handler.GetValue<float>(1106, Assembly.GetExecutingAssembly()));
_colors.Add(ns, color);
// With four namespaces, each step is a quarter of the range; an empty list never enters the loop,
// so Count is never used as a zero divisor.
hue += License.Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly()) / namespaces.Count;
// One subtraction is enough because each step is at most the full range.
if (hue > License.Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly())) hue -= License.Handler.GetValue<float>(2055, Assembly.GetExecutingAssembly());
}
}

private void ComputeNamespaceColors()
{
List<Namespace> namespaces = new List<Namespace>();
ComputeNamespaceColors(_project.RootNamespaces, namespaces);
ComputeNamespacesColor(namespaces);
}

/// <summary>
/// Flattens the tree in pre-order, listing a parent before its children. Roots A (children B, C)
/// and D give A, B, C, D, and the hues follow that order.
/// </summary>
private static void ComputeNamespaceColors(IEnumerable<Namespace> namespaces, List<Namespace> result)
{
foreach (Namespace ns in namespaces)
{
result.Add(ns);
ComputeNamespaceColors(ns.ChildNamespaces, result);
}
}

public virtual void Generate(string dotFilePath)
{
if (dotFilePath == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(1085, Assembly.GetExecutingAssembly()));
}

// Must run before any namespace is written, because WriteNamespace reads each namespace's colour
// from the dictionary this fills.
ComputeNamespaceColors();

// Overwrites any existing file and writes UTF-8 without a byte order mark.
using (StreamWriter sw = new StreamWriter(dotFilePath, false, new UTF8Encoding(false)))
{
using (IndentedTextWriter writer = new IndentedTextWriter(sw))
{
writer.Write(License.Handler.GetValue<string>(644, Assembly.GetExecutingAssembly()));
// The default namespace is written with one configured character swapped for another.
writer.Write(_project.DefaultNamespace.Replace((char)License.Handler.GetValue<int>(593, Assembly.GetExecutingAssembly()), (char)License.Handler.GetValue<int>(3442, Assembly.GetExecutingAssembly())));
writer.WriteLine(License.Handler.GetValue<string>(1882, Assembly.GetExecutingAssembly()));

writer.Indent++;

// The header includes the current local time, so the output for an unchanged model varies with the
// time of generation.
writer.WriteLine(License.Handler.GetValue<string>(52, Assembly.GetExecutingAssembly()) + _project.DefaultNamespace + License.Handler.GetValue<string>(2046, Assembly.GetExecutingAssembly()) + GalreToContext.GalreToVersion + License.Handler.GetValue<string>(2639, Assembly.GetExecutingAssembly()) + DateTime.Now + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly()));

writer.WriteLine(License.Handler.GetValue<string>(3017, Assembly.GetExecutingAssembly()) + NamespaceFontName + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly()));
// The namespace size is scaled by a configured factor and truncated to an int.
writer.WriteLine(License.Handler.GetValue<string>(2322, Assembly.GetExecutingAssembly()) + (int)(NamespaceFontSize * License.Handler.GetValue<float>(1106, Assembly.GetExecutingAssembly())));

writer.WriteLine(License.Handler.GetValue<string>(2431, Assembly.GetExecutingAssembly()));
writer.WriteLine(License.Handler.GetValue<string>(2534, Assembly.GetExecutingAssembly()) + NodeFontName + License.Handler.GetValue<string>(2632, Assembly.GetExecutingAssembly()) + NodeFontSize + License.Handler.GetValue<string>(952, Assembly.GetExecutingAssembly()));

// Only root namespaces are passed here; WriteNamespace recurses into children, so each namespace
// is written once, inside its parent's block.
foreach (Namespace ns in _project.RootNamespaces)
{
WriteNamespace(writer, ns);
}

writer.Indent--;
writer.WriteLine((char)License.Handler.GetValue<int>(2090, Assembly.GetExecutingAssembly()));
}
}
}

protected virtual string GetNamespaceColor(Namespace ns)
{
if (ns == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(1046, Assembly.GetExecutingAssembly()));
}

// Throws KeyNotFoundException for a namespace that ComputeNamespacesColor did not receive.
Hsb color = _colors[ns];
return color.Hue.ToString(CultureInfo.InvariantCulture) + License.Handler.GetValue<string>(1597, Assembly.GetExecutingAssembly()) + color.Saturation.ToString(CultureInfo.InvariantCulture) + License.Handler.GetValue<string>(1597, Assembly.GetExecutingAssembly()) + color.Brightness.ToString(CultureInfo.InvariantCulture);
}

protected virtual void WriteNamespace(IndentedTextWriter writer, Namespace ns)
{
if (writer == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(1624, Assembly.GetExecutingAssembly()));
}

// A null namespace is skipped silently, unlike a null writer.
if (ns == null)
{
return;
}

writer.Write(License.Handler.GetValue<string>(642, Assembly.GetExecutingAssembly()));
writer.Write(ns.Name);
writer.WriteLine(License.Handler.GetValue<string>(1882, Assembly.GetExecutingAssembly()));

writer.Indent++;

writer.Write(License.Handler.GetValue<string>(52, Assembly.GetExecutingAssembly()));
writer.Write(ns.Name);
writer.WriteLine(License.Handler.GetValue<string>(2450, Assembly.GetExecutingAssembly()));
writer.WriteLine(License.Handler.GetValue<string>(3017, Assembly.GetExecutingAssembly()) + NamespaceFontName + License.Handler.GetValue<string>(2450, Assembly.GetExecutingAssembly()));
writer.WriteLine(License.Handler.GetValue<string>(2322, Assembly.GetExecutingAssembly()) + NamespaceFontSize + License.Handler.GetValue<string>(589, Assembly.GetExecutingAssembly()));
string color = GetNamespaceColor(ns);
writer.WriteLine(License.Handler.GetValue<string>(916, Assembly.GetExecutingAssembly()) + color + License.Handler.GetValue<string>(2450, Assembly.GetExecutingAssembly()));
writer.WriteLine(License.Handler.GetValue<string>(2531, Assembly.GetExecutingAssembly()) + color + License.Handler.GetValue<string>(2450, Assembly.GetExecutingAssembly()));
writer.WriteLine(License.Handler.GetValue<string>(1409, Assembly.GetExecutingAssembly()));

// Child namespace blocks are written before this namespace's entities and nest inside this block.
foreach (Namespace child in ns.ChildNamespaces)
{
WriteNamespace(writer, child);
}

// Only types whose NodeType is Entity are drawn; every other type in the namespace is skipped.
foreach (BaseType type in ns.Types)
{
if (type.NodeType == NodeType.Entity)
{
Entity entity = (Entity)type;
WriteEntity(writer, entity);
}
}

writer.Indent--;
writer.WriteLine((char)License.Handler.GetValue<int>(2090, Assembly.GetExecutingAssembly()));
}

protected virtual string GetValidId(string name)
{
if (name == null)
{
throw new ArgumentNullException(nameof(name));
}

// Shop.Order becomes Shop_Order; names that differ only by a dot versus an underscore map to the
// same id.
return name.Replace('.', '_');
}

protected virtual void WriteEntity(TextWriter writer, Entity entity)
{
if (writer == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(1624, Assembly.GetExecutingAssembly()));
}

if (entity == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(3003, Assembly.GetExecutingAssembly()));
}

// The id uses the full CLR name, so entities that share a short name in different namespaces stay
// distinct nodes, while GetEntityDef uses the short Name.
string entityId = GetValidId(entity.ClrFullTypeName);

writer.Write(entityId);
writer.Write(License.Handler.GetValue<string>(2189, Assembly.GetExecutingAssembly()) + GetEntityDef(entity) + License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly()));
writer.WriteLine(License.Handler.GetValue<string>(589, Assembly.GetExecutingAssembly()));

if (entity.Relations.Count > 0)
{
foreach (Relation relation in entity.Relations)
{
// Only relations whose origin is Unspecified go further; any other origin is skipped.
if (relation.RelationOrigin != RelationOrigin.Unspecified) continue;

// When both sides are Unspecified, the pair is drawn once: the entity written first records its
// side, and the other entity finds its relation's symmetric side already recorded. If the
// symmetric side has another origin, nothing is recorded and the edge is drawn each time.
if (relation.RelationOrigin == RelationOrigin.Unspecified && relation.SymmetricRelation.RelationOrigin == RelationOrigin.Unspecified)
{
if (_relations.Contains(relation) || _relations.Contains(relation.SymmetricRelation))
{
continue;
}

_relations.Add(relation);
}

// The edge runs from this entity to the related entity, both identified through GetValidId.
writer.Write(entityId);
writer.Write(License.Handler.GetValue<string>(1697, Assembly.GetExecutingAssembly()));
writer.Write(GetValidId(relation.RelatedEntity.ClrFullTypeName));
writer.Write(License.Handler.GetValue<string>(2044, Assembly.GetExecutingAssembly()));

writer.Write(License.Handler.GetValue<string>(2189, Assembly.GetExecutingAssembly()) + GetRelationArrow(relation) + License.Handler.GetValue<string>(2178, Assembly.GetExecutingAssembly()) + RelationFontName + License.Handler.GetValue<string>(1184, Assembly.GetExecutingAssembly()) + RelationFontSize + License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly()));

writer.WriteLine();
}
}

// A derived entity gets one more edge, to its base entity, styled by GetDerivationArrow.
if (entity.IsProjectDerived)
{
writer.Write(entityId);
writer.Write(License.Handler.GetValue<string>(1697, Assembly.GetExecutingAssembly()));
writer.Write(GetValidId(entity.BaseEntity.ClrFullTypeName));
writer.Write(License.Handler.GetValue<string>(2044, Assembly.GetExecutingAssembly()));
writer.Write(License.Handler.GetValue<string>(2189, Assembly.GetExecutingAssembly()) + GetDerivationArrow(entity) + License.Handler.GetValue<string>(626, Assembly.GetExecutingAssembly()));

writer.WriteLine();
}
}

protected virtual string GetEntityDef(Entity entity)
{
if (entity == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(3003, Assembly.GetExecutingAssembly()));
}

string result = License.Handler.GetValue<string>(1408, Assembly.GetExecutingAssembly()) + entity.Name + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
// Lightweight entities get extra attributes appended after the name.
if (entity.IsLightWeight)
{
result += License.Handler.GetValue<string>(504, Assembly.GetExecutingAssembly());
}
return result;
}

protected virtual string GetDerivationArrow(Entity entity)
{
if (entity == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(3003, Assembly.GetExecutingAssembly()));
}

// Integer division, so the ratio divided by the configured divisor drops any remainder.
return License.Handler.GetValue<string>(2137, Assembly.GetExecutingAssembly()) + (EdgeSizeRatio / License.Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()));
}

protected virtual string GetRelationArrow(Relation relation)
{
if (relation == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(2577, Assembly.GetExecutingAssembly()));
}

// Labels are built by concatenating onto null, which C# treats as an empty string.
string arrowDef = null;

// If one side has no property, only the other side's property name labels the edge, each side with
// its own prefix.
if (relation.RelatedProperty.IsUnspecified)
{
arrowDef = arrowDef + License.Handler.GetValue<string>(3039, Assembly.GetExecutingAssembly()) + relation.Property.Name + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
}
else if (relation.Property.IsUnspecified)
{
arrowDef = arrowDef + License.Handler.GetValue<string>(59, Assembly.GetExecutingAssembly()) + relation.RelatedProperty.Name + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
}
else
{
if (relation.RelatedProperty.Name != relation.Entity.Name)
{
arrowDef = arrowDef + License.Handler.GetValue<string>(59, Assembly.GetExecutingAssembly()) + relation.RelatedProperty.Name + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
}
if (relation.Property.Name != relation.RelatedEntity.Name)
{
arrowDef = arrowDef + License.Handler.GetValue<string>(3039, Assembly.GetExecutingAssembly()) + relation.Property.Name + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
}
// If both names were skipped, the related property name is still added, so this branch never
// leaves the edge unlabelled.
if (arrowDef == null)
{
arrowDef = arrowDef + License.Handler.GetValue<string>(59, Assembly.GetExecutingAssembly()) + relation.RelatedProperty.Name + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
}
}

switch (relation.RelationType)
{
case RelationType.Embedded:
arrowDef += License.Handler.GetValue<string>(2793, Assembly.GetExecutingAssembly());
break;
case RelationType.ManyToMany:
arrowDef += License.Handler.GetValue<string>(1859, Assembly.GetExecutingAssembly());
break;
case RelationType.ManyToOne:
arrowDef += License.Handler.GetValue<string>(1890, Assembly.GetExecutingAssembly());
break;
case RelationType.OneToMany:
arrowDef += License.Handler.GetValue<string>(1025, Assembly.GetExecutingAssembly());
break;
case RelationType.OneToOne:
arrowDef += License.Handler.GetValue<string>(2101, Assembly.GetExecutingAssembly());
break;
// Any other relation type returns a fixed string on its own, dropping the labels built above and
// the edge size.
default:
return License.Handler.GetValue<string>(3194, Assembly.GetExecutingAssembly());
}

// The same truncating division as the derivation arrow sets the edge size.
arrowDef = arrowDef + License.Handler.GetValue<string>(474, Assembly.GetExecutingAssembly()) + (EdgeSizeRatio / License.Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()));

return arrowDef;
}

public virtual void GenerateImage(string filePath)
{
if (filePath == null)
{
throw new ArgumentNullException(License.Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
}

// The description file sits beside the image with its extension changed, so out/model.png gives
// out/model plus the configured extension.
string dotFilePath = Path.ChangeExtension(filePath, License.Handler.GetValue<string>(1537, Assembly.GetExecutingAssembly()));
Generate(dotFilePath);

// .png becomes png after Substring(1), and a path with no extension uses a configured default
// format.
string format = Path.GetExtension(filePath);
if (string.IsNullOrEmpty(format))
{
format = License.Handler.GetValue<string>(1879, Assembly.GetExecutingAssembly());
}
else
{
format = format.Substring(1);
}

string args = License.Handler.GetValue<string>(3130, Assembly.GetExecutingAssembly()) + format + License.Handler.GetValue<string>(1099, Assembly.GetExecutingAssembly()) + dotFilePath + License.Handler.GetValue<string>(1034, Assembly.GetExecutingAssembly()) + filePath + License.Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());

ProcessStartInfo st = new ProcessStartInfo(DotExePath);
st.RedirectStandardOutput = true;
st.RedirectStandardError = true;
st.WindowStyle = ProcessWindowStyle.Hidden;
st.CreateNoWindow = true;
st.Arguments = args;
st.UseShellExecute = false;

Process p = Process.Start(st);
// Standard error is read to the end before WaitForExit, so the child cannot block on a full pipe
// while this thread waits.
string error = p.StandardError.ReadToEnd();
if (error != null)
{
// Line breaks are replaced and the text trimmed so the message fits in one exception string.
error = error.Replace(Environment.NewLine, License.Handler.GetValue<string>(118, Assembly.GetExecutingAssembly())).Trim();
}
p.WaitForExit();

// A non-zero exit code with empty standard error does not throw, and neither does any standard
// error text when the exit code is zero.
if (p.ExitCode != 0 && string.IsNullOrEmpty(error) == false)
{
throw new CodeFluentException(ModelResources.FormatMessage(License.Handler.GetValue<string>(217, Assembly.GetExecutingAssembly()), error, filePath));
}
}
}
}
