/*
 * Appends text to a file path and creates the empty file in the constructor when it does not
 * exist. Each Append with a non-empty path and non-empty text opens a new FileStreamWriter on the
 * file, and failures are rethrown as EngineException.
 */
using System;

namespace SharePointConnector
{
	class FileSink : CalcContext
	{
		private System.String path;

		public FileSink(System.String target)
		{
			path = target;

			LocalFile b = new LocalFile(path);

			if (!b.Exists())
			{
				try
				{
					b.CreateNewFile();
				}
				catch (System.IO.IOException e)
				{
					throw new EngineException(e);
				}
			}
		}

		public override void Append(System.String text)
		{
			if (path == null || path.Length <= 0)
				return ;

			if (text == null || text.Length <= 0)
				return ;

			LocalFile b = new LocalFile(path);
			try
			{
				FileStreamWriter c = new FileStreamWriter(b, true);
				c.jEI(AttributeMatcher.fA(text));
				c.jkk();
			}
			catch (System.Exception e)
			{
				throw new EngineException(e);
			}
		}
	}
}
