using System;

namespace rxo220k
{
	/// <summary>
    /// This class handle information getting related to worksheet
    /// </summary>
	internal class IXP : IXQ, IXl, IDy
    {
		/// <summary>
		/// client schedule caller
		/// </summary>
		public String FY()
		{
			return "";
		}
        /// <summary>
		/// client schedule caller
		/// </summary>		
        public void FI(IDn data)
        {
            this.ExecuteSubmitData = data;
			IDt p = aCz.i();
			Initialize(p);

            // Only the header row is needed.
            p.CR("HeaderOnly", "true");
            p.CR("limit", "1");

            IXl oStart = this.QueryExecuter.GetType().Fj();
            ((aHU)this.ExecuteSubmitData).XI(oStart, p, (IDy)this);

            // Store the catalog and schema names in the submit data.
            this.ExecuteSubmitData.CO("BaseCatalogName", Connection.GetCatalogName());
            this.ExecuteSubmitData.CO("BaseSchemaName", Connection.GetSchemaName());
        }

		
		/// <summary>
		/// Receives the response
		/// </summary>
		/// <param name="response">response data</param>
        public void nP(IDt response)
        {
			// Each response is committed as its own output row.
			ExecuteSubmitData.ns();
         }
    }
}
