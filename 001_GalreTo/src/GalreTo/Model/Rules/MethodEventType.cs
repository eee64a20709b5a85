/*
 * Six method event kinds take implicit values 0 to 5; each later member is only an alias of one of
 * them.
 */
namespace GalreTo.Model.Rules
{
    public enum MethodEventType
    {
        /// <summary>
        /// Undefined, at 0, is what an unset field holds.
        /// </summary>
        Undefined,
        OnAddParameters,
        OnAfter,
        OnBefore,
        OnAfterRead,
        OnBeforeRead,
        // Other names the tree uses for these members.
        After = OnAfter,
        Post = OnAfter,
        Executed = OnAfter,
        Success = OnAfter,
        Created = OnAfter,
        Pre = OnBefore,
        Executing = OnBefore,
        Invoking = OnBefore,
        Creating = OnBefore,
        ParametersRegistered = OnAddParameters,
        LoadReader = OnBeforeRead,
        ItemCreated = OnAfterRead,
    }
}
