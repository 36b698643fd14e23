/*
 * Holds one template's name in e and its description in s, for IfR.
 */
namespace rxo220k
{
	sealed class Ifl
	{
		public string e;
		public string s;
		internal Ifl()
		{
		}
		internal Ifl(string name, string description)
		{
			this.e = name;
			this.s = description;
		}
	}
}
