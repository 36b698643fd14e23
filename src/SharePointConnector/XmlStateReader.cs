using System;
using System.Collections.Generic;

namespace SharePointConnector
{
	/// <summary>
	/// Stack of parser states, one per open XML element: Push pushes, v peeks, J pops, a counts.
	/// </summary>
	internal class XmlStateReader
	{
		private readonly List<int> states = new List<int>();

		public void Push(int state)
		{
			states.Add(state);
		}

		public int v()
		{
			return states[states.Count - 1];
		}

		public int J()
		{
			int state = states[states.Count - 1];
			states.RemoveAt(states.Count - 1);
			return state;
		}

		public int a()
		{
			return states.Count;
		}
	}
}
