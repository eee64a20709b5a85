/*
 * Event arguments that pass one Statement to handlers; nothing here stops it from being null.
 */
#pragma warning disable 1591

using System;

namespace GalreTo.Runtime.Database.Management {
    public class StatementEventArgs : EventArgs {
        public StatementEventArgs(Statement statement) {
            Statement = statement;
        }

        public Statement Statement { get; private set; }
    }
}
