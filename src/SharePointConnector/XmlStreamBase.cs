/*
 * Shared base for the XML stream classes: the stored Error and its rethrow, a one-time PendingXml
 * check, path normalization for every configured path and path-map copying. Two nested helpers
 * track element names with sibling counts and attribute predicates per element path.
 */
using System;

namespace SharePointConnector
{
	internal class XmlStreamBase
	{

		protected internal string PendingXml;
		public System.Exception Error;

		public void SetXml(string xml)
		{
			this.PendingXml = AttributeMatcher.DN(xml);
		}

		/// <summary>
		/// ParseExceptions are rethrown as they are, and others are wrapped with their message;
		/// Error is not cleared, so every later call throws again.
		/// </summary>
		public void ThrowIfError()
		{
			if (this.Error != null)
			{
				if (this.Error is ParseException)
				{
					throw (ParseException)this.Error;
				}
				throw new ParseException("XML parsing error.", AttributeMatcher.GetMessage(this.Error));
			}
		}

		public static string NormalizePath(string path)
		{
			return XmlStreamBase.NormalizePathSegments(path, false);
		}

		public static string NormalizePathSegments(string path, bool removeZeroIndex)
		{
			if (AttributeMatcher.IsNullOrEmpty(path))
			{
				return "";
			}
			path = path.Replace("\\", "/");
			path = path.Replace("*", XmlStreamBase.WildcardToken);
			if (!path.StartsWith("/"))
			{
				path = "/" + path;
			}
			if (path.EndsWith("/"))
			{
				if (path.Length == 1)
				{
					return path;
				}
				path = StringHelper.Substring(path, 0, path.Length - 1);
			}
			if (removeZeroIndex)
			{
				path = path.Replace("[0]", "");
			}
			string[] array = AttributeMatcher.Split(path, "/");
			path = "";
			for (int i = 0; i < array.Length; i++)
			{
				if (!AttributeMatcher.IsNullOrEmpty(array[i]))
				{
					int num = array[i].IndexOf(':');
					string str = array[i];
					// Only the last segment keeps a predicate; its name loses any prefix, and the
					// bracket part goes through AttributeMatcher.Ie.
					if (i == array.Length - 1 && array[i].IndexOf('[') > 0)
					{
						int bracket = array[i].IndexOf('[');
						path = path + "/" + StringHelper.Substring(str, str.IndexOf(':', 0, bracket) + 1, bracket);
						string predicate = AttributeMatcher.Ie(StringHelper.Substring(str, bracket), "\\s+|&quot;", "");
						path += predicate;
					}
					else
					{
						path = path + "/" + StringHelper.Substring(str, num + 1, str.Length);
					}
				}
			}
			return path;
		}

		public PropertyDictionary CopyPathMap(PropertyDictionary map)
		{
			return this.CopyPathMapCore(map, this.LowerCaseValues, true);
		}

		public PropertyDictionary CopyPathMapCore(PropertyDictionary map, bool lowerCase, bool removeZeroIndex)
		{
			if (map == null)
			{
				return new PropertyDictionary(1);
			}
			// Capacity is the first listed prime above twice the entry count: 8 entries give 16,
			// then 23. Beyond 401 it stays at twice the count.
			int num = map.D() * 2;
			for (int i = 0; i < XmlStreamBase.PrimeSizes.Length; i++)
			{
				if (XmlStreamBase.PrimeSizes[i] > num)
				{
					num = XmlStreamBase.PrimeSizes[i];
					break;
				}
			}
			PropertyDictionary result = new PropertyDictionary(num);
			IDataValueProvider keys = map.GetKeys();
			while (keys.HasValue())
			{
				string text = (string)keys.GetValue();
				string mapped = (string)map.Get(text);
				string value = XmlStreamBase.NormalizePathSegments(text, removeZeroIndex);
				result.J(value, lowerCase ? mapped.ToLower() : mapped);
			}
			return result;
		}

		protected internal void Validate()
		{
			// Cleared after passing, so the check runs once per SetXml.
			if (this.PendingXml != null && !this.PendingXml.Contains(AttributeMatcher.Coalesce(this.RootName, "xml")))
			{
				throw XmlErrors.J("500", "Invalid XML markup. Expected xml, but instead found [{0}].", new object[]
				{
					this.PendingXml
				});
			}
			if (this.PendingXml != null)
			{
				this.PendingXml = null;
			}
		}
		public static string WildcardToken = "%";
		internal static int[] PrimeSizes = new int[]
		{
			11,
			23,
			31,
			43,
			61,
			83,
			101,
			127,
			149,
			163,
			181,
			211,
			233,
			251,
			271,
			293,
			313,
			347,
			373,
			401
		};

		protected internal string CharsetName = "utf-8";

		protected internal bool LowerCaseValues = true;

		protected internal string RootName = "";

		public XmlStreamBase()
		{
		}

		/// <summary>
		/// Holds, per depth, the names already seen under the current parent with their counts: a
		/// first occurrence gets 0, and each repeat gets one more. All four arrays double together
		/// when full.
		/// </summary>
		public sealed class SegmentStack
		{
			public void Push(string name)
			{
				if (this.size == this.capacity)
				{
					this.capacity *= 2;
					string[] array = new string[this.capacity];
					ArrayUtil.p(this.segments, 0, array, 0, this.size);
					this.segments = array;
					int[] array2 = new int[this.capacity];
					ArrayUtil.p(this.counts, 0, array2, 0, this.size);
					this.counts = array2;
					ObjectList2[] array3 = new ObjectList2[this.capacity];
					ArrayUtil.p(this.names, 0, array3, 0, this.size);
					this.names = array3;
					ObjectList2[] array4 = new ObjectList2[this.capacity];
					ArrayUtil.p(this.nameCounts, 0, array4, 0, this.size);
					this.nameCounts = array4;
				}
				if (this.names[this.size] == null)
				{
					this.names[this.size] = new ObjectList2();
					this.nameCounts[this.size] = new ObjectList2();
				}
				int num = 0;
				int index = this.names[this.size].IndexOf(name);
				if (index >= 0)
				{
					num = (int)this.nameCounts[this.size].D(index);
					num++;
					this.nameCounts[this.size][index] = num;
				}
				else
				{
					this.names[this.size].Add(name);
					this.nameCounts[this.size].Add(num);
				}
				this.segments[this.size] = name;
				this.counts[this.size] = num;
				this.size++;
			}
			/// <summary>
			/// Drops the child-name lists one level deeper, so counts restart under each new parent
			/// while the popped element's siblings keep counting.
			/// </summary>
			public void Pop()
			{
				if (this.size <= 0)
				{
					return;
				}
				if (this.size < this.names.Length)
				{
					this.names[this.size] = null;
					this.nameCounts[this.size] = null;
				}
				this.size--;
			}
			public string GetSegment(int index)
			{
				return this.segments[index];
			}
			public int CurrentCount()
			{
				if (this.size == 0)
				{
					return -1;
				}
				return this.counts[this.size - 1];
			}
			public int GetCount(int index)
			{
				return this.counts[index];
			}
			public int Depth()
			{
				return this.size;
			}
			private string[] segments = new string[16];
			private int[] counts = new int[16];
			private ObjectList2[] names = new ObjectList2[16];
			private ObjectList2[] nameCounts = new ObjectList2[16];
			private int capacity = 16;
			private int size;
		}

		public sealed class PredicateIndex
		{
			public void Register(string path, IncrementalXmlParser parser)
			{
				int num = parser.v();
				if (num == 0)
				{
					return;
				}
				string[] array = new string[num];
				for (int i = 0; i < num; i++)
				{
					array[i] = "[@" + parser.GetAttributeName(i) + "=" + parser.e(i) + "]";
				}
				this.predicates.MI(path, array);
			}
			public void Unregister(string path)
			{
				this.predicates.L(path);
			}
			public string[] GetPredicates(string path)
			{
				if (!this.predicates.ContainsKey(path))
				{
					return null;
				}
				string[] array = this.predicates.D(path);
				string[] result = new string[array.Length];
				for (int i = 0; i < array.Length; i++)
				{
					result[i] = path + array[i];
				}
				return result;
			}
			private ValueMap<string, string[]> predicates = new ValueMap<string, string[]>();
		}
	}
}
