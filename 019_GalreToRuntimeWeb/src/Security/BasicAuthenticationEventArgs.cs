namespace GalreTo.Runtime.Web.Security
{
   using System;
   using System.Security.Principal;

   /// <summary>
   /// Carries the credentials of a basic authentication request; a handler that accepts them may set the user.
   /// </summary>
   public class BasicAuthenticationEventArgs : EventArgs
   {
      public BasicAuthenticationEventArgs(string userName, string password)
      {
         UserName = userName;
         Password = password;
      }

      public string UserName { get; private set; }

      public string Password { get; private set; }

      public IPrincipal User { get; set; }
   }
}
