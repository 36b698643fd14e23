using System;
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class RestRequestHandler : RequestExecutor
  {
    private bool usePageProvider = true;

      public override ResponseDialect CreateDialect()
    {
        return !AttributeMatcher.DT(this.k.zH("defaultcontenttype")) && !AttributeMatcher.DT(this.k.zH("")) ? this.CreateDialectFor(this.k.zH("defaultcontenttype")) : base.CreateDialect();
    }

    public override void OnHeaderReceived(string name, string value)
    {
        try
        {
          if (AttributeMatcher.gh(name, "content-type"))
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
        if (this.k == null || this.k.zR("PAGEPROVIDER") == null || AttributeMatcher.gS(this.k.zH("disablePageProvider"), false))
          this.usePageProvider = false;
        if (AttributeMatcher.Ia(contentType, "xml", true))
        {
          WriterAdapter xmlDialect = new WriterAdapter(this.k);
          this.RegisterNextPagePath(xmlDialect, "/ListBucketResult/NextContinuationToken");
          xmlDialect.Output.q('_');
          xmlDialect.WriteRecords();
          xmlDialect.RegisterObserver(this);
          return xmlDialect;
        }
        RecordSetDialect jsonDialect = new RecordSetDialect(this.k);
        this.RegisterNextPagePath(jsonDialect, "/json/next_url");
        jsonDialect.WriteRecords();
        return jsonDialect;
    }

      private void RegisterNextPagePath(ResponseDialect dialect, string path)
    {
        if (this.usePageProvider)
        {
          if (dialect is WriterAdapter)
            ((WriterAdapter) dialect).Output.v(path);
          else if (dialect is RecordSetDialect)
            ((RecordSetDialect) dialect).recordWriter.b(path);
        }
        else
          dialect.elementMap.J(path, "rows@next");
    }

      public override void ApplyAuthorization()
    {
        if (!AttributeMatcher.DT(this.k.zH("token")))
          this.settings.s("Bearer " + this.k.zH("token"));
        else if (!AttributeMatcher.DT(this.k.zH("AccessKey")) && !AttributeMatcher.DT(this.k.zH("SecretKey")) && !AttributeMatcher.DT(this.k.zH("Region")))
          RegionEndpointResolver.SignRequest(this.settings, this.settings.To(), this.k.zH("AccessKey"), this.k.zH("SecretKey"), this.k.zH("Region"));
        else
          throw ValidationErrorFactory.CreateError("500", "Access Token is null.", Array.Empty<object>());
        if (AttributeMatcher.DT(this.k.zH("ibm-service-instance-id")))
          return;
        this.settings.K("ibm-service-instance-id", this.k.zH("ibm-service-instance-id"));
    }

      public override void ApplyContentType()
    {
        if (AttributeMatcher.gS(this.k.zH("isJobs"), false))
          this.settings.Kp("application/json");
        else
          this.settings.Kp("application/xml");
    }

      public override void ThrowIfError(Exception error)
    {
        if (this.transport.Z() == 404)
          throw new ItemNotFoundException("The resource you tried to select was not found");
        if (error == null || AttributeMatcher.fy(error).Contains("Interrupted"))
          return;
        base.ThrowIfError(error);
    }
  }
}
