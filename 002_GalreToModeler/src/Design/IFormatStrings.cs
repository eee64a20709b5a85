/*
 * Internal contract to get and set the format strings registered for a type; Set reports success.
 */
namespace GalreTo.Modeler.Design
{
    using System;

    interface IFormatStrings
    {
        FormatString[] Get(Type type);
        bool Set(Type type, FormatString[] strings);
    }
}
