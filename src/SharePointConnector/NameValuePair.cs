/*
 * Holds a name, a value and a group, with no setters. The two-argument constructor uses an empty
 * group. ToString renders group g, name n and value v as {[g]n=v}.
 */
namespace SharePointConnector{
	internal sealed class NameValuePair : PgpKeyComponent {
		private string name = "";
		private string value = "";
		private string group = "";
		public NameValuePair() { }
		public NameValuePair(string a, string b) : this(a, b, "") { }
		public NameValuePair(string a, string b, string c) {
			this.name = a;
			this.value = b;
			this.group = c;
		}
		public string GetName() {
			return this.name;
		}
		public string GetGroup() {
			return this.group;
		}
		public string GetValue() {
			return this.value;
		}

		public override string ToString() {
			return "{[" + this.group + "]" + this.name + "=" + this.value + "}";
		}
	}
}
