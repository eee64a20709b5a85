/*
 * Carries a new entity instance to Creating event handlers; NewInstance stays writable after
 * construction.
 */
using System;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	public class EntityDataSourceCreatingEventArgs : EventArgs
	{
        public EntityDataSourceCreatingEventArgs(GalreTo.Runtime.IGalreToEntity newInstance)
		{
			NewInstance = newInstance;
        }

        public GalreTo.Runtime.IGalreToEntity NewInstance
		{
			get;
			set;
		}
	}
}
