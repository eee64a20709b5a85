namespace GalreTo.Runtime.UI
{
   /// <summary>
   /// What a form command does with its entity; Undefined means not computed yet.
   /// </summary>
   public enum CommandType
   {
      Undefined,
      None,
      New,
      Update,
      Delete,
      Cancel,
   }
}
