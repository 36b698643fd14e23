using EvdeFen.Sql;
namespace dgp220t
{
	/// <summary>
	/// Being used to build the query for projection.
	/// </summary>
	sealed class ezx
	{
		public object[] M;
		
		public int coi;
		
		/// <summary>
		/// Adds a key to the list, merging it with the keys that share a prefix with it.
		/// </summary>
		public static void B(ItemList<ezx> a, object[] c, int d, bool f){
			int matchCount = 0;
			
			ItemList<ezx> conflictKeys = null;

			for (int ii = 0; ii < a.Mx(); ii++){
				ezx expandedKey = a.lb(ii);
				
				// Keys that have nothing in common are skipped. A key equal to or longer than an
				// existing key is dropped only when f is true; with f false the duplicate is
				// dropped and the longer key is added beside the existing one.
				int ret = Compare(expandedKey.M, expandedKey.coi, c, d);
				if (ret == int.MinValue){
					continue;
				} else if (ret == 0 || (ret == -1 && f)){
					return;
				} else if (ret == int.MaxValue && f){
					if (matchCount == 0){
						expandedKey.M = c;
						expandedKey.coi = d;
					}
					
					matchCount++;
					if (matchCount > 1){
						if (conflictKeys == null){
							conflictKeys = new ItemList<ezx>();
						}
						
						conflictKeys.Add(expandedKey);
					}
				}
			}
			
			if (matchCount > 0){
				if (conflictKeys != null){
					using (eLo<ezx> iterator = conflictKeys.f())
					{
						while (iterator.MoveNext())
						{
							a.Remove(iterator.Current);
						}
					}
				}
			}else{
				ezx exkey = new ezx();
				exkey.M = c;
				exkey.coi = d;
				
				a.Add(exkey);
			}
		}

		/// <summary>
		/// Compare a key with another key
		/// </summary>
		/// <param name="first">
		///            a key       </param>
		/// <param name="firstCount">
		///            the number of fields in 'first'    </param>
		/// <param name="second">
		///            the other key </param>
		/// <param name="secondCount">
		///            the number of fields in 'second'  </param>
		/// <returns> 0 if they are same
		///          -1 if first is included with second
		///          int.MaxValue if second is included with first
		///          int.MinValue if they differ from each other </returns>
		private static int Compare(object[] first, int firstCount, object[] second, int secondCount){
			int count = 0;
			int ii = 0;
			
			bool b;
			// A zero-length key contains every other key. Two zero-length keys count as equal.
			if (firstCount == 0 || secondCount == 0){
				b = firstCount > secondCount;
				if (b){
					return int.MaxValue;
				}else{
					b = firstCount < secondCount;
					if (b) {
						return -1;
					}else{
						return 0;
					}
				}
			}
			
			while(true){
				b = count == firstCount || (ii == secondCount);
				if (b){
					break;
				}
				// Non-string parts such as int indexes are compared by their ToString text.
				string v1 = first[count] is string ? (string) first[count] : first[count].ToString();
				string v2 = second[ii] is string ? (string) second[ii] : second[ii].ToString();

				b = StringUtil.wQ(v1, v2);
				if (!b){
					break;
				}
				
				count++;
				ii++;
			}
			
			// A break before either key ends means they differ. If only the first key ended, it is
			// a prefix of the second.
			b = count < firstCount && (ii < secondCount);
			if (b){
				return int.MinValue;
			}else{
				b = count == firstCount && (ii == secondCount);
				if (b){
					return 0;
				}else{
					b = count == firstCount;
					if (b){
						return -1;
					}else{
						return int.MaxValue;
					}
				}
			}
		}

		/// <summary>
		/// Joins the fields of the key with dots.
		/// </summary>
		public string s(){
			TextBuffer ret = new TextBuffer();
			
			for (int count = 0; count < coi; count++){
				bool b = ret.s() > 0;
				if (b){
					ret.Append(".");
				}
				ret.Append(M[count]);
			}
			
			return ret.ToString();
		}
	}
}
