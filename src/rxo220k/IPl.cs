/*
 * Base of the request pipeline. FI picks the operation, builds the transform list, lets each
 * transform read its settings through Us, runs the request through Uj, and then gives each
 * transform UR. Rows produced by the request are passed to nP, where transforms may change an item
 * or hold it back before it is emitted.
 */
using System;
namespace rxo220k
{
	internal partial class IPl : IXl, IDy
	{
		protected internal IDn L;

		private DS operation;

		private IXl handler;

		private bool copyItemToOutput;

		private JIR<int, Type> transformTypes = new JIR<int, Type>();

		private JIR<int, DS> transformOperations = new JIR<int, DS>();

		private JlH<int> transformIds = new JlH<int>();

		private JIa<ImP> transforms = new JIa<ImP>();

		public IPl()
		{
		}

		public virtual void FI(IDn a)
		{
			L = a;
			u();
			JIK<ImP> enumerator = transforms.J();
			try
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Us(L);
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			Uj();
			JIK<ImP> enumerator2 = transforms.J();
			try
			{
				while (enumerator2.MoveNext())
				{
					enumerator2.Current.UR(a);
				}
			}
			finally
			{
				if (enumerator2 != null)
				{
					enumerator2.Dispose();
				}
			}
		}

		/// <summary>
		/// The base needs handler to be set, or a subclass override such as the one in IPJ;
		/// otherwise it throws.
		/// </summary>
		public virtual void Uj()
		{
			if (handler == null)
			{
				throw IPC.N("You must override this method.");
			}
			L.XI(handler, L.nj(), this);
		}

		/// <summary>
		/// Transforms run in list order: Uk sees every item, UA runs only when UG is true, UI marks
		/// the item consumed, and UC stops the chain. An unconsumed item is copied into L.nW() when
		/// copyitemtooutputitem is set, and then ns is called.
		/// </summary>
		public void nP(IDt currentItem)
		{
			bool flag = false;
			using (JIK<ImP> enumerator = transforms.J())
			{
				while (enumerator.MoveNext())
				{
					ImP imP = enumerator.Current;
					imP.Uk(currentItem);
					if (imP.UG())
					{
						imP.UA(currentItem);
						if (imP.UI())
						{
							flag = true;
						}
						if (imP.UC())
						{
							break;
						}
					}
				}
			}
			if (!flag)
			{
				if (copyItemToOutput)
				{
					IPB.o(currentItem, L.nW());
				}
				L.ns();
			}
		}

		/// <summary>
		/// An operation still at c_connection is read from "_op". Each registered transform for
		/// that operation is created once, because IPB.i skips types already in the list, and
		/// select transforms are left out when Wfy.d(L) is true.
		/// </summary>
		public void u()
		{
			if (operation == DS.c_connection)
			{
				g(L.nj().nk("_op"));
			}
			foreach (int item in transformIds)
			{
				if (transformOperations.q(item).Equals(operation) && isApplicable(operation))
				{
					object[] array = transforms.u();
					if (!IPB.i(array, transformTypes.q(item)))
					{
						transforms.Add((ImP)IPB.M(transformTypes.q(item)));
					}
				}
			}
			copyItemToOutput = WnC.Ef(L.nO("copyitemtooutputitem"), false);
		}

		private bool isApplicable(DS A_0)
		{
			return !A_0.Equals(DS.c_select) || !Wfy.d(L);
		}

		/// <summary>
		/// The first of select, insert, update, listviews, listtables and listcolumns that WnC.iG
		/// accepts wins; anything else means c_connection.
		/// </summary>
		public void g(string text)
		{
			if (WnC.iG(text, "select", true))
			{
				operation = DS.c_select;
			}
			else if (WnC.iG(text, "insert", true))
			{
				operation = DS.c_insert;
			}
			else if (WnC.iG(text, "update", true))
			{
				operation = DS.c_update;
			}
			else if (WnC.iG(text, "listviews", true))
			{
				operation = DS.c_listviews;
			}
			else if (WnC.iG(text, "listtables", true))
			{
				operation = DS.c_listtables;
			}
			else if (WnC.iG(text, "listcolumns", true))
			{
				operation = DS.c_listcolumns;
			}
			else
			{
				operation = DS.c_connection;
			}
		}

		public string FY()
		{
			return "";
		}
	}
}
