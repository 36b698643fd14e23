/*
 * Holds IStorage objects by name in a LookupTable, and takes one lock on syncRoot for every
 * register, get, remove and dispose call so that calls from several threads cannot interleave. Get
 * returns null for a name that is not present. DisposeAll calls jlE on each stored object, logs
 * any exception it throws and moves on, then empties the table while still holding the lock.
 */
using System;
using System.Runtime.CompilerServices;
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal class ObjectRegistry : ConfigStore
	{
		private readonly object syncRoot = new object();

		private LookupTable<string, IStorage> storages;

		private ILogger logger;

		public ObjectRegistry(ILogger log)
		{
			storages = new LookupTable<string, IStorage>();
			logger = log;
		}

		public void Register(string name, IStorage storage)
		{
			lock (syncRoot)
			{
				storages.MI(name, storage);
			}
		}

		public IStorage Get(string name)
		{
			lock (syncRoot)
			{
				if (storages.ContainsKey(name))
				{
					return storages.D(name);
				}
				return null;
			}
		}

		public void Remove(string name)
		{
			lock (syncRoot)
			{
				storages.L(name);
			}
		}

		public void DisposeAll()
		{
			lock (syncRoot)
			{
				IDataValueProvider keys = storages.f();
				// The stored object is fetched again by each key the provider yields, so a failing
				// jlE on one storage does not stop the others from being handled.
				while (keys.HasValue())
				{
					IStorage storage = storages.D((string)keys.GetValue());
					try
					{
						storage.jlE();
					}
					catch (Exception ex)
					{
						// If there is no logger, a failure from jlE is swallowed without a trace.
						if (logger != null)
						{
							logger.Log(4, LogModules.j, ExceptionHelper.L(ex));
						}
					}
				}
				storages.Clear();
			}
		}
	}
}
