/*
 * Carries a verbosity level and message to Importing handlers. Because it derives from
 * CancelEventArgs, a handler can set Cancel, which makes Importer.OnImporting return false.
 */
namespace GalreTo.Model.Import {
    using System.ComponentModel;
    
    
    public class ImportEventArgs : CancelEventArgs {
        
        private VerbosityLevel _level;
        
        private string _message;
        
        public ImportEventArgs(VerbosityLevel level, string message) {
            this.Level = level;
            this.Message = message;
        }
        
        public VerbosityLevel Level {
            get {
                return this._level;
            }
            // Private setters fix both values at construction.
            private set {
                this._level = value;
            }
        }
        
        public string Message {
            get {
                return this._message;
            }
            private set {
                this._message = value;
            }
        }
    }
}
