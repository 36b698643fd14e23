using System;

namespace HubSpotConnector {
    /// <summary>
    /// A date-time value as the SQL engine's value conversions hand it out (IValueConverter).
    /// </summary>
    public class RsbDateTime {
        public RsbDateTime(DateTime value) {
            Value = value;
        }

        public DateTime Value { get; }
    }
}
