using System;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Same shape as EventHandler, but a distinct type, so the two are not interchangeable.
	/// </summary>
	public delegate void SyncTransformEventHandler(Object sender, EventArgs e);
}
