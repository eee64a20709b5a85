/*
 * Three-way drop shadow setting: Default, or the escaped keyword members true and false.
 */
namespace GalreTo.Modeler.Utilities
{
    public enum ShowDropShadowEnum
    {
        Default,
        @true,
        @false
    }
}
