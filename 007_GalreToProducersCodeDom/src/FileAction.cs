using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using GalreTo.Model;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a file action.
    /// </summary>
    public class FileAction : IComparable
    {
        /// <summary>
        /// Represents the skip token.
        /// </summary>
        public const string SkipToken = "Skip";
        /// <summary>
        /// Represents the copy token.
        /// </summary>
        public const string CopyToken = "Copy";
        /// <summary>
        /// Represents the template token.
        /// </summary>
        public const string TemplateToken = "Template";
        /// <summary>
        /// Represents the cultures token.
        /// </summary>
        public const string CulturesToken = "Cultures";
        /// <summary>
        /// Represents the condition token.
        /// </summary>
        public const string ConditionToken = "Condition";

        private readonly string _fileName;
        private readonly string _targetFileName;
        private readonly string _condition;
        private GalreTo.Model.Common.Evaluator.ExpressionNode _conditionExpression;

        /// <summary>
        /// FileActionType values in order of appearance; a type may occur more than once.
        /// </summary>
        private readonly ArrayList _fileActionTypes = new ArrayList();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAction"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        public FileAction(string fileName, string tokenPrefix)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            StringBuilder fn = new StringBuilder(fileName.Length);
            StringBuilder tfn = new StringBuilder(fileName.Length);

            bool inAction = false;
            int sb = -1;
            bool inCond = false;

            StringBuilder sActionType = new StringBuilder();
            StringBuilder sExpression = new StringBuilder();

            // Parses bracket groups out of the name. Example with a null tokenPrefix:
            // "Foo[Template][Condition[Producer != null]].cs" gives action types {TemplateRun},
            // Condition "Producer != null", and both names "Foo.cs". Groups may repeat. Each
            // recognised type is added once per occurrence, and a later Condition group replaces
            // an earlier one.
            for (int i = 0; i < fileName.Length; i++)
            {
                char c = fileName[i];

                if (inAction)
                {
                    if (c == ']')
                    {
                        inAction = false;

                        string actionType = sActionType.ToString().Trim();
                        string exp = sExpression.ToString().Trim();

                        // Token names are matched ignoring case under the current culture, after
                        // the prefix is prepended. A null tokenPrefix concatenates as empty, so
                        // the bare "Skip" matches. Type and expression text are trimmed first, so
                        // "[ Template ]" matches too.
                        if (string.Compare(actionType, tokenPrefix + SkipToken, true, CultureInfo.CurrentCulture) == 0)
                            _fileActionTypes.Add(FileActionType.Skip);
                        else if (string.Compare(actionType, tokenPrefix + CopyToken, true, CultureInfo.CurrentCulture) == 0)
                            _fileActionTypes.Add(FileActionType.Copy);
                        else if (string.Compare(actionType, tokenPrefix + TemplateToken, true, CultureInfo.CurrentCulture) == 0)
                            _fileActionTypes.Add(FileActionType.TemplateRun);
                        else if (string.Compare(actionType, tokenPrefix + CulturesToken, true, CultureInfo.CurrentCulture) == 0)
                            _fileActionTypes.Add(FileActionType.CulturesLoop);
                        else if (string.Compare(actionType, tokenPrefix + ConditionToken, true, CultureInfo.CurrentCulture) == 0)
                            _condition = exp;
                        else
                        {
                            // An unrecognised group is written back verbatim, from its opening
                            // bracket through the closing one, so "[abc]" stays "[abc]" in both
                            // names. A nested "[abc[x]]" is restored the same way because sb still
                            // points at the outer bracket.
                            fn.Append(fileName.Substring(sb, i - sb));
                            fn.Append(']');
                            tfn.Append(fileName.Substring(sb, i - sb));
                            tfn.Append(']');
                        }
                    }
                    else if (c == '[')
                    {
                        // Only one level of nesting is read. A '[' inside the expression is
                        // appended to it, and the first ']' ends it. So "[Condition[a[0]]]" gives
                        // the expression "a[0", and the last ']' is kept as literal text.
                        inAction = false;
                        inCond = true;
                        sExpression.Length = 0;
                    }
                    else
                    {
                        sActionType.Append(c);
                    }
                    continue;
                }
                else if (inCond)
                {
                    if (c == ']')
                    {
                        inAction = true;
                        inCond = false;
                    }
                    else
                    {
                        sExpression.Append(c);
                    }
                    continue;
                }
                
                if (c == '[')
                {
                    inAction = true;
                    // sb records where the group starts, so an unrecognised or unterminated group
                    // can be copied back unchanged.
                    sActionType.Length = 0;
                    sb = i;
                    continue;
                }

                fn.Append(c);
                tfn.Append(c);
            }

            // An unterminated group such as "Foo[Template" is kept as literal text from its '['.
            // Its type is not recorded, because types are recorded only at a closing ']'. Types
            // from earlier complete groups remain.
            if (inCond || inAction)
            {
                string tmp = fileName.Substring(sb, fileName.Length - sb);

                fn.Append(tmp);
                tfn.Append(tmp);
            }

            _fileName = fn.ToString();
            _targetFileName = tfn.ToString();
        }

        /// <summary>
        /// Determines whether the specified file name is a template run file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name is a template run file; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTemplateRunFile(string fileName, string tokenPrefix)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            // Only the action types matter here; the condition is not evaluated.
            FileAction action = new FileAction(fileName, tokenPrefix);
            return action.IsTemplateRun;
        }

        /// <summary>
        /// Sorts the specified directories by FileAction.
        /// </summary>
        /// <param name="directories">The directories.</param>
        /// <returns>A <see cref="DirectoryInfo"/> array.</returns>
        public static DirectoryInfo[] Sort(DirectoryInfo[] directories)
        {
            if (directories == null)
                throw new ArgumentNullException("directories");

            // Ordering uses each name with its bracket groups removed (TargetFileName). Tokens are
            // parsed with no prefix, so "[Skip]b" sorts as "b", before "c". ArrayList.Sort is not
            // stable, so names that strip to the same text can come back in any order.
            ArrayList sortedFiles = new ArrayList();

            foreach (DirectoryInfo fi in directories)
            {
                FileInfoAction item = new FileInfoAction();
                item.fa = new FileAction(fi.Name, null);
                item.di = fi;
                sortedFiles.Add(item);
            }

            sortedFiles.Sort();

            DirectoryInfo[] result = new DirectoryInfo[sortedFiles.Count];
            for (int i = 0; i < sortedFiles.Count; i++)
                result[i] = ((FileInfoAction)sortedFiles[i]).di;

            return result;
        }

        /// <summary>
        /// Sorts the specified files by FileAction.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns>A <see cref="FileInfo"/> array.</returns>
        public static FileInfo[] Sort(FileInfo[] files)
        {
            if (files == null)
                throw new ArgumentNullException("files");

            // Same ordering as the DirectoryInfo overload, keyed on FileInfo.Name, so the
            // directory part never affects the order.
            ArrayList sortedFiles = new ArrayList();

            foreach (FileInfo fi in files)
            {
                FileInfoAction item = new FileInfoAction();
                item.fa = new FileAction(fi.Name, null);
                item.fi = fi;
                sortedFiles.Add(item);
            }

            sortedFiles.Sort();

            FileInfo[] result = new FileInfo[sortedFiles.Count];
            for (int i = 0; i < sortedFiles.Count; i++)
                result[i] = ((FileInfoAction)sortedFiles[i]).fi;

            return result;
        }

        /// <summary>
        /// Sorts the specified file paths by FileAction.
        /// </summary>
        /// <param name="filePaths"> The files.</param>
        /// <returns>A <see cref="string"/> array.</returns>
        public static string[] Sort(string[] filePaths)
        {
            if (filePaths == null)
                throw new ArgumentNullException("filePaths");

            ArrayList sortedFiles = new ArrayList();

            foreach (string fn in filePaths)
            {
                FileInfoAction item = new FileInfoAction();
                // Only the last path segment is parsed and compared, so "b/x.cs" sorts before
                // "a/y.cs". Path.GetFileName returns null for a null entry, and the FileAction
                // constructor then throws ArgumentNullException.
                item.fa = new FileAction(System.IO.Path.GetFileName(fn), null);
                item.fn = fn;
                sortedFiles.Add(item);
            }

            sortedFiles.Sort();

            string[] result = new string[sortedFiles.Count];
            for (int i = 0; i < sortedFiles.Count; i++)
                result[i] = ((FileInfoAction)sortedFiles[i]).fn;

            return result;
        }

        /// <summary>
        /// Determines whether the specified file name is a cultures loop file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name is a cultures loop file; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCulturesLoopFile(string fileName, string tokenPrefix)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            FileAction action = new FileAction(fileName, tokenPrefix);
            return action.IsCulturesLoop;
        }

        /// <summary>
        /// Determines whether the specified file name must be skipped.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="application">The application.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="namedObjects">The named objects.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name must be skipped; otherwise, <c>false</c>.
        /// </returns>
        public static bool MustSkip(string fileName, string tokenPrefix, BaseProducer producer, Model.UI.Application application, Model.UI.Culture culture, string target, string source, IDictionary namedObjects)
        {
            // A file is skipped exactly when it is not copied. See the three-argument MustCopy for
            // how Skip and Condition combine.
            return !MustCopy(fileName, tokenPrefix, producer, application, culture, target, source, namedObjects);
        }

        /// <summary>
        /// Determines whether the specified file name must be copied.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="application">The application.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="namedObjects">The named objects.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name must be copied; otherwise, <c>false</c>.
        /// </returns>
        public static bool MustCopy(string fileName, string tokenPrefix, BaseProducer producer, Model.UI.Application application, Model.UI.Culture culture, string target, string source, IDictionary namedObjects)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            // A supplied dictionary is modified in place. The five keys below overwrite any
            // existing entries, and the dictionary's own comparer decides whether condition
            // lookups ignore case. A fresh table ignores case under the current culture.
            if (namedObjects == null)
                namedObjects = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            namedObjects["Producer"] = producer;
            namedObjects["Target"] = target;
            namedObjects["Source"] = source;
            namedObjects["Application"] = application;
            namedObjects["Culture"] = culture;

            return MustCopy(fileName, tokenPrefix, namedObjects);
        }

        /// <summary>
        /// Determines whether the specified file name must run through the template engine.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="application">The application.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        /// <param name="namedObjects">The named objects.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name must run through the template engine otherwise, <c>false</c>.
        /// </returns>
        public static bool MustRunTemplate(string fileName, string tokenPrefix, BaseProducer producer, Model.UI.Application application, Model.UI.Culture culture, string target, string source, IDictionary namedObjects)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            // Same dictionary handling as MustCopy: a supplied dictionary is modified in place.
            if (namedObjects == null)
                namedObjects = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            namedObjects["Producer"] = producer;
            namedObjects["Target"] = target;
            namedObjects["Source"] = source;
            namedObjects["Application"] = application;
            namedObjects["Culture"] = culture;

            return MustRunTemplate(fileName, tokenPrefix, namedObjects);
        }

        /// <summary>
        /// Determines whether the specified file name must run through the template engine.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <param name="namedObjects">The named objects.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name must run through the template engine otherwise, <c>false</c>.
        /// </returns>
        public static bool MustRunTemplate(string fileName, string tokenPrefix, IDictionary namedObjects)
        {
            // A file goes through the template engine only when it carries a Template group and
            // its condition holds (true when absent). fileName is not checked here; the
            // constructor throws ArgumentNullException for null.
            FileAction action = new FileAction(fileName, tokenPrefix);
            if (!action.IsTemplateRun)
                return false;
            if (!action.EvaluateCondition(namedObjects))
                return false;
            return true;
        }

        /// <summary>
        /// Determines whether the specified file name must be skipped.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <param name="namedObjects">The named objects.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file name must be skipped otherwise, <c>false</c>.
        /// </returns>
        public static bool MustSkip(string fileName, string tokenPrefix, IDictionary namedObjects)
        {
            return !MustCopy(fileName, tokenPrefix, namedObjects);
        }

        /// <summary>
        /// Determines whether the specified file name must be copied.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="tokenPrefix">The token prefix.</param>
        /// <param name="namedObjects">The named objects.</param>
        /// <returns>
        ///   <c>true</c> if the specified file name must be copied otherwise, <c>false</c>.
        /// </returns>
        public static bool MustCopy(string fileName, string tokenPrefix, IDictionary namedObjects)
        {
            // Skip inverts the condition. "[Skip]x" with no condition is never copied.
            // "[Skip][Condition[e]]x" is copied only when e is false. A name without Skip is
            // copied when its condition holds or is absent. Template and Cultures groups do not
            // affect the result.
            FileAction action = new FileAction(fileName, tokenPrefix);
            if (action.IsSkip)
                return !action.EvaluateCondition(namedObjects);

            return action.EvaluateCondition(namedObjects);
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="application">The application.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="target">The target.</param>
        /// <param name="source">The source.</param>
        public bool EvaluateCondition(BaseProducer producer, global::GalreTo.Model.UI.Application application, GalreTo.Model.UI.Culture culture, string target, string source)
        {
            // A fresh case-insensitive table is built on every call, so unlike the static
            // overloads nothing the caller owns is changed.
            Hashtable namedObjects = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            namedObjects["Producer"] = producer;
            namedObjects["Target"] = target;
            namedObjects["Source"] = source;
            namedObjects["Application"] = application;
            namedObjects["Culture"] = culture;
            return EvaluateCondition(namedObjects);
        }

        /// <summary>
        /// Evaluates the condition.
        /// </summary>
        /// <param name="namedObjects">The named objects.</param>
        public bool EvaluateCondition(IDictionary namedObjects)
        {
            // No Condition group means the file always passes. The expression is parsed once, on
            // first use, and reused by later calls.
            if (this.Condition == null) return true;
            return this.ConditionExpression.Evaluate<bool>(namedObjects, true);
        }

        /// <summary>
        /// Pairs a parsed FileAction with the DirectoryInfo, FileInfo or path it came from, so Sort
        /// can order by the parsed name and still return the original objects. Each Sort overload
        /// sets only one of fi, fn or di.
        /// </summary>
        private class FileInfoAction : IComparable
        {
            internal FileAction fa;
            internal FileInfo fi;
            internal string fn;
            internal DirectoryInfo di;

            #region IComparable Members

            public int CompareTo(object obj)
            {
                // Comparing with null or any other type throws ArgumentException.
                FileInfoAction f = obj as FileInfoAction;
                if (f == null)
                    throw new ArgumentException();

                return fa.CompareTo(f.fa);
            }

            #endregion
        }

        /// <summary>
        /// Gets the condition expression.
        /// </summary>
        /// <value>The condition expression.</value>
        public GalreTo.Model.Common.Evaluator.ExpressionNode ConditionExpression
        {
            get
            {
                // Parsed lazily and cached. Stays null when there is no Condition group.
                if (_conditionExpression == null && this.Condition != null)
                    _conditionExpression = GalreTo.Model.Common.Evaluator.Parser.Parse(this.Condition);
                return _conditionExpression;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FileAction"/> is a "Template" type.
        /// </summary>
        /// <value><c>true</c> if "Template"; otherwise, <c>false</c>.</value>
        public bool IsTemplateRun
        {
            get
            {
                foreach(FileActionType type in _fileActionTypes)
                {
                    if (type == FileActionType.TemplateRun)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FileAction"/> is a "Skip" type.
        /// </summary>
        /// <value><c>true</c> if "Skip"; otherwise, <c>false</c>.</value>
        public bool IsSkip
        {
            get
            {
                foreach (FileActionType type in _fileActionTypes)
                {
                    if (type == FileActionType.Skip)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FileAction"/> is a "Copy" type.
        /// </summary>
        /// <value><c>true</c> if "Copy"; otherwise, <c>false</c>.</value>
        public bool IsCopy
        {
            get
            {
                // Based on the Skip group alone; the condition is not evaluated. MustCopy gives
                // the combined answer.
                return !IsSkip;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current instance is cultures loop file.
        /// </summary>
        /// <value><c>true</c> if the file will be produced for a list of cultures; otherwise, <c>false</c>.</value>
        public bool IsCulturesLoop
        {
            get
            {
                foreach (FileActionType type in _fileActionTypes)
                {
                    if (type == FileActionType.CulturesLoop)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the file action types.
        /// </summary>
        /// <value>The file action types.</value>
        public FileActionType[] FileActionTypes
        {
            get
            {
                // Returns a copy in the order the groups appear, duplicates included. Changing the
                // array does not change this instance.
                FileActionType[] o = new FileActionType[_fileActionTypes.Count];
                _fileActionTypes.CopyTo(o);
                return o;
            }
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <value>The condition.</value>
        public string Condition
        {
            get { return _condition; }
        }

        /// <summary>
        /// Gets the name of the file. File action tokens are removed.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Gets the name of the target file. File action tokens and file action condition are removed.
        /// </summary>
        /// <value>The name of the friendly file.</value>
        public string TargetFileName
        {
            get { return _targetFileName; }
        }

        #region IComparable Members

        /// <summary>
        /// Compares to the specified object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public int CompareTo(object obj)
        {
            // null or any object that is not a FileAction throws ArgumentException.
            FileAction f = obj as FileAction;
            if (f == null)
                throw new ArgumentException();

            // String.CompareTo compares under the current culture, so the resulting order can
            // differ between cultures.
            return this.TargetFileName.CompareTo(f.TargetFileName);
        }

        #endregion
    }
}
