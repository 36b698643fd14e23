namespace rxo220k
{
    using System;

    /// <summary>
    /// Provides access to a Azure storage file.
    /// </summary>
    internal class AzureFileStorageSource : JJQ, WzU
    {
        private AzureFileInputStream inputStream;
        private readonly JKI configurationSettings;
        private readonly JKR listener;

        /// <summary>
        /// Initializes a new instance of the AzureFileStorageSource class.
        /// </summary>
        /// <param name="configurationSettings"> The configuration settings from which this object was constructed</param>
        /// <param name="listener"> the event listener</param>
        public AzureFileStorageSource(JKI configurationSettings, JKR listener)
        {
            this.configurationSettings = configurationSettings;
            this.listener = listener;
            configure(configurationSettings);
        }

        public void zW(JJz file)
        {
            string shareName = getShareName(file.g(), true);
            string path = getShareName(file.g(), false);
            if (WnC.mU(path))
            {
                throw new WSG("Could not find resource path!");
            }
            inputStream.t(shareName);
            inputStream.setListener(listener);
            inputStream.f(path);
        }

        /// <summary>
        /// Gets a list of the files and folders at the remote directory.
        /// </summary>
        /// <param name="directory"> The StorageNode to the remote directory.</param>
        /// <returns> the list of StorageNode objects available at the remote URI</returns>
        public JJy zh(JJz directory)
        {
            string shareName = getShareName(directory.g(), true);
            string path = getShareName(directory.g(), false);
            inputStream.t(shareName);
            string parentDirectory = directory.g();
            if (!parentDirectory.EndsWith("/"))
            {
                parentDirectory += "/";
            }
            JJy nodes = JKW.J(configurationSettings);
            try
            {
                do
                {
                    inputStream.l(path);
                    for (int i = 0; i < inputStream.B(); i++)
                    {
                        string name = inputStream.N(i);
                        if (!WnC.mU(name))
                        {
                            long lastModified = WnC.mU(inputStream.M(i)) ? -1 : WSy.e(inputStream.M(i)).nB();
                            nodes.Add(new JJz(configurationSettings.M(), parentDirectory + name,
                                name, (inputStream.B(i) == 0),
                                lastModified));
                        }
                    }
                }
                while (!WnC.mU(inputStream.l()));
            }
            catch (Exception e)
            {
                JKW.p(configurationSettings.J(), e);
                // A share or folder that was not found yields an empty list.
                if (!WnC.vp(e).Contains("ResourceNotFound"))
                {
                    throw new WSG(e);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Called when we are go out of scope so we can close resources, like http connections
        /// </summary>
        public void PmC()
        {
            if (listener != null)
            {
                listener.t();
            }
            inputStream.r();
        }


        /// <summary>
        /// Deletion is not supported by this storage.
        /// </summary>
        /// <param name="directory">The node to delete.</param>
        /// <returns>Always false.</returns>
        public bool zL(JJz directory)
        {
            return false;
        }

        /// <summary>
        /// Copies the data in the StorageNode 'file' to the StorageNode 'newFile'.
        /// This storage does not support this functionality.
        /// </summary>
        /// <unsupported>This function is always unsupported.</unsupported>
        public void hU(JJz file, JJz newFile)
        {
            throw new WSG("The 'COPY' operation is not supported for this storage.");
        }

        /// <summary>
        /// Move contents of StorageNode 'file' to StorageNode 'newFile'.
        /// This storage does not support this functionality.
        /// </summary>
        /// <unsupported>This function is always unsupported.</unsupported>
        public void hv(JJz file, JJz newFile)
        {
            throw new WSG("The 'MOVE' operation is not supported for this storage.");
        }

        /// <summary>
        /// Uploads the data in the inputstream to the remote file 'file'.
        /// This storage does not support this functionality.
        /// </summary>
        /// <unsupported> This function is always unsupported.</unsupported>
        public void hD(JJz file, JWl inputStream)
        {
            throw new WSG("The 'UPLOAD' operation is not supported for this storage.");
        }

        /// <summary>
        /// Frees any system resources and memory not already freed.
        /// </summary>
        public void UL()
        {
            if (listener != null)
            {
                listener.w();
            }
            this.inputStream.Dispose();
        }

        /// <summary>
        /// Gets the storage types supported by this storage source.
        /// </summary>
        public static JJv[] components()
        {
            return new JJv[] { JJv.AzureFileStorage };
        }

        /// <summary>
        /// Function that configures the storage.
        /// </summary> 
        /// <param name="configurationSettings"> A configuration containing the settings to configure the storage.</param>
        private void configure(JKI configurationSettings)
        {
            inputStream = new AzureFileInputStream(configurationSettings);
            inputStream.kW("FollowRedirects=1");
            inputStream.e(WnC.EC(this.configurationSettings.zb("Timeout"), 60));
            inputStream.kW("KeepAlive=" + WnC.mH(WnC.Ef(configurationSettings.zb("UseHTTPKeepAlive"), true)));
            inputStream.kW("TransferredDataLimit=10000000");

            string azureAccount = this.configurationSettings.zb("AzureStorageAccount");
            string azureAccesskey = this.configurationSettings.zb("AzureAccessKey");
            string azureSharedAccessSignature = this.configurationSettings.zb("AzureSharedAccessSignature");
            if (WnC.mU(azureAccount))
            {
                throw new WSG("AzureStorageAccount is required to connect to Azure File Storage.");
            }
            else
            {
                inputStream.w(azureAccount);
            }

            if (!WnC.mU(azureAccesskey))
            {
                // Ensure the key is valid Base-64.
                try
                {
                    WnC.NB(azureAccesskey);
                }
                catch (Exception)
                {
                    throw new WSG("The provided AzureAccessKey is not a valid Base-64 string.");
                }
                inputStream.y(azureAccesskey);
            }
            else if (!WnC.mU(azureSharedAccessSignature))
            {
                inputStream.kW("SharedAccessSignature=" + azureSharedAccessSignature);
            }
            else
            {
                throw new WSG("One of the following properties is required to authenticate with Azure Blob Storage: \r\nAzureAccessKey\r\nAzureSharedAccessSignature");
            }

            // Set the cloud endpoint for this storage object.
            setRegionalEndpoint(inputStream, configurationSettings);

            // standard settings
            StandardSettings.configureTimeoutAndMiscSettings(inputStream, configurationSettings);
            StandardSettings.configureProxySettings(inputStream, configurationSettings);
            StandardSettings.configureFirewallSettings(inputStream, configurationSettings);
            StandardSettings.configureSSL(inputStream, configurationSettings);
        }


        /// <summary>
        /// This function returns the share name on the input path. For example "myShare/folder/file"
        /// returns "myShare".
        /// </summary>
        /// <param name="absolutePath"> The absolute path to a remote resource on Azure.</param> 
        /// <param name="isShareName">  Set to true to get the share name. False will return the
        ///                           rest of the path that will be used thereafter.</param>
        /// <returns> The name of the share</returns>
        private static string getShareName(string absolutePath, bool isShareName)
        {
            string containerName = isShareName ? absolutePath : null;
            int index = absolutePath.IndexOf("/");
            if (index != -1)
            {
                if (isShareName)
                {
                    containerName = JIt.o(absolutePath, 0, index);
                    if (WnC.mU(containerName))
                    {
                        throw new WSG("Could not find Azure file share!");
                    }
                }
                else
                {
                    containerName = JIt.K(absolutePath, index + 1);
                }
            }
            return containerName;
        }

        /// <summary>
        /// Function that sets the proper endpoing for the Azure file storage 
        /// </summary>
        /// <param name="azureStorage">The azureFileInputStream to set on</param>
        /// <param name="configurationSettings">The configurationSettings passed into the azure object</param>
        private static void setRegionalEndpoint(AzureFileInputStream azureStorage, JKI configurationSettings)
        {
            // set cloud region specific settings
            string azureRegion = WnC.Es(configurationSettings.zD("AzureEnvironment"), "GLOBAL");
            string endpointFormat = ".core.windows.net";
            if ((WnC.Ep(azureRegion, "USGOVT")) ||
                (WnC.Ep(azureRegion, "USGOVTDOD")))
            {
                endpointFormat = ".core.usgovcloudapi.net";
            }
            else if (WnC.Ep(azureRegion, "GERMANY"))
            {
                endpointFormat = ".core.cloudapi.de";
            }
            else if (WnC.Ep(azureRegion, "CHINA"))
            {
                endpointFormat = ".core.chinacloudapi.cn";
            }
            azureStorage.kW("Endpoint=" + endpointFormat);
        }
    }
}
