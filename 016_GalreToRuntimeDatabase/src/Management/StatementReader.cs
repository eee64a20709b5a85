/*
 * Splits a SQL script into Statement objects at each line that equals EndOfStatementToken after
 * trimming, compared case-insensitively. Read gathers the lines between separators and joins them
 * with NewLineToken. Depending on the option flags, it drops blank lines, comment-only lines,
 * leading block comments or whole comment-only statements. Statement also uses the static comment
 * helpers to find where a command's real text starts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace GalreTo.Runtime.Database.Management {
    public class StatementReader : StreamReader {
        private const string SqlStartCommentToken = "--";

        public StatementReader(string endOfStatementToken, string newLineToken, Stream stream)
            : base(stream) {
            // Starts at -1 so that the first line read is numbered 0.
            LineNumber = -1;
            EndOfStatementToken = endOfStatementToken;
            NewLineToken = newLineToken;
        }

        public StatementReader(string endOfStatementToken, string newLineToken, Stream stream, Encoding encoding)
            : base(stream, encoding) {
            LineNumber = -1;
            EndOfStatementToken = endOfStatementToken;
            NewLineToken = newLineToken;
        }

        /// <summary>
        /// Only the path-based constructors set Path, which Read copies into each Statement's
        /// FilePath; stream-based readers leave it null.
        /// </summary>
        public StatementReader(string endOfStatementToken, string newLineToken, string path)
            : base(path) {
            LineNumber = -1;
            Path = path;
            EndOfStatementToken = endOfStatementToken;
            NewLineToken = newLineToken;
        }

        public StatementReader(string endOfStatementToken, string newLineToken, string path, Encoding encoding)
            : base(path, encoding) {
            LineNumber = -1;
            Path = path;
            EndOfStatementToken = endOfStatementToken;
            NewLineToken = newLineToken;
        }

        public string NewLineToken { get; private set; }

        public string EndOfStatementToken { get; private set; }

        public int LineNumber { get; private set; }

        public string Path { get; private set; }

        /// <summary>
        /// Read makes every comment test through this hook, so a subclass can change how
        /// comment-only text is recognized.
        /// </summary>
        public virtual bool IsRemarkOnly(string multiLineCommand) {
            return IsSqlRemarkOnly(multiLineCommand);
        }

        public static string RemoveStartingComments(string commandLine) {
            if (string.IsNullOrEmpty(commandLine)) {
                return null;
            }

            if (commandLine.Trim().StartsWith(SqlStartCommentToken)) {
                return null;
            }

            bool inComments = false;

            for (int i = 0; i < commandLine.Length - 1; i++) {
                if (inComments) {
                    if (commandLine[i] == '*' && commandLine[i + 1] == '/') {
                        return RemoveStartingComments(commandLine.Substring(i + 2));
                    }
                } else {
                    if (commandLine[i] == '/' && commandLine[i + 1] == '*') {
                        inComments = true;
                    } else {
                        if (!char.IsWhiteSpace(commandLine[i])) {
                            return commandLine;
                        }
                    }
                }
            }

            if (inComments) {
                return null;
            }

            return commandLine;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This check is done.")]
        public static string GetSqlStatementStart(string commandLine) {
            if (commandLine == null) {
                return null;
            }

            if (IsSqlRemarkOnly(commandLine)) {
                return null;
            }

            var result = commandLine.TrimStart();

            if (result.StartsWith(SqlStartCommentToken)) {
                return null;
            }

            if (result.StartsWith("/*")) {
                var index = result.IndexOf("*/", 2);
                if (index < 0) {
                    return null;
                }

                return GetSqlStatementStart(result.Substring(index + 2));
            }

            return result;
        }

        public static bool IsSqlRemarkOnly(string commandLine) {
            if (string.IsNullOrEmpty(commandLine)) {
                return false;
            }

            if (commandLine.Trim().StartsWith(SqlStartCommentToken) && commandLine.IndexOf('\n') < 0) {
                return true;
            }

            bool inComments = false;
            bool result = false;

            for (int i = 0; i < commandLine.Length - 1; i++) {
                if (inComments) {
                    if (commandLine[i] == '*' && commandLine[i + 1] == '/') {
                        inComments = false;
                        i++;
                    }
                } else {
                    if (commandLine[i] == '/' && commandLine[i + 1] == '*') {
                        inComments = true;
                        result = true;
                        i++;
                    } else {
                        if (!char.IsWhiteSpace(commandLine[i])) {
                            return false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the next statement, or null at end of stream or when the collected text is
        /// blank. A blank result also happens for an empty block between two separators, even while
        /// more text follows.
        /// </summary>
        public virtual Statement Read(StatementReaderOptions options) {
            if (EndOfStream) {
                return null;
            }

            // Taken before any line is read, so Line is the number of the line read just before
            // this statement, such as the previous separator, or -1 for the first statement.
            int lineNumber = LineNumber;

            var sb = new StringBuilder();

            while (true) {
                string commandLine = ReadLine();
                LineNumber++;

                if (commandLine != null) {
                    var commandLineTrim = commandLine.Trim();

                    if ((options & StatementReaderOptions.RemoveCommentsOnlyLines) == StatementReaderOptions.RemoveCommentsOnlyLines) {
                        if (IsRemarkOnly(commandLineTrim)) {
                            continue;
                        }
                    }

                    // The separator line itself is never added. When comment-only statements are
                    // dropped and the buffer so far holds only comments, the separator is passed
                    // over and the following lines join the same buffer.
                    if (string.Compare(commandLineTrim, EndOfStatementToken, StringComparison.OrdinalIgnoreCase) == 0) {
                        if ((options & StatementReaderOptions.RemoveCommentsOnlyStatements) == StatementReaderOptions.RemoveCommentsOnlyStatements) {
                            if (IsRemarkOnly(sb.ToString())) {
                                continue;
                            }
                        }

                        break;
                    }

                    if ((options & StatementReaderOptions.RemoveStartingComments) == StatementReaderOptions.RemoveStartingComments) {
                        // The cleaned and trimmed line is what gets appended. A line that held
                        // only comments becomes empty and is dropped if RemoveEmptyLines is also
                        // set. Without this option, lines are appended untrimmed.
                        commandLine = (RemoveStartingComments(commandLine) ?? string.Empty).Trim();

                        if ((options & StatementReaderOptions.RemoveEmptyLines) == StatementReaderOptions.RemoveEmptyLines) {
                            if (string.IsNullOrEmpty(commandLine)) {
                                continue;
                            }
                        }
                    }

                    if ((options & StatementReaderOptions.RemoveEmptyLines) == StatementReaderOptions.RemoveEmptyLines) {
                        if (string.IsNullOrEmpty(commandLineTrim)) {
                            continue;
                        }
                    }

                    if (sb.Length > 0) {
                        sb.Append(NewLineToken);
                    }

                    sb.Append(commandLine);
                    continue;
                }

                // At end of input a comment-only buffer is discarded. The next ReadLine returns
                // null again, and the now-empty buffer ends the loop.
                if ((options & StatementReaderOptions.RemoveCommentsOnlyStatements) == StatementReaderOptions.RemoveCommentsOnlyStatements) {
                    if (IsRemarkOnly(sb.ToString())) {
                        sb.Length = 0;
                        continue;
                    }
                }

                break;
            }

            if (string.IsNullOrEmpty(sb.ToString().Trim())) {
                return null;
            }

            return new Statement {
                Line = lineNumber,
                Command = sb.ToString(),
                FilePath = Path
            };
        }
    }
}
