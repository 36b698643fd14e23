/*
 * Runs the authentication step for a data source cursor and records nothing of its own beyond the
 * cursor it was given. FI stores the cursor, works out the path and the connection type, and then
 * hands off to authorize. authorize takes the cursor's connector data, fills in defaults and
 * settings for that type, and then chooses one IUa or cursor call based on the cursor's
 * "operation" value. nP passes the returned parameters on and signals the cursor, so it relies on
 * FI having stored currCursor first.
 */
using EvdeFen.Sql;
using static rxo220k.WnC;

namespace rxo220k {
	internal class IUW : IXl, IDy {
		/// <summary>
		/// currCursor is assigned only in FI, so this method must run after FI.
		/// </summary>
		public void nP(IDt authParams) {
			IUl.V(authParams);
			currCursor.ns();
		}

		public string FY() {
			return "";
		}

		private IDn currCursor;

		public void FI(IDn currCursor) {
			this.currCursor = currCursor;
			IDataConnection conn = (IDataConnection)currCursor.nj("connection");

			//Pull the default value from url in the connection
			string new_path = Es(conn.GetConnectionProperty("DataSource"), Es(conn.GetConnectionProperty("URI"), currCursor.nO("URI")));

			// The cursor's ConnectionType is checked before the connection's own property, so a
			// value on the cursor takes precedence.
			JJv serverID = JKa.u(Es(currCursor.nO("ConnectionType"), conn.GetConnectionProperty("ConnectionType")));
			JKa.J(serverID, new_path);
			// A generic URI type is narrowed to a concrete type by inspecting the path together
			// with the connection.
			if (JJv.URI == serverID) {
				serverID = JKa.y(new_path, conn);
			}
			authorize(serverID, conn, currCursor, this);
		}

		/// <summary>
		/// Apply the authentication setup based on the dataset type, this method preps the authorization request passed to the agent for authentication.
		/// </summary>
		private static void authorize(JJv dataset_type, IDataConnection conn, IDn currCursor, IDy this_obj) {
			// Every later step modifies this one connector data object, and the IUa and cursor
			// calls read from it.
			IDt connectorData = currCursor.nL();

			//Apply defaults first.
			Wfy.p(connectorData, conn);
			// Defaults are applied before the type-specific branches, so those branches work on
			// top of them.
			WnC.LX(currCursor.nj(), connectorData, false);

			//Apply the authentication data from the passed in connection.
			if (dataset_type == JJv.KERBEROS) {
				IUa.o(currCursor, connectorData);
			} else if (dataset_type == JJv.GDRIVE) {
				IUa.g(currCursor, connectorData);
			} else if (dataset_type == JJv.REST_WADL) {
				IUa.kp(currCursor, connectorData);
			} else if (dataset_type == JJv.AZURE) {
				IUa.f(currCursor, connectorData);
			} else if (dataset_type == JJv.SPO) {
				IUa.kk(connectorData, currCursor);
			} else if (dataset_type == JJv.REST_SWAGGER) {
				IUa.kW(currCursor, connectorData);
			} else if (dataset_type == JJv.REST) {
				IUa.q(currCursor, connectorData);
			} else if (dataset_type == JJv.FOLDER_REGEX_LABEL_VALUE || dataset_type == JJv.FOLDER_REGEX_LABEL) {
				IUa.ks(connectorData, conn);
			} else if (dataset_type == JJv.FOLDER_REGEX) {
				IUa.kM(connectorData, conn);
			} else if (dataset_type == JJv.SERVICE_ACCOUNT) {
				IUa.sX(currCursor, connectorData, conn);
			} else {

				// Types with no branch of their own load SSO properties only when they are
				// present. SPS is lowered to URI unless its auth type is AUTH_CODE_WEB_OAUTH, so
				// in the second chain it then takes the generic branch.
				if (!mU(conn.GetConnectionProperty("SSOProperties"))) {
					JCC.i(conn, connectorData);

					//IDataConnection SSOProperties could possibly have been modified to change a standard OAuth to a non standard OAuth through the DDL
					JCR datasetAuthType = JCC.M(conn);
					if (dataset_type == JJv.SPS && datasetAuthType != JCR.AUTH_CODE_WEB_OAUTH) {
						dataset_type = JJv.URI;
					}
				}
			}

			// In each branch, "GetOAuthAuthorizationURL" selects the authorization-URL call and
			// any other value selects the token call. Azure also checks separately for
			// "RefreshOAuthAccessToken".
			string op = currCursor.nO("operation");
			bool print_oauth_call = Ep(op, "GetOAuthAuthorizationURL");
			if (JJv.KERBEROS == dataset_type) {
				if (print_oauth_call) {
					IUa.N(currCursor, connectorData);
				} else {
					// For a refresh grant, the stored oauthrefreshtoken is copied into
					// refresh_token before IUa.B reads the data.
					if (!mU(connectorData.nk("grant_type")) && connectorData.nk("grant_type").Equals("REFRESH")) {
						connectorData.CR("refresh_token", connectorData.nk("oauthrefreshtoken"));
						IUa.B(currCursor, connectorData);
					} else {
						IUa.r(currCursor, connectorData);
					}
				}
			} else if (JJv.REST_WADL == dataset_type || JJv.GDRIVE == dataset_type) {
				// REST_WADL and GDRIVE share these two setup steps. p runs first, then u fills in
				// any of authmode, scope and access_type that are still empty.
				p(connectorData);
				u(connectorData);
				if (print_oauth_call) {
					IUa.e(currCursor, connectorData, this_obj);
				} else {
					IUa.t(currCursor, connectorData, this_obj);
				}
			} else if (JJv.AZURE == dataset_type) {
				if (print_oauth_call) {
					IUa.M(currCursor, connectorData, this_obj);
				} else if (Ep(op, "RefreshOAuthAccessToken")) {
					IUa.d(currCursor, connectorData, this_obj);
				} else {
					IUa.l(currCursor, connectorData, this_obj);
				}
			} else if (JJv.SPO == dataset_type) {
				if (print_oauth_call) {
					IUa.J(currCursor, connectorData, this_obj);
				} else {
					IUa.u(currCursor, connectorData, this_obj);
				}
			} else if (JJv.REST_SWAGGER == dataset_type) {
				if (print_oauth_call) {
					IUa.c(currCursor, connectorData, this_obj);
				} else {
					IUa.y(currCursor, connectorData, this_obj);
				}
			} else if (JJv.REST == dataset_type || JJv.FOLDER_REGEX_LABEL_VALUE == dataset_type || JJv.FOLDER_REGEX_LABEL == dataset_type) {
				if (print_oauth_call) {
					IUa.q(currCursor, connectorData, this_obj);
				} else {
					IUa.g(currCursor, connectorData, this_obj);
				}
			} else if (JJv.SPS == dataset_type) {
				if (print_oauth_call) {
					IUa.Z(currCursor, connectorData, this_obj);
				} else {
					IUa.se(currCursor, connectorData, this_obj);
				}
			} else if (JJv.FOLDER_REGEX == dataset_type) {
				if (print_oauth_call) {
					IUa.ss(currCursor, connectorData, this_obj);
				} else {
					IUa.sI(currCursor, connectorData, this_obj);
				}
			} else if (JJv.SERVICE_ACCOUNT == dataset_type) {
				// For a service account, any operation other than "GetOAuthAccessToken" does
				// nothing.
				if (Ep(op, "GetOAuthAccessToken")) {
					IUa.st(currCursor, connectorData, this_obj);
				}
			} else {
				if (print_oauth_call) {
					currCursor.CY(new ItH(), connectorData);

				} else {
					// In the generic path, a REFRESH grant_type is also written to GrantType
					// before the data is passed on with ItG.
					if (!mU(connectorData.nk("grant_type")) && connectorData.nk("grant_type").Equals("REFRESH")) {
						connectorData.CR("GrantType", "REFRESH");
					}
					currCursor.CY(new ItG(), connectorData);
				}
			}
		}

		/// <summary>
		/// Applies the default auth mode, scope and access type when they are not set.
		/// </summary>
		private static void u(IDt connectorData) {
			// Only keys that are empty are filled, so values already set by earlier steps are
			// kept.
			if (mU(connectorData.nk("authmode"))) {
				connectorData.CR("authmode", "WEB");
			}
			if (mU(connectorData.nk("scope"))) {
				connectorData.CR("scope", "https://www.googleapis.com/auth/drive https://www.googleapis.com/auth/devstorage.full_control");
			}
			if (mU(connectorData.nk("access_type"))) {
				connectorData.CR("access_type", "OFFLINE");
			}
		}

		private static void p(IDt connectorData) {
			IUl.i(connectorData);
		}
	}
}
