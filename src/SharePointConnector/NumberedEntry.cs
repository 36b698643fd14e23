/*
 * A record with a revision number that starts at 1 and is rendered through EntryFormatter together
 * with that revision.
 */
using SharePointConnector;
using System.Data.Common;

namespace SharePointConnector {
internal class NumberedEntry : BaseRecord {
   internal int Revision;

   internal NumberedEntry() {
      this.Revision = 1;
   }

   public override string ToString() {
      return new EntryFormatter((BaseRecord) this, this.Revision).ToString();
   }
}
}
