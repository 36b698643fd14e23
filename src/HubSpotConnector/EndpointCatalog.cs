namespace HubSpotConnector
{
    /// <summary>
    /// The endpoints of the legacy API: per kind its read URL (GetReadUrl), write URL (GetUrl), repeat
    /// element of a listing (GetRowElement) and of a write's answer (GetRepeatElement), paging parameter (GetPagingParameter), page-size parameter (GetPageSizeParameter) and page size (GetPageSize, -1 = none),
    /// sub-repeat path (GetSubRepeatPath), the kind that loads records by id (GetByIdKind) and the kind that pages ids (GetIdListKind).
    /// </summary>
    internal static class EndpointCatalog
    {
        /// <summary>
        /// The kinds, in the order of their first use in ContactListReader, EngagementImporter,
        /// ListRequestBuilder and ObjectImportRequestBuilder. The code does not fix the order
        /// beyond that: no switch, table or URL there ties a name to a number, and
        /// QueryEvaluator's numeric kinds (54-59, 62, 71, 75, 90, 101, 103, 111-113, 147, 148)
        /// lie past the 60 names the code uses, so they match none of these members.
        /// </summary>
        public enum EndpointKind
        {
            /// <summary>
            /// Row falls back to Rows[(int)None], so every member up to None must sit at the same
            /// position as its row in Rows. Inserting a member before None, or reordering those
            /// rows, makes the fallback return another kind's row.
            /// </summary>
            ListMemberships, Delta, ContactLists, Contacts, Email, Segments, Subscriptions, SubscriptionTimelines,
            /// <summary>
            /// None's row has empty paths and page size -1, and it is what any kind without a row
            /// of its own resolves to.
            /// </summary>
            Deals, Companies, Tickets, ContactListById, ContactById, SubscriptionById, SubscriptionTimelineById, None,
            Engagements, CompanyContacts, RecentlyCreatedContacts, ContactsById, RecentlyUpdatedContacts, ContactsByToken,
            ContactsInList, Products, LineItems, RecentCompanies, Quotes, Calls, DealsWithHistory, RecentDeals, DealSearch,
            CompaniesWithHistory, RecentContacts, ListContacts, ContactProfiles, Analytics, FormSubmissions, FormFields,
            EmailSubscriptions, ContactSearch, Owners, CrmAssociations, ContactStatistics, AllContacts, AllCompanies,
            SocialMediaMessages, CompanyProperties, CompanyPropertyGroups, ContactProperties, ContactPropertyGroups,
            DealAssociations, DealProperties, DealPropertyGroups, Forms, Settings, Workflows, EcommerceSettings,
            MarketingEmails, TicketProperties, TicketPropertyGroups
        }

        /// <summary>
        /// Every non-empty path is joined to this host. HttpRequestSender swaps the scheme, host
        /// and port when the connection's URL property is set.
        /// </summary>
        private const string Host = "https://api.hubapi.com";

        // kind: read path, write path, repeat element, paging parameter, page-size parameter, page size
        private static readonly object[][] Rows =
        {
            new object[] { EndpointKind.ListMemberships, "/contacts/v1/lists/all/contacts/all", "", "/json/contacts", "vidOffset", "count", 100 },
            new object[] { EndpointKind.Delta, "/contacts/v1/contact/vids/batch", "", "/json/*", "", "", -1 },
            new object[] { EndpointKind.ContactLists, "/contacts/v1/lists", "/contacts/v1/lists", "/json/lists", "offset", "count", 250 },
            new object[] { EndpointKind.Contacts, "/contacts/v1/lists/all/contacts/all", "/contacts/v1/contact", "/json/contacts", "vidOffset", "count", 100 },
            new object[] { EndpointKind.Email, "/email/public/v1/events", "", "/json/events", "offset", "limit", 1000 },
            new object[] { EndpointKind.Segments, "/contacts/v1/segments", "", "/json/contacts", "offset", "count", 100 },
            new object[] { EndpointKind.Subscriptions, "/email/public/v1/subscriptions", "", "/json/subscriptionDefinitions", "", "", -1 },
            new object[] { EndpointKind.SubscriptionTimelines, "/email/public/v1/subscriptions/timeline", "", "/json/timeline", "offset", "limit", 1000 },
            new object[] { EndpointKind.Deals, "/deals/v1/deal/paged", "/deals/v1/deal", "/json/deals", "offset", "limit", 250 },
            new object[] { EndpointKind.Companies, "/companies/v2/companies/paged", "/companies/v2/companies", "/json/companies", "offset", "limit", 250 },
            new object[] { EndpointKind.Tickets, "/crm-objects/v1/objects/tickets/paged", "/crm-objects/v1/objects/tickets", "/json/objects", "offset", "", -1 },
            new object[] { EndpointKind.ContactListById, "/contacts/v1/lists", "", "/json", "", "", -1 },
            new object[] { EndpointKind.ContactById, "/contacts/v1/contact/vid", "", "/json", "", "", -1 },
            new object[] { EndpointKind.SubscriptionById, "/email/public/v1/subscriptions", "", "/json/subscriptionStatuses", "", "", -1 },
            new object[] { EndpointKind.SubscriptionTimelineById, "/email/public/v1/subscriptions/timeline", "", "/json/timeline", "", "", -1 },
            new object[] { EndpointKind.None, "", "", "", "", "", -1 },
            new object[] { EndpointKind.Engagements, "/engagements/v1/engagements/paged", "/engagements/v1/engagements", "/json/results", "offset", "limit", 250 },
            new object[] { EndpointKind.CompanyContacts, "/companies/v2/companies/{associatedcompanyid}/contacts", "", "/json/contacts", "vidOffset", "count", 100 },
            new object[] { EndpointKind.RecentlyCreatedContacts, "/contacts/v1/lists/all/contacts/recent", "", "/json/contacts", "timeOffset", "count", 100 },
            new object[] { EndpointKind.ContactsById, "/contacts/v1/contact/vids/batch", "", "/json/*", "", "", -1 },
            new object[] { EndpointKind.RecentlyUpdatedContacts, "/contacts/v1/lists/recently_updated/contacts/recent", "", "/json/contacts", "timeOffset", "count", 100 },
            new object[] { EndpointKind.ContactsByToken, "/contacts/v1/contact/utk/batch", "", "/json/*", "", "", -1 },
            new object[] { EndpointKind.ContactsInList, "/contacts/v1/lists/{listid}/contacts/all", "/contacts/v1/lists/{0}/add", "/json/contacts", "vidOffset", "count", 100 },
            new object[] { EndpointKind.Products, "/crm-objects/v1/objects/products/paged", "/crm-objects/v1/objects/products", "/json/objects", "offset", "", -1 },
            new object[] { EndpointKind.LineItems, "/crm-objects/v1/objects/line_items/paged", "/crm-objects/v1/objects/line_items", "/json/objects", "offset", "", -1 },
            new object[] { EndpointKind.RecentCompanies, "/companies/v2/companies/recent/modified", "", "/json/results", "offset", "count", 100 },
            new object[] { EndpointKind.Quotes, "/crm-objects/v1/objects/quotes/paged", "", "/json/objects", "offset", "", -1 },
            new object[] { EndpointKind.Calls, "/crm-objects/v1/objects/calls/paged", "", "/json/objects", "offset", "", -1 },
            new object[] { EndpointKind.DealsWithHistory, "/deals/v1/deal/paged", "", "/json/deals", "offset", "limit", 250 },
            new object[] { EndpointKind.RecentDeals, "/deals/v1/deal/recent/modified", "", "/json/results", "offset", "count", 100 },
            new object[] { EndpointKind.DealSearch, "/deals/v1/deal/search", "", "/json/results", "offset", "limit", 100 },
            new object[] { EndpointKind.CompaniesWithHistory, "/companies/v2/companies/paged", "", "/json/companies", "offset", "limit", 250 },
            new object[] { EndpointKind.RecentContacts, "/contacts/v1/lists/all/contacts/recent", "", "/json/contacts", "timeOffset", "count", 100 },
            new object[] { EndpointKind.ListContacts, "/contacts/v1/lists/{listid}/contacts/all", "", "/json/contacts", "vidOffset", "count", 100 },
            new object[] { EndpointKind.ContactProfiles, "/contacts/v1/contact/vid", "", "/json", "", "", -1 },
            new object[] { EndpointKind.Analytics, "/analytics/v2/reports", "", "/json/breakdowns", "offset", "", -1 },
            new object[] { EndpointKind.FormSubmissions, "/form-integrations/v1/submissions/forms/{formguid}", "", "/json/results", "after", "limit", 50 },
            new object[] { EndpointKind.FormFields, "/forms/v2/fields/{formguid}", "", "/json", "", "", -1 },
            new object[] { EndpointKind.EmailSubscriptions, "/email/public/v1/subscriptions/{email}", "", "/json/subscriptionStatuses", "", "", -1 },
            new object[] { EndpointKind.ContactSearch, "/contacts/v1/search/query", "", "/json/contacts", "offset", "count", 100 },
            new object[] { EndpointKind.Owners, "/owners/v2/owners", "", "/json", "", "", -1 },
            new object[] { EndpointKind.CrmAssociations, "/crm-associations/v1/associations", "/crm-associations/v1/associations", "/json/results", "offset", "limit", 100 },
            new object[] { EndpointKind.ContactStatistics, "/contacts/v1/contacts/statistics", "", "/json", "", "", -1 },
            new object[] { EndpointKind.AllContacts, "/contacts/v1/lists/all/contacts/all", "", "/json/contacts", "vidOffset", "count", 100 },
            new object[] { EndpointKind.AllCompanies, "/companies/v2/companies/paged", "", "/json/companies", "offset", "limit", 250 },
            new object[] { EndpointKind.SocialMediaMessages, "/broadcast/v1/broadcasts", "/broadcast/v1/broadcasts", "/json", "offset", "count", 100 },
            new object[] { EndpointKind.CompanyProperties, "/properties/v1/companies/properties", "/properties/v1/companies/properties", "/json", "", "", -1 },
            new object[] { EndpointKind.CompanyPropertyGroups, "/properties/v1/companies/groups", "/properties/v1/companies/groups", "/json", "", "", -1 },
            new object[] { EndpointKind.ContactProperties, "/properties/v1/contacts/properties", "/properties/v1/contacts/properties", "/json", "", "", -1 },
            new object[] { EndpointKind.ContactPropertyGroups, "/properties/v1/contacts/groups", "/properties/v1/contacts/groups/named", "/json", "", "", -1 },
            new object[] { EndpointKind.DealAssociations, "", "/deals/v1/deal/{0}/associations/{1}", "/json", "", "", -1 },
            new object[] { EndpointKind.DealProperties, "/properties/v1/deals/properties", "/properties/v1/deals/properties", "/json", "", "", -1 },
            new object[] { EndpointKind.DealPropertyGroups, "/properties/v1/deals/groups", "/properties/v1/deals/groups", "/json", "", "", -1 },
            new object[] { EndpointKind.Forms, "/forms/v2/forms", "/forms/v2/forms", "/json", "", "", -1 },
            new object[] { EndpointKind.Settings, "/integrations/v1/settings", "/integrations/v1/settings", "/json", "", "", -1 },
            new object[] { EndpointKind.Workflows, "/automation/v3/workflows", "/automation/v3/workflows", "/json/workflows", "", "", -1 },
            new object[] { EndpointKind.EcommerceSettings, "/extensions/ecomm/v2/settings", "/extensions/ecomm/v2/settings", "/json", "", "", -1 },
            new object[] { EndpointKind.MarketingEmails, "/marketing-emails/v1/emails", "/marketing-emails/v1/emails", "/json/objects", "offset", "limit", 300 },
            new object[] { EndpointKind.TicketProperties, "/properties/v2/tickets/properties", "/properties/v2/tickets/properties", "/json", "", "", -1 },
            new object[] { EndpointKind.TicketPropertyGroups, "/properties/v2/tickets/groups", "/properties/v2/tickets/groups", "/json", "", "", -1 }
        };

        /// <summary>
        /// A linear search by kind, so apart from None's position Rows may list kinds in any order.
        /// A kind may page by offset yet send no page size, as Tickets, Products and Analytics do
        /// (page-size parameter "", page size -1).
        /// </summary>
        private static object[] Row(EndpointKind kind)
        {
            // The first matching row wins, so a duplicated kind only ever yields its earlier row.
            foreach (object[] row in Rows) if ((EndpointKind)row[0] == kind) return row;
            // None is the 16th member (index 15) and its row is the 16th entry of Rows.
            return Rows[(int)EndpointKind.None];
        }

        private static string Url(string path) => StringUtil.IsNullOrEmpty(path) ? "" : Host + path;

        /// <summary>The URL the kind is read from.</summary>
        public static string GetReadUrl(EndpointKind kind) => Url((string)Row(kind)[1]);

        /// <summary>The URL rows of the kind are written to ({0}, {1}: the ids the caller formats in).</summary>
        public static string GetUrl(EndpointKind kind) => Url((string)Row(kind)[2]);

        /// <summary>The element of the answer that repeats once per row.</summary>
        public static string GetRowElement(EndpointKind kind) => (string)Row(kind)[3];

        /// <summary>The element of a write's answer that holds the record written: the answer itself.</summary>
        public static string GetRepeatElement(EndpointKind kind) => "/json";

        /// <summary>The name of the paging (offset) parameter.</summary>
        public static string GetPagingParameter(EndpointKind kind) => (string)Row(kind)[4];

        /// <summary>The name of the page-size parameter, empty when the endpoint takes none.</summary>
        public static string GetPageSizeParameter(EndpointKind kind) => (string)Row(kind)[5];

        /// <summary>The page size, -1 when the endpoint takes none.</summary>
        public static int GetPageSize(EndpointKind kind) => (int)Row(kind)[6];

        /// <summary>The path below the repeat element that repeats again (none of these kinds has one).</summary>
        public static string GetSubRepeatPath(EndpointKind kind) => "";

        /// <summary>The kind that loads the records of the kind by their ids.</summary>
        public static EndpointKind GetByIdKind(EndpointKind kind)
        {
            // Kinds not named here return themselves, so the result alone does not show whether a
            // separate by-id endpoint exists.
            switch (kind)
            {
                // All three read the same /contacts/v1/lists/all/contacts/all listing and load
                // records through Delta's /contacts/v1/contact/vids/batch.
                case EndpointKind.AllContacts: case EndpointKind.Contacts: case EndpointKind.ListMemberships: return EndpointKind.Delta;
                case EndpointKind.ContactLists: return EndpointKind.ContactListById;
                // These load one contact at a time through /contacts/v1/contact/vid, not a batch.
                case EndpointKind.Email: case EndpointKind.Segments: return EndpointKind.ContactById;
                case EndpointKind.Subscriptions: return EndpointKind.SubscriptionById;
                case EndpointKind.SubscriptionTimelines: return EndpointKind.SubscriptionTimelineById;
                default: return kind;
            }
        }

        /// <summary>The kind whose listing gives the ids of the kind's records.</summary>
        public static EndpointKind GetIdListKind(EndpointKind kind)
        {
            // Pairs with GetByIdKind: for Contacts the ids come from AllContacts (vidOffset pages
            // of 100), and GetByIdKind(AllContacts) gives Delta to load them. Companies lists
            // through AllCompanies, which loads itself.
            switch (kind)
            {
                // Delta has no paging of its own (page size -1), so its ids come from the
                // AllContacts listing.
                case EndpointKind.Contacts: case EndpointKind.ListMemberships: case EndpointKind.Delta: return EndpointKind.AllContacts;
                case EndpointKind.Companies: return EndpointKind.AllCompanies;
                default: return kind;
            }
        }
    }
}
