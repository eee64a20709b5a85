/*
 * Flag values naming the SQL Server CE version to target; the producer emits rowversion columns
 * only when the Ce35 or Ce40 bit is set.
 */
using System;
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Producers.SqlServerCe
{
    [Editor(typeof(EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Flags]
    public enum TargetVersion
    {
        Ce30 = 1,

        Ce31 = 1 << 1,

        Ce35 = 1 << 2,

        Ce40 = 1 << 3,

        [Browsable(false)]
        Reserved_Ce35SP1 = 1 << 3,

        /// <summary>
        /// Combines bit 8, which Ce40 shares, with Ce35's bit 4, so flag tests for either Ce35 or
        /// Ce40 match it.
        /// </summary>
        Ce35SP1 = Reserved_Ce35SP1 | Ce35, //12

        /// <summary>
        /// Default is Ce 3.5
        /// </summary>
        Default = Ce35
    }
}
