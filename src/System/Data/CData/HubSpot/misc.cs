/*
 * Declares public delegates and interfaces for row update events, schema and view stores, and a
 * lockable token store, plus an ExceptionKind enum. The two template delegates have no access
 * modifier, so they are internal.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using EvdeFen.Sql;

namespace System.Data.CData.HubSpot{
	public delegate void RowUpdatedEventHandler (Object sender, System.Data.Common.RowUpdatedEventArgs e);
	public delegate void RowUpdatingEventHandler (Object sender, System.Data.Common.RowUpdatingEventArgs e);
	public delegate void SyncTransformEventHandler(Object sender, TransformEventArgs e);
	delegate void TemplateRowUpdatingEventHandler (Object sender, TemplateRowUpdatingEventArgs e);
	delegate void TemplateRowUpdatedEventHandler (Object sender, TemplateRowUpdatedEventArgs e);

	public interface ISchemaDefinition{
		List<String> ListSchemas();
		String GetSchema(String schemaName);
	}

	public interface ITokenStore{
		String ReadToken(String TokenName);
		void WriteToken(String TokenName, String Token);
		/// <summary>
		/// The wait is given in milliseconds as an Int32. ReleaseLock takes only the token name, so
		/// a caller pairs the two calls by name.
		/// </summary>
		void AcquireLock(String TokenName, Int32 MaxWaitMs);
		void ReleaseLock(String TokenName);
	}

	public interface ITokenStoreFactory{
		ITokenStore GetStore(String context);
	}

	public interface IUserDefinedViewsStore{
		List<String> ListViews();
		String GetView(String name);
	}

	/// <summary>
	/// OtherError is 0, so an unset ExceptionKind reads as OtherError.
	/// </summary>
	public enum ExceptionKind{
		OtherError,
		ConfigurationError,
		AuthenticationError,
		SqlSyntaxError,
		NetworkError,
		PermissionsError,
		ApiLimitError,
		CertValidation,

		DynamicsSQL,
	}
}
