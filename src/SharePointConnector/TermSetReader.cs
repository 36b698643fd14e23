/*
 * Queries a site's SharePoint taxonomy SOAP service for term sets, or for the child terms of one
 * term, and writes each returned term element as an output row. Execute builds the service URL and
 * picks the GetTermSets or GetChildTermsInTerm envelope depending on whether a term id is given.
 * It posts the envelope with the cookie and the SOAP content type, then parses the reply. The
 * result text inside the SOAP response is parsed a second time, and taxonomy_parseTermSets turns
 * each selected element's properties into output columns.
 */
namespace SharePointConnector {
   using EvdeFen.Sql;
   
   
   
   internal class TermSetReader : ICommand {
      
      /// <summary>
      /// Term-store mode is chosen when AttributeMatcher.DT is true for termid; Execute asks this
      /// twice, once for the request and once for parsing, reading the same input both times.
      /// </summary>
      private bool isTermStore(ConnectionContext command) {
         
   string terms = command.zH("termid");
         
            return AttributeMatcher.DT(terms);
         
   }
      
      /// <summary>
      /// Builds the GetTermSets envelope. Each id, timestamp and version that has a value is
      /// wrapped in its own inner list elements and passed through AttributeMatcher.Dh before being
      /// appended, while the lcid goes in as given. When AttributeMatcher.DT is true for a value,
      /// its outer element stays empty; for example, no sspId gives
      /// &lt;sharedServiceIds&gt;&lt;/sharedServiceIds&gt;.
      /// </summary>
      private string taxonomy_getTermSetsSoapBody(
         string sspId, 
         string termSetId, 
         string lcid, 
         string clientTimeStamps, 
         string clientVersions) {
         TextBuffer strBuilder = new TextBuffer();
         strBuilder.jFF("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
         strBuilder.jFF("<soap12:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">");
         strBuilder.jFF("<soap12:Body>");
         strBuilder.jFF("<GetTermSets xmlns=\"http://schemas.microsoft.com/sharepoint/taxonomy/soap/\">");
         strBuilder.jFF("<sharedServiceIds>");
         if ((AttributeMatcher.DT(sspId) == false)) {
            // A term store id X becomes the sspIds and sspId elements around X, placed inside
            // sharedServiceIds.
            strBuilder.jFF(AttributeMatcher.Dh(("<sspIds><sspId>" 
                            + (sspId + "</sspId></sspIds>"))));
         }
         strBuilder.jFF("</sharedServiceIds>");
         strBuilder.jFF("<termSetIds>");
         if ((AttributeMatcher.DT(termSetId) == false)) {
            strBuilder.jFF(AttributeMatcher.Dh(("<termSetIds><termSetId>" 
                            + (termSetId + "</termSetId></termSetIds>"))));
         }
         strBuilder.jFF("</termSetIds>");
         strBuilder.jFF("<lcid>");
         if ((AttributeMatcher.DT(lcid) == false)) {
            strBuilder.jFF(lcid);
         }
         strBuilder.jFF("</lcid>");
         strBuilder.jFF("<clientTimeStamps>");
         if ((AttributeMatcher.DT(clientTimeStamps) == false)) {
            strBuilder.jFF(AttributeMatcher.Dh(("<dateTimes><dateTime>" 
                            + (clientTimeStamps + "</dateTime></dateTimes>"))));
         }
         strBuilder.jFF("</clientTimeStamps>");
         strBuilder.jFF("<clientVersions>");
         if ((AttributeMatcher.DT(clientVersions) == false)) {
            strBuilder.jFF(AttributeMatcher.Dh(("<versions><version>" 
                            + (clientVersions + "</version></versions>"))));
         }
         strBuilder.jFF("</clientVersions>");
         strBuilder.jFF("</GetTermSets></soap12:Body></soap12:Envelope>");
         return strBuilder.ToString();
      }
      
      /// <summary>
      /// Builds the GetChildTermsInTerm envelope; unlike the term-set envelope, each value is
      /// placed directly between its tags, with no inner wrapping and no Dh step.
      /// </summary>
      private string taxonomy_getTermsSoapBody(
         string sspId, 
         string termSetId, 
         string lcid, 
         string termId) {
         TextBuffer strBuilder = new TextBuffer();
         strBuilder.jFF("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
         strBuilder.jFF("<soap12:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">");
         strBuilder.jFF("<soap12:Body>");
         strBuilder.jFF("<GetChildTermsInTerm xmlns=\"http://schemas.microsoft.com/sharepoint/taxonomy/soap/\">");
         strBuilder.jFF("<sspId>");
         if ((AttributeMatcher.DT(sspId) == false)) {
            strBuilder.jFF(sspId);
         }
         strBuilder.jFF("</sspId>");
         strBuilder.jFF("<termSetId>");
         if ((AttributeMatcher.DT(termSetId) == false)) {
            strBuilder.jFF(termSetId);
         }
         strBuilder.jFF("</termSetId>");
         strBuilder.jFF("<lcid>");
         if ((AttributeMatcher.DT(lcid) == false)) {
            strBuilder.jFF(lcid);
         }
         strBuilder.jFF("</lcid>");
         strBuilder.jFF("<termId>");
         if ((AttributeMatcher.DT(termId) == false)) {
            strBuilder.jFF(termId);
         }
         strBuilder.jFF("</termId>");
         strBuilder.jFF("</GetChildTermsInTerm></soap12:Body></soap12:Envelope>");
         return strBuilder.ToString();
      }
      
      private void taxonomy_parseTermSets(ConnectionContext command, MessageList rows) {
         // Each row is a PropertyDictionary whose properties are written one by one to the current
         // output with cO.
         for (int i = 0; (i < rows.o()); i = (i + 1)) {
            PropertyDictionary properties = ((PropertyDictionary)(rows.T(i)));
            IDataValueProvider propertyNames = properties.K();
            while (propertyNames.HasValue()) {
               object oPropName = propertyNames.GetValue();
               string propName = oPropName.ToString();
               object value = properties.G(oPropName);
               // This chain maps properties to fixed output names, and a property that reaches the
               // final branch is written under its own name.
               if (StringHelper.o(propName, "")) {
                  command.cO("id", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("description", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("nameinrequestedlang", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("isopen", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("istaggingavailable", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("deprecated", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("internalid", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("termsetcontact", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("wssidlist", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("containerdesc", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("singletermlabeldesc", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("isdefaultlabel", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("termlabelvalue", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("belongsto", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("nameinrequestedlang", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("istaggingavailable", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("termsetid", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("pertainingtoterm", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("termpath", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("termpathoftermwithids", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("childterms", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("haschildterms", value.ToString());
               }
               else if (StringHelper.o(propName, "")) {
                  command.cO("termsetid", value.ToString());
               }
               else {
                  command.cO(propName, value.ToString());
               }
            }
            // A row is ended with RF only when properties.D() is above zero; otherwise RF is
            // skipped for that element.
            if ((0 < properties.D())) {
               command.RF();
            }
         }
      }
      
      public string GetDescription() {
         return "";
      }
      
      public void Execute(ConnectionContext command) {
         ActionHelper.h("siteurl", command);
         string siteURL = command.zH("siteurl");
         // A trailing slash is added if missing before the service path, so ".../sites/a" and
         // ".../sites/a/" both lead to ".../sites/a/_vti_bin/taxonomyclientservice.asmx".
         if ((siteURL.EndsWith("/") == false)) {
            siteURL = (siteURL + "/");
         }
         siteURL = (siteURL 
                     + "_vti_bin/taxonomyclientservice.asmx");
         string termSetId = command.zH("termSetId");
         string termStoreId = command.zH("termStoreId");
         string lcid = ActionHelper.f("lcid", command, "1033");
         string dateTime = ActionHelper.f("dateTime", command, "1900-01-01T00:00:00");
         string version = ActionHelper.f("version", command, "1");
         string termid = command.zH("termid");
         string cookie = command.zH("cookies");
         HttpRequest http = new HttpRequest(command.RI(), DataTypeConverter.oL(command));
         http.mi(siteURL);
         if ((AttributeMatcher.DT(cookie) == false)) {
            // The cookie input is split at its first "=": "name=abc=def" gives the name "name" and
            // the value "abc=def", which are passed to http.L.
            string name = StringHelper.f(cookie, 0, cookie.IndexOf("="));
            string val = StringHelper.f(cookie, (cookie.IndexOf("=") + 1));
            http.L(name, val);
         }
         http.Kp("application/soap+xml");
         HttpCall headReq = new HttpCall(http);
         HttpResponseReader contReq = new HttpResponseReader();
         // Both requests go to the same endpoint and differ only in the body, which is attached to
         // headReq before the POST.
         if (this.isTermStore(command)) {
            headReq.n(this.taxonomy_getTermSetsSoapBody(termStoreId, termSetId, 
                     lcid, dateTime, version));
         }
         else {
            headReq.n(this.taxonomy_getTermsSoapBody(termStoreId, termSetId, 
                     lcid, termid));
         }
         string soap = null;
         try {
            // Any exception from the POST is rethrown as a ProviderException.
            soap = contReq.D(headReq, "POST");
         }
         catch (System.Exception ex) {
            if ((AttributeMatcher.DT(soap) == false)) {
               throw new ProviderException(soap);
            }
            throw new ProviderException(ex);
         }
         // A reply for which AttributeMatcher.DT is true produces no rows and no error.
         if (AttributeMatcher.DT(soap)) {
            return;
         }
         LjZ xpr = new LjZ(command, soap);
         if (this.isTermStore(command)) {
            // In term-store mode, both the term-set result and the server timestamp XML are taken
            // from the response, each as a string that is parsed again on its own.
            string getTermSetsResult = AttributeMatcher.DJ(xpr.K("/soap:Envelope/soap:Body/GetTermSetsResponse/GetTermSetsResult"));
            string getTimeStampResult = AttributeMatcher.DJ(xpr.K("/soap:Envelope/soap:Body/GetTermSetsResponse/serverTermSetTimeStampXml"));
            if ((AttributeMatcher.DT(getTermSetsResult) 
                        == false)) {
               xpr = new LjZ(command, getTermSetsResult);
               // DefaultOutputAll=true is set on each inner parser before rows are selected. Term
               // sets come from /Container/TermStore/T and timestamps from /Container/Node, and
               // both sets of rows go through taxonomy_parseTermSets into the same output.
               xpr.o("DefaultOutputAll=true");
               MessageList rows = xpr.f("/Container/TermStore/T");
               this.taxonomy_parseTermSets(command, rows);
            }
            if ((AttributeMatcher.DT(getTimeStampResult) 
                        == false)) {
               xpr = new LjZ(command, getTimeStampResult);
               xpr.o("DefaultOutputAll=true");
               MessageList rows = xpr.f("/Container/Node");
               this.taxonomy_parseTermSets(command, rows);
            }
         }
         else {
            // For child terms, only the GetChildTermsInTerm result is read, and its rows are the
            // /TermStore/T elements, without the Container level used for term sets.
            string getTermsResult = AttributeMatcher.DJ(xpr.K("/soap:Envelope/soap:Body/GetChildTermsInTermResponse/GetChildTermsInTermResult"));
            if ((AttributeMatcher.DT(getTermsResult) == false)) {
               xpr = new LjZ(command, getTermsResult);
               xpr.o("DefaultOutputAll=true");
               MessageList rows = xpr.f("/TermStore/T");
               this.taxonomy_parseTermSets(command, rows);
            }
         }
      }
   }
}
