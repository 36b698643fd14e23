namespace rxo220k
{
    using System;

    /// <summary>
    /// Wraps around a storage source to provide recursive folder deletion functionality.
    /// </summary>
    internal sealed class CopyAndMoveSourceEmulator : JJQ, WzU
    {
        private readonly JJQ sourceImplementation;
        private readonly JKI configSet;
        private readonly bool recursivelyDelete;
        /// <summary>
        /// Wraps the storage source with recursive directory deletion.
        /// </summary>
        /// <param name="wrappedSource"> The StorageSource which will be wrapped by the emulator.</param> 
        /// <param name="configSet"> The Configuration Settings under which this emulator operates.</param>
        public CopyAndMoveSourceEmulator(JJQ wrappedSource, JKI configSet)
            : this(wrappedSource, configSet, true)
        {
        }

        /// <summary>
        /// Wraps the storage source with directory deletion.
        /// </summary>
        /// <param name="wrappedSource"> The StorageSource which will be wrapped by the emulator.</param>
        /// <param name="configSet"> The Configuration Settings under which this emulator operates.</param>
        /// <param name="recursivelyDelete"> Whether or not directory delete should be recursively called.</param>
        public CopyAndMoveSourceEmulator(JJQ wrappedSource, JKI configSet,
                                         bool recursivelyDelete)
        {
            this.sourceImplementation = wrappedSource;
            this.configSet = configSet;
            this.recursivelyDelete = recursivelyDelete;
        }

        public void zW(JJz file)
        {
            sourceImplementation.zW(file);
        }
        public JJy zh(JJz file)
        {
            return sourceImplementation.zh(file);
        }
        public void PmC()
        {
            sourceImplementation.PmC();
        }
       
        /// <summary>
		/// Deletes the StorageNode from the associated file system. Directories are deleted
		/// together with the files they contain.
		/// </summary>
		/// <param name="file"> The file or folder to delete</param> 
        /// <returns> TRUE if the delete succeeded, FALSE if failed</returns>
        public bool zL(JJz file)
        {
            if (file.w())
            {
                if (recursivelyDelete)
                {
                    return deleteRecursive(file);
                }
                else
                {
                    return deleteNonRecursive(file);
                }
            }
            return sourceImplementation.zL(file);
        }

        /// <summary>
		/// This function recursively moves through all of the children folders within the specified 
		/// folder and deletes them before the folder itself.
		/// </summary>
		/// <param name="file">The file to delete recursively. </param>
        /// <returns> TRUE if success, FALSE if failure.</returns> 
        private bool deleteRecursive(JJz file)
        {
            try
            {
                bool retVal = true;
                bool wasRecursive = WnC.Ef(configSet.zD("IncludeSubdirectories"), false);
                int whatWasDepth = WnC.EC(configSet.zD("DirectoryRetrievalDepth"), -1);
                string whatWasFilter = configSet.zD("IncludeFiles");
                string whatWasExclusion = configSet.zD("ExcludeFiles");

                JJy files = null;
                try
                {
                    configSet.u("DirectoryRetrievalDepth", "0");
                    configSet.u("IncludeSubdirectories", "false");
                    configSet.u("IncludeFiles", "*");
                    configSet.u("ExcludeFiles", "");
                    files = sourceImplementation.zh(file);
                }
                finally
                {
                    configSet.u("IncludeSubdirectories", wasRecursive + "");
                    configSet.u("DirectoryRetrievalDepth", "" + whatWasDepth);
                    configSet.u("IncludeFiles", whatWasFilter);
                    configSet.u("ExcludeFiles", whatWasExclusion);
                }
                if (files != null)
                {
                    using (JIK<JJz> fileEnum = files.J())
                    {
                        while (fileEnum.MoveNext())
                        {
                            JJz tmp = fileEnum.Current;
                            if (tmp.a())
                            {
                                sourceImplementation.zL(tmp);
                            }
                            else
                            {
                                retVal = retVal && deleteRecursive(tmp);
                            }
                        }
                    }
                }
                return retVal && sourceImplementation.zL(file);
            }
            catch (Exception e)
            {
                JKW.p(configSet.J(), e);
                return false;
            }
        }

        /// <summary>
		/// Deletes the files found below a folder by one recursive listing. An empty folder
		/// is deleted itself.
		/// </summary>
		/// <param name="directory">The folder to delete.</param>
		/// <returns> TRUE if success, FALSE if failure.</returns> 
        private bool deleteNonRecursive(JJz directory)
        {
            try
            {
                bool wasRecursive = WnC.Ef(configSet.zD("IncludeSubdirectories"), false);
                int whatWasDepth = WnC.EC(configSet.zD("DirectoryRetrievalDepth"), -1);
                string whatWasFilter = configSet.zD("IncludeFiles");
                string whatWasExclusion = configSet.zD("ExcludeFiles");

                JJy itemsInFolder = null;
                try
                {
                    configSet.u().CR("DirectoryRetrievalDepth", "-1");
                    configSet.u().CR("IncludeSubdirectories", "true");
                    configSet.u("IncludeFiles", "*");
                    configSet.u("ExcludeFiles", "");
                    itemsInFolder = sourceImplementation.zh(directory);
                }
                finally
                {
                    configSet.u().CR("IncludeSubdirectories", wasRecursive + "");
                    configSet.u().CR("DirectoryRetrievalDepth", "" + whatWasDepth);
                    configSet.u("IncludeFiles", whatWasFilter);
                    configSet.u("ExcludeFiles", whatWasExclusion);
                }
                if (itemsInFolder != null)
                {
                    if (itemsInFolder.XD() == 0)
                    {
                        return sourceImplementation.zL(directory);
                    }
                    using (JIK<JJz> fileEnum = itemsInFolder.J())
                    {
                        while (fileEnum.MoveNext())
                        {
                            JJz storageNode = fileEnum.Current;
                            if (storageNode.a() && !sourceImplementation.zL(storageNode))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                JKW.p(configSet.J(), e);
                return false;
            }
        }

        /// <summary>
		/// Copies the data in the StorageNode 'file' to the StorageNode 'newFile'.
		/// </summary>
		/// <param name="file"> The source file.</param>
        /// <param name="newFile"> The destination file.</param> 
        public void hU(JJz file, JJz newFile)
        {
            sourceImplementation.hU(file, newFile);
        }

        /// <summary>
		/// Move contents of StorageNode 'file' to StorageNode 'newFile'.
		/// </summary>
		/// <param name="file"> The source file.</param>
        /// <param name="newFile"> The destination file</param> 
        public void hv(JJz file, JJz newFile)
        {
            sourceImplementation.hv(file, newFile);
        }

        /// <summary>
		/// Uploads the data in the inputstream to the remote file 'file'.
		/// </summary>
		/// <param name="file"> The destination file.</param>
        /// <param name="inputStream">The stream to upload</param>
        public void hD(JJz file, JWl inputStream)
        {
            sourceImplementation.hD(file, inputStream);
		}

        public void UL()
        {
            sourceImplementation.UL();
        }
    }
}
