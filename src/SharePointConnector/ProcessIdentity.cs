/*
 * Keeps parties and their roles as two parallel lists, plus a single role string. AddParty and
 * RemoveAt change both lists at the same index, so entry i of each belongs together. Indexed
 * getters return an empty string, and setters do nothing, for indices out of range. The bool
 * constructor sets the role to a fixed namespace prefix followed by initiator or responder.
 */
using System;
using System.Runtime.CompilerServices;
using System;

namespace SharePointConnector{
	internal sealed class ProcessIdentity : PgpKeyComponent {
		private CertificateList parties = new CertificateList();
		private CertificateList roles = new CertificateList();
		private string role = "";

		public ProcessIdentity() { }

		public ProcessIdentity(bool a) {
			this.role = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
			this.role+= (a ? "initiator" : "responder");
		}

		public string GetFirstParty() {
			if (this.parties.Count>0) {
				return (string) this.parties [0];
			}
			return "";
		}
		public void AddParty(string a, string b) {
			this.parties.Add(a);
			this.roles.Add(b);
		}
		public string GetFirstRole() {
			if (this.roles.Count>0) {
				return (string) this.roles [0];
			}
			return "";
		}
		public string GetRole() {
			return this.role;
		}
		public void SetRole(string a) {
			this.role = a;
		}
		/// <summary>
		/// Counts parties, which equals the role count as long as only these methods change the
		/// lists.
		/// </summary>
		public int GetCount() {
			return this.parties.Count;
		}
		public void RemoveAt(int a) {
			this.parties.RemoveItem(a);
			this.roles.RemoveItem(a);
		}
		public string GetParty(int a) {
			if (a>=0 && a<this.parties.Count) {
				return (string) this.parties [a];
			}
			return "";
		}
		public void SetParty(int a, string b) {
			if (a>=0 && a<this.parties.Count) {
				this.parties.SetItem(b, a);
			}
		}
		public string GetRoleAt(int a) {
			if (a>=0 && a<this.roles.Count) {
				return (string) this.roles [a];
			}
			return "";
		}
		public void SetRoleAt(int a, string b) {
			if (a>=0 && a<this.roles.Count) {
				this.roles.SetItem(b, a);
			}
		}
		/// <summary>
		/// Also empties the role string, including one set by the bool constructor.
		/// </summary>
		public void Clear() {
			this.parties.Clear();
			this.roles.Clear();
			this.role = "";
		}
	}
}
