/*
 * Menu contract for adding named items whose callbacks return a bool; one overload also takes a
 * button flag and a sync-button flag, and the sync flag defaults to false.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public interface IWrappedMenu
	{
		void AddItem(string name, bool asButton, Func<bool> func, bool isSyncButton = false);
		
		void AddItem(string name, Func<bool> func);
	}
}
