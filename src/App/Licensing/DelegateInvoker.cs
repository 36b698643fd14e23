/*
 * Abstract hook that runs a delegate with arguments and returns its result as object.
 */
using EvdeFen.Sql;
using System;

namespace App.Licensing
{
	internal abstract class DelegateInvoker
	{
		public abstract object Invoke(Delegate d, params object[] p);
	}
}
