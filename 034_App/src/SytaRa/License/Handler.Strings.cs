/*
 * Lets Handler pass an instance to the licensing bootstrapper's registration.
 */
namespace SytaRa.License
{
    public sealed partial class Handler
    {
        private static void RegisterInstance(Handler instance)
        {
            x.Bootstrapper.RegisterInstance(instance);
        }
    }
}
