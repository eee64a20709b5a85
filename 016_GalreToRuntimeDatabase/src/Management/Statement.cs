/*
 * Holds one SQL statement read from a script, together with its file path and line. It derives
 * CommandStart, the command text with the blank lines, comment-only lines and leading block
 * comments that come before the real statement removed.
 */
using System;
using System.IO;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management {
    public class Statement : IFormattable {
        private string _command;
        private string _commandStart;

        public string ToString(string format, IFormatProvider formatProvider) {
            if (string.IsNullOrEmpty(format)) {
                // With no format, object's own ToString is used, which gives the type name, not
                // Command.
                return base.ToString();
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        public virtual string CommandStart {
            get {
                if (_command == null) {
                    return null;
                }

                // Computed once and cached until Command changes. When no line holds a statement,
                // null is returned and nothing is cached, so the scan repeats on every read.
                if (_commandStart == null) {
                    using (var sr = new StringReader(_command)) {
                        string line;

                        while (true) {
                            line = sr.ReadLine();
                            if (line == null) {
                                return null;
                            }

                            if (line.TrimStart().Length > 0 && !StatementReader.IsSqlRemarkOnly(line)) {
                                line = StatementReader.GetSqlStatementStart(line);
                                if (line != null) {
                                    break;
                                }
                            }
                        }

                        // ReadLine strips the line break, so it is put back between the first
                        // kept line and the rest of the text.
                        string rest = sr.ReadToEnd();
                        _commandStart = rest.Length > 0 ? line + Environment.NewLine + rest : line;
                    }
                }

                return _commandStart;
            }
        }

        public virtual string Command {
            get => _command;
            set {
                // Setting the same text keeps the cache, and a different text clears it so
                // CommandStart is recomputed.
                if (_command == value) {
                    return;
                }

                _command = value;
                _commandStart = null;
            }
        }

        /// <summary>
        /// StatementReader.Read fills this with the reader's line counter taken before the
        /// statement's lines were read.
        /// </summary>
        public virtual int Line { get; set; }

        public virtual string FilePath { get; set; }

        public override string ToString() {
            return Command;
        }
    }
}
