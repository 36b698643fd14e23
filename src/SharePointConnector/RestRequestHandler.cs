/*
 * Specializes RequestExecutor for these APIs. It chooses an XML or JSON response dialect, wires up
 * next-page handling, adds bearer or key-signed authorization, and turns a 404 into
 * ItemNotFoundException. The dialect first comes from the defaultcontenttype input and is rebuilt
 * when a content-type response header arrives.
 */
using System;
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class RestRequestHandler : RequestExecutor
  {
    /// <summary>
    /// Cleared by CreateDialectFor and never set back to true for this instance.
    /// </summary>
    private bool usePageProvider = true;

      public override ResponseDialect CreateDialect()
    {
        // An empty defaultcontenttype makes the base class's dialect be used.
        return !AttributeMatcher.IsNullOrEmpty(this.context.GetInput("defaultcontenttype")) && !AttributeMatcher.IsNullOrEmpty(this.context.GetInput("")) ? this.CreateDialectFor(this.context.GetInput("defaultcontenttype")) : base.CreateDialect();
    }

    public override void OnHeaderReceived(string name, string value)
    {
        try
        {
          // A ParseException while rebuilding the dialect is stored in lastError rather than
          // thrown, and the base handler still runs.
          if (AttributeMatcher.EqualsIgnoreCase(name, "content-type"))
            this.dialect = this.CreateDialectFor(value);
        }
        catch (ParseException ex)
        {
          this.lastError = ex;
        }
        base.OnHeaderReceived(name, value);
    }

      private ResponseDialect CreateDialectFor(string contentType)
    {
        // Page-provider mode is turned off when there is no context, no PAGEPROVIDER object, or
        // disablePageProvider is true.
        if (this.context == null || this.context.GetObject("PAGEPROVIDER") == null || AttributeMatcher.ToBoolean(this.context.GetInput("disablePageProvider"), false))
          this.usePageProvider = false;
        // XML content gets the writer dialect keyed on the continuation token; anything else gets
        // the JSON dialect keyed on /json/next_url.
        if (AttributeMatcher.Ia(contentType, "xml", true))
        {
          WriterAdapter xmlDialect = new WriterAdapter(this.context);
          this.RegisterNextPagePath(xmlDialect, "/ListBucketResult/NextContinuationToken");
          xmlDialect.Output.WriteChar('_');
          xmlDialect.WriteRecords();
          xmlDialect.RegisterObserver(this);
          return xmlDialect;
        }
        RecordSetDialect jsonDialect = new RecordSetDialect(this.context);
        this.RegisterNextPagePath(jsonDialect, "/json/next_url");
        jsonDialect.WriteRecords();
        return jsonDialect;
    }

      private void RegisterNextPagePath(ResponseDialect dialect, string path)
    {
        // With a page provider, the path goes to the dialect's writer. Without one, the value at
        // that path is mapped to the rows@next column, which ListResourceInstancesAction reads
        // back to fetch the next page.
        if (this.usePageProvider)
        {
          if (dialect is WriterAdapter)
            ((WriterAdapter) dialect).Output.SetRootPath(path);
          else if (dialect is RecordSetDialect)
            ((RecordSetDialect) dialect).recordWriter.SetTargetPath(path);
        }
        else
          dialect.elementMap.J(path, "rows@next");
    }

      public override void ApplyAuthorization()
    {
        // A token input wins over key signing. Signing needs AccessKey, SecretKey and Region all
        // set; with neither, an error is thrown.
        if (!AttributeMatcher.IsNullOrEmpty(this.context.GetInput("token")))
          this.settings.s("Bearer " + this.context.GetInput("token"));
        else if (!AttributeMatcher.IsNullOrEmpty(this.context.GetInput("AccessKey")) && !AttributeMatcher.IsNullOrEmpty(this.context.GetInput("SecretKey")) && !AttributeMatcher.IsNullOrEmpty(this.context.GetInput("Region")))
          RegionEndpointResolver.SignRequest(this.settings, this.settings.GetUrl(), this.context.GetInput("AccessKey"), this.context.GetInput("SecretKey"), this.context.GetInput("Region"));
        else
          throw ValidationErrorFactory.CreateError("500", "Access Token is null.", Array.Empty<object>());
        if (AttributeMatcher.IsNullOrEmpty(this.context.GetInput("ibm-service-instance-id")))
          return;
        this.settings.AddHeader("ibm-service-instance-id", this.context.GetInput("ibm-service-instance-id"));
    }

      public override void ApplyContentType()
    {
        // isJobs, false when absent, switches the request content type from XML to JSON.
        if (AttributeMatcher.ToBoolean(this.context.GetInput("isJobs"), false))
          this.settings.SetContentType("application/json");
        else
          this.settings.SetContentType("application/xml");
    }

      public override void ThrowIfError(Exception error)
    {
        // The 404 check comes before the null check, so it throws even when error is null. Errors
        // whose message contains Interrupted are dropped.
        if (this.transport.Z() == 404)
          throw new ItemNotFoundException("The resource you tried to select was not found");
        if (error == null || AttributeMatcher.GetMessage(error).Contains("Interrupted"))
          return;
        base.ThrowIfError(error);
    }
  }
}
