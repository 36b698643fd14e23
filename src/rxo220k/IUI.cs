using EvdeFen.Sql;
using System;
using static rxo220k.WnC;

namespace rxo220k {
	/// <summary>
	/// Helpers that resolve local paths, wildcard expressions and remote URIs of a data source.
	/// </summary>
	internal class IUI {

		/// <summary>
		/// Expands a local path or wildcard expression into the matching file paths.  Returns null for an empty path or a path that
		/// has to be resolved through a connector.
		/// </summary>
		public static string[] N(string uriStr, IDt connectorData, bool forceNoSplit, char delim) {
			string[] splitURIs = null;
			if (mU(uriStr)) {
				return splitURIs;
			}
			if (uriStr.StartsWith("http://") || uriStr.StartsWith("https://")) {
				return new string[] { uriStr };
			}
			string[] support_ext = CH(Es(connectorData.nk("IncludeFiles"), "").ToLower(), ",");
			char c1 = uriStr.IndexOf('/', 1) > 0 ? '/' : '\\';
			if (forceNoSplit) {
				bool found = false;

				foreach (string str1 in support_ext) {
					if (uriStr.EndsWith("." + str1.ToLower())) {
						found = true;
						break;
					}
				}
				if (!found) {
					throw new WSG("Only a single file may be specified at this time.");
				}
				splitURIs = new string[] { uriStr };

			} else if (!o(uriStr)) {
				//Check for wildcard expressions that require listing of all files in a folder location and then filtering based on wildcard match.
				if (uriStr.StartsWith("file://")) {
					uriStr = WnC.o(uriStr);
				}

				int wildcard_pos = uriStr.IndexOf(delim);
				int last_sep_pos = uriStr.LastIndexOf(c1);
				int file_ext_pos = uriStr.LastIndexOf('.');
				bool has_file_ext = file_ext_pos < last_sep_pos;
				bool has_file_wildcard = false;
				bool has_file_name_wildcard = false;
				if (wildcard_pos > 0) {
					if (has_file_ext || wildcard_pos < last_sep_pos) {
						has_file_name_wildcard = true;
					}

					//Check for wildcard name filter with an extension after, i.e. C:/temp/comp*any.csv  we can't just strip off the last bit after the last file separator
					if (!has_file_ext && uriStr.LastIndexOf(delim) > last_sep_pos) {
						has_file_wildcard = true;
					}
				}

				//Use basic file/directory operations, we don't need main library calls for local file system.
				if (has_file_ext || has_file_name_wildcard || has_file_wildcard) {
					string folder_path = uriStr;
					string file_name_filter = "*";
					if (!has_file_ext && file_ext_pos > last_sep_pos) {
						file_name_filter = JIt.K(uriStr, last_sep_pos + 1);
						if (has_file_name_wildcard) {
							folder_path = JIt.o(folder_path, 0, last_sep_pos);
						}
					}

					string[] splitNames = new string[] { };
					if (has_file_name_wildcard) {
						folder_path = JIt.o(folder_path, 0, wildcard_pos);
						int sub_wildcard_pos = folder_path.LastIndexOf(c1);
						folder_path = JIt.o(folder_path, 0, sub_wildcard_pos);
						if (!file_name_filter.Equals(delim.ToString())) {
							splitNames = iu(JIt.o(uriStr, sub_wildcard_pos + 1, last_sep_pos), true, c1);
						} else {
							splitNames = iu(JIt.K(uriStr, sub_wildcard_pos + 1), true, c1);
						}
					} else if (!has_file_ext && file_name_filter.IndexOf(delim) >= 0) {
						folder_path = YJ(uriStr);
					}

					JIa<string> uris = new JIa<string>();
					N(folder_path, file_name_filter, support_ext, splitNames, 0, delim, uris);
					splitURIs = uris.N(typeof(string));
				} else {
					splitURIs = new string[] { uriStr };
				}
			}
			return splitURIs;
		}

		protected internal static void N(string curr_folder, string file_name_filter, string[] allowed_file_types, string[] subfolder_regex, int splitName_pos, char delim, JIa<string> uris) {
			try {
				if (splitName_pos < subfolder_regex.Length) {
					foreach (string subFolder in WnC.t(curr_folder, subfolder_regex[splitName_pos])) {
						N(subFolder, file_name_filter, allowed_file_types, subfolder_regex, splitName_pos + 1, delim, uris);
					}
				} else {
					//Reset the file_name_filter to *, can only filter the last portion of the path.
					if (file_name_filter.Equals(delim.ToString()) || file_name_filter.IndexOf(delim) < 0) {
						file_name_filter = "*";
						for (int i = 0; i < allowed_file_types.Length; i++) {
							allowed_file_types[i] = allowed_file_types[i].Trim().ToLower();
						}
					}
					foreach (string file_path in WnC.u(curr_folder, file_name_filter)) {
						if (allowed_file_types == null || allowed_file_types.Length == 0) {
							uris.Add(iQ(file_path, "\\", "/"));
						} else {
							for (int j = 0; j < allowed_file_types.Length; j++) {
								if (file_path.ToLower().EndsWith(allowed_file_types[j])) {
									uris.Add(iQ(file_path, "\\", "/"));
								}
							}
						}
					}
				}

			} catch (Exception e) {
				throw new WSG(e);
			}
		}
		/// <summary>
		/// Returns the path without its protocol part.
		/// </summary>
		public static string J(string path) {
			String protoStr = N(path);
			return JIt.K(path, protoStr.Length);
		}

		/// <summary>
		/// Returns the proto string from the uri,  i.e.  ftp://, or s3:// or an empty string if it is a local path.
		/// </summary>
		public static string N(string path) {
			string proto = null;

			path = path.ToLower();
			if (path.StartsWith("sp://https://") || path.StartsWith("sp://http://")) {
				WSE reg = new WSE("([a-zA-Z]+:\\/\\/[a-zA-Z]+:\\/\\/(?:[^\\/])+)(\\/.*){0,1}");
				if (reg.y(path) && reg.u(path).f(1) != null) {
					proto = reg.u(path).f(1) + "/";
				}
			} else if (path.StartsWith("ftp://") || path.StartsWith("ftps://") || path.StartsWith("sftp://") || path.StartsWith("webhdfs://") || path.StartsWith("webhdfss://")) {
				WSE reg = new WSE("([a-z]+:\\/\\/(?:[^\\/])+:[0-9]+)(\\/.*){0,1}");
				if (reg.y(path) && reg.u(path).f(1) != null) {
					proto = reg.u(path).f(1) + "/";
				} else {
					reg = new WSE("([a-z]+:\\/\\/(?:[^\\/])+)(\\/.*){0,1}");
					if (reg.y(path) && reg.u(path).f(1) != null) {
						proto = reg.u(path).f(1) + "/";
					}
				}

			} else if (path.StartsWith("adl://")) {
				WSE reg = new WSE("adl:\\/\\/[a-zA-Z0-9]+\\.azuredatalakestore.net@");
				proto = reg.u(path).V() ? reg.u(path).f(0) : "adl://";
			} else if (path.StartsWith("abfs")) {
				//Test for account name abfs[s]://container_name@account_name.dfs.core.windows.net/foldername/filename.csv
				WSE reg = new WSE("(abfs[s]{0,1}:\\/\\/[a-z0-9-]+@[a-z0-9]+\\.dfs\\.core\\.windows\\.net)(\\/.*){0,1}");
				WSE reg2 = new WSE("(abfs[s]{0,1}:\\/\\/[a-z0-9-]+)(\\/.*){0,1}");
				if (reg.y(path)) {
					proto = reg.u(path).f(1) + "/";
				} else if (reg2.y(path)) {
					proto = reg2.u(path).f(1) + "/";
				}
			} else {
				bool found = false;
				string[] proto_list = new string[] { "s3://", "wasabi://", "os://", "gs://", "ibmobjectstorage://" };
				foreach (string pro in proto_list) {
					if (path.StartsWith(pro)) {
						int instance_start = pro.Length;
						int root_end = JIt.K(path, instance_start).IndexOf("/");
						if (root_end != -1) {
							proto = JIt.o(path, 0, instance_start + root_end) + "/";
						} else {
							proto = path + "/";
						}
						found = true;
						break;
					}
				}
				//If the protocol was not found and this is a URI then do some generic matching, check for pro://, or ftp://
				if (!found) {
					//case for pro://
					WSE reg = new WSE("(^[a-z0-9]+:\\/\\/).*");
					if (reg.y(path)) {
						proto = reg.u(path).f(1);
					}
				}
			}

			return Es(proto, "");
		}

		/// <summary>
		/// Test to determine if the path has to be resolved through a connector instead of the local file system.
		/// </summary>
		/// <param name="path">path to a file / folder / wildcard expression.</param>
		public static bool o(string path) {

			if (mU(path)) {
				return false;
			}

			JJv ct = JKa.y(path, null);

			return ct != JJv.FILE_BINARY && ct != JJv.URI && ct != JJv.SCP;

		}


		public static void J(IDn agent, IDt connectorData, IDataConnection conn) {
			f(JJv.URI, agent, connectorData, conn);
		}
		/// <summary>
		/// Fills the connector data from the connection properties and resolves the URI of the data source.
		/// </summary>
		public static void f(JJv ctype, IDn agent, IDt connectorData, IDataConnection conn) {

			Wfy.p(connectorData, conn);

			string new_path = c(conn, connectorData);
			if (new_path.StartsWith("file://")) {
				new_path = new_path.Replace("file://", "");
			}

			if (!JKl.N().i(new_path, conn) && new_path.IndexOf('*') < 0 &&
				!Yp(new_path) && !p(new_path) && !new_path.StartsWith("{")) {
				//Validate the path to make sure the file or folder exists.
				try {

					WnC.u(new_path, WnC.J(new_path));
				} catch (Exception) {
					throw new IDH("Connection", "The specified data source is not valid, please make sure the file or folder exists.");
				}
			}

			connectorData.CR("URI", new_path);
			CompatRoutines(conn, connectorData, "user");
			CompatRoutines(conn, connectorData, "password");

			CompatRoutines(conn, connectorData, "StorageBaseURL");
			if (mU(connectorData.nk("StorageBaseURL")) && !mU(conn.GetConnectionProperty("url"))) {
				connectorData.CR("StorageBaseURL", conn.GetConnectionProperty("url"));
			}
			CompatRoutines(conn, connectorData, "IncludeFiles");
			CompatRoutines(conn, connectorData, "ExcludeFiles");
			CompatRoutines(conn, connectorData, "IncludeSubdirectories");

			CompatRoutines(conn, connectorData, "DirectoryRetrievalDepth");
			CompatRoutines(conn, connectorData, "OverrideCharset");
			CompatRoutines(conn, connectorData, "kerberostoken");
			CompatRoutines(conn, connectorData, "QuoteCharacter");
			CompatRoutines(conn, connectorData, "QuoteEscapeCharacter");

			if (mU(connectorData.nk(IGe.N(124719)))) {
				string authScheme = conn.GetConnectionProperty("authscheme");
				if (!mU(authScheme)) {
					if (authScheme.ToUpper().Equals("KERBEROSDELEGATION")) {
						authScheme = "PROPRIETARY";
					}

					connectorData.CR("authscheme", authScheme);
				}
			}


			IUa.p(connectorData, conn);

			new_path = localize_value(new_path, ctype, connectorData, conn, agent);
			connectorData.CR("URI", new_path);


		}

		/// <summary>
		/// Applies the settings that belong to the dataset type to the connector data and returns the resulting URI.
		/// </summary>
		private static string localize_value(string path, JJv dataset_type, IDt connectorData, IDataConnection conn, IDn agent) {

			if (JJv.URI == dataset_type) {
				dataset_type = JKa.y(path, conn);
			}

			if (dataset_type == JJv.KERBEROS) {
				IUa.x(connectorData, conn);
			} else if (dataset_type == JJv.AZURE) {
				IUa.i(connectorData, conn);
			} else if (dataset_type == JJv.GDRIVE) {
				IUa.J(connectorData, conn);
			} else if (dataset_type == JJv.SPO) {
				if (mU(connectorData.nk("StorageBaseURL")) && !mU(conn.GetConnectionProperty("SharepointUrl"))) {
					connectorData.CR("StorageBaseURL", conn.GetConnectionProperty("SharepointUrl"));
				}
			} else if (dataset_type == JJv.FILE_REGEX) {
				if (mU(connectorData.nk("StorageBaseURL")) && !mU(conn.GetConnectionProperty("SharepointUrl"))) {
					connectorData.CR("StorageBaseURL", conn.GetConnectionProperty("SharepointUrl"));
				}
				if (mU(connectorData.nk("sharepointedition")) && !mU(conn.GetConnectionProperty("sharepointedition"))) {
					connectorData.CR("sharepointedition", conn.GetConnectionProperty("sharepointedition"));
				}
				if (mU(connectorData.nk("StorageBaseURL")) || mU(connectorData.nk("user")) || mU(connectorData.nk("password"))) {
					throw new IDH("500", "StorageBaseURL, User and Password are required to connect to Sharepoint SOAP service.");
				}
				if (path.EndsWith("://")) {
					path = "sp://Documents/";
				}

				connectorData.CR("URI", path);
				if (Ep(connectorData.nk(IGe.N(120570)), "OKTA") ||
					Ep(connectorData.nk(IGe.N(120570)), "ADFS") || Ep(connectorData.nk(IGe.N(120570)), "OneLogin") || Ep(connectorData.nk(IGe.N(120570)), "PingFederate")) {
					if (!mU(conn.GetConnectionProperty("SSOProperties"))) {
						JCC.i(conn, connectorData);
					}

					connectorData.CR("SiteURL", connectorData.nk("StorageBaseURL"));
					connectorData.CR("UseSSO", "true");
					connectorData.CR("Edition", "SharepointOnline");
					connectorData.CR("SSODomain", Es(connectorData.nk("SSODomain"), connectorData.nk("Domain")));
					Iot.B(agent, connectorData, (WEK)conn);
				}
			} else if (dataset_type == JJv.SPS) {
				IUa.M(connectorData, conn);
			} else if (JJv.WEB_API == dataset_type || JJv.WEB_API_SWAGGER == dataset_type || JJv.WEB_API_RAML == dataset_type) {
				IUa.i(agent, connectorData, conn, dataset_type);
			} else if (dataset_type == JJv.FOLDER_REGEX) {
				IUa.kM(connectorData, conn);
			} else if (dataset_type == JJv.FOLDER_REGEX_LABEL || dataset_type == JJv.FOLDER_REGEX_LABEL_VALUE) {
				IUa.ks(connectorData, conn);
			} else if (dataset_type == JJv.REST) {
				IUa.q(agent, connectorData);
			} else if (dataset_type == JJv.REST_SWAGGER) {
				IUa.kW(agent, connectorData);
			} else if (dataset_type == JJv.REST_WADL) {
				IUa.kp(agent, connectorData);
			} else if (dataset_type == JJv.S3 || dataset_type == JJv.WAS) {
				connectorData.CR("AccessKey", WnC.Es(conn.GetConnectionProperty("AWSAccessKey"), conn.GetConnectionProperty("AccessKey")));
				connectorData.CR("SecretKey", WnC.Es(conn.GetConnectionProperty("AWSSecretKey"), conn.GetConnectionProperty("SecretKey")));
			}


			if (JJv.URI != dataset_type && JJv.SCP != dataset_type && JJv.WAS != dataset_type && JJv.S3 != dataset_type) {
				N(agent, connectorData, dataset_type);
			}


			return connectorData.nk("URI");
		}


		private static void CompatRoutines(IDataConnection conn, IDt connectorData, string name) {
			string prop = conn.GetConnectionProperty(name);
			if (mU(connectorData.nk(name)) && !mU(prop)) {
				connectorData.CR(name, prop);
			}
		}


		public static string[] u(string path, IDn agent, IDt connectorData, bool forceNoSplit) {
			return i(path, agent, connectorData, forceNoSplit, '*');
		}

		public static string[] i(string path, IDn agent, IDt connectorData, bool forceNoSplit, char regcursorch) {
			string[] foundURIs = N(path, connectorData, forceNoSplit, regcursorch);
			if (null != foundURIs || mU(path)) {
				return foundURIs;
			}
			string support_ext = Es(connectorData.nk("IncludeFiles"), "").ToLower();

			JIa<string> uris = new JIa<string>();

			JKI stream_agent = new JKI(agent, connectorData, path);
			JJQ direxec = JKl.N().N(stream_agent);
			try {
				string folder_path = stream_agent.N();
				bool has_file_name_wildcard = folder_path.EndsWith("/");

				int last_sep_pos = folder_path.LastIndexOf("/");
				if (last_sep_pos != -1 && last_sep_pos + 1 < folder_path.Length && JIt.K(folder_path, last_sep_pos + 1)[0] == regcursorch) {
					if (JIt.K(folder_path, last_sep_pos + 1).EndsWith(regcursorch.ToString())) {
						support_ext = support_ext + "," + regcursorch;
					}

					has_file_name_wildcard = true;
					folder_path = JIt.o(folder_path, 0, last_sep_pos + 1);
				}

				//Check for wildcard expressions that require listing of all files in a folder location and then filtering based on wildcard match.
				if (has_file_name_wildcard) {
					stream_agent.u("IncludeFiles", support_ext);
					H(direxec, stream_agent.M(), folder_path, uris);
				} else {
					uris.Add(path);
					support_ext = support_ext + ",NOEXT";
				}
			} finally {
				direxec.UL();
			}

			return t(CH(support_ext, ","), uris, N(path));
		}



		public static string[] t(string[] allowed_file_types, JIa<string> path_list, string protoStr) {
			bool allowAll = false;
			bool allowNoExt = false;
			foreach (string current_ext in allowed_file_types) {
				if (current_ext.Equals("*")) {
					//All files are allowed
					allowAll = true;
				} else if (current_ext.ToUpper().Equals("NOEXT")) {
					allowNoExt = true;
				}
			}

			JIa<string> searched_path_list = new JIa<string>();

			using JIK<string> myListEnum2 = path_list.J();
			while (myListEnum2.MoveNext()) {
				string current_path = myListEnum2.get_Current();
				if (allowAll || (allowNoExt && current_path.IndexOf('.') < 0)) {
					//If we are using the * on the end of the folder append protocol back to create valid url.
					if (current_path.StartsWith(protoStr)) {
						searched_path_list.Add(current_path);
					} else {
						searched_path_list.Add(protoStr + current_path);
					}
				} else {

					foreach (string current_ext_to_check in allowed_file_types) {
						if (current_path.ToLower().EndsWith(current_ext_to_check)) {
							//If we are using the * on the end of the folder append protocol back to create valid url.
							if (current_path.StartsWith(protoStr)) {
								searched_path_list.Add(current_path);
							} else {
								searched_path_list.Add(protoStr + current_path);
							}
							break;
						}
					}
				}
			}

			return searched_path_list.N(typeof(string));
		}

		/// <summary>
		/// Lists the entries of a folder through the agent and adds the path of each file found to the list.
		/// </summary>
		private static void H(JJQ direxec, JJv ctype, string path_to_folder, JIa<string> path_list) {

			JIR<string, string> checked_paths = new JIR<string, string>();
			try {
				using JIK<JJz> myListEnum = direxec.zh(new JJz(ctype, path_to_folder)).J();
				while (myListEnum.MoveNext()) {
					JJz ls = myListEnum.get_Current();
					if (ls.a()) {
						//ignore sub-folders
						if (!checked_paths.ContainsKey(ls.J())) {
							checked_paths.hn(ls.J(), "");
							path_list.Add(ls.g());
						}
					}
				}
			} catch (IDH) {

				//No directory exists for the file provided, skip and add no uris.
			}
		}

		/// <summary>
		/// Rebuilds the URI of the connector data, adding the protocol or a trailing separator for folders.
		/// </summary>
		/// <param name="agent"></param>
		/// <param name="connectorData"></param>
		/// <param name="ctype"></param>
		public static void N(IDn agent, IDt connectorData, JJv ctype) {
			string sep = connectorData.nk("uriseparator");

			string path_to_folder = iQ(connectorData.nk("URI"), JlG.e(), "/");
			string[] splits_from_uri = !mU(sep) ? CH(path_to_folder, sep) : new string[] { path_to_folder };
			if (null != splits_from_uri) {
				JWR urirebuild = new JWR();
				WEK conn = (WEK)agent.nj("connection");
				JJv fixed_ctype = JKa.u(Es(connectorData.nk("ConnectionType"), conn.GetConnectionProperty("ConnectionType")));


				for (int i = 0; i < splits_from_uri.Length; i++) {
					string current_path = splits_from_uri[i];

					JKa.J(fixed_ctype, current_path);

					if (urirebuild.w() > 0) {
						urirebuild.zj(sep);
					}


					//Add the Protocol info from the original given URL
					if (JJv.FILE_BINARY == ctype) {
						string uri_proto = JKW.o(current_path);

						urirebuild.zj(uri_proto);
						if (!mU(uri_proto) && uri_proto.IndexOf('.') < 0 && !uri_proto.EndsWith(JlG.e()) && !uri_proto.EndsWith(JlG.e() + "*")) {
							urirebuild.zj(Yp(uri_proto) ? JlG.e() : "");
						}
					} else {
						bool isfile = current_path.Contains(".");
						if (JJv.WEBDAV == ctype || JJv.HTTP == ctype || JJv.HTTPS == ctype) {
							if (Ep(current_path + "/", N(current_path))) {
								current_path += "/";
							}

							try {
								var dire = new WnK(current_path);
								isfile = dire.c().Contains(".");
							} catch (Exception e) { }
						}
						urirebuild.zj(current_path);

						if (!mU(current_path) && !isfile && !current_path.EndsWith("/") && !current_path.EndsWith("/*") && i(current_path, agent, connectorData)) {
							urirebuild.zj("/");
						}
					}
				}
				connectorData.CR("URI", urirebuild.ToString());
			}
		}
		/// <summary>
		/// Returns the URI of the data source, taken from the connector data or else from the connection properties.
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="connectorData"></param>
		/// <returns></returns>
		public static string c(IDataConnection conn, IDt connectorData) {
			string dataset_type = "";
			string path = "";

			if (null != connectorData) {
				dataset_type = connectorData.nk("ConnectionType");
				path = connectorData.nk("URI");
			}

			path = Es(path, Es(conn.GetConnectionProperty("URI"), Es(conn.GetConnectionProperty("DataSource"), "")));

			dataset_type = Es(dataset_type, conn.GetConnectionProperty("ConnectionType"));
			JKa.J(JKa.u(dataset_type), path);

			return path;
		}

		/// <summary>
		/// Test to see if the path is a directory or a file.
		/// </summary>
		public static bool i(string pathStr, IDn agent, IDt connectorData) {
			pathStr = NY(pathStr);
			if (mU(pathStr) || iX(pathStr, "/", false)) {
				return true;
			}
			connectorData = aCz.K(connectorData);
			connectorData.CR("IncludeFiles", "*");
			connectorData.CR("IncludeSubdirectories", "false");
			try {
				String proto_str = N(pathStr);
				if (proto_str.Length >= pathStr.Length) {
					return true;
				}
				string folder_path = JIt.o(pathStr, 0, pathStr.LastIndexOf("/") + 1);
				string filename = JIt.K(pathStr, folder_path.Length);
				JKI stream_agent = new JKI(agent, connectorData, folder_path);
				using JIK<JJz> myListEnum = JKl.N().N(stream_agent).zh(new JJz(stream_agent.M(), stream_agent.N())).J();
				while (myListEnum.MoveNext()) {
					JJz ls = myListEnum.get_Current();
					string path = ls.J();
					if (Ep(filename, path)) {
						return ls.w();
					}
				}
			} catch (Exception e) {
				return u(pathStr, agent, connectorData, false).Length != 0;
			}
			return false;
		}
	}
}
