/*
 * Holds three strings that the constructor fills from its name, type and namespace URI arguments.
 */
namespace rxo220k
{
	internal class avK
	{
		public string g;
		public string e;
		public string u;

		public avK()
		{
		}

		public avK(string _name, string _type, string _namespaceURI)
		{
			this.g = _name;
			this.e = _type;
			this.u = _namespaceURI;
		}
	}
}
