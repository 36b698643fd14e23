/*
 * Gives size figures for numeric type codes: a display length, a maximum length and a count of
 * decimal digits. Most codes return fixed numbers, a few use override fields that hold -1 when
 * unset, and unknown codes pass the caller's size through.
 */
namespace SharePointConnector
{
	internal class ColumnSizeProvider : TypeInfoBase
	{

		// ------------ Static "constants" -----------------------------
		static ColumnSizeProvider()
		{
			l = new ColumnSizeProvider(null);
		}

		public ColumnSizeProvider(ConnectionContext2 connection) : base(connection)
		{
		}

		public override int ResolveLength(int type, int size, bool idx)
		{
			switch (type)
			{
			case 2:
				return 4;
			case 10:
				return 6;
			case 11:
				return 11;
			case 12:
				return 20;
			case 15:
				return 13;
			case 8:
				return 22;
			case 7:
			case 21:
				return 30;
			case 3:
				return 5;
			case 5:
				// For codes 5, 17 and 6, the checked field replaces the fixed fallback whenever it
				// is not -1.
				return (I > -1) ? I : 10;
			case 17:
				return (jjm > -1) ? jjm : 16;
			case 6:
				return (jji > -1) ? jji : 33;
			case 1:
				// An unknown size (-1) becomes N, or 2000 when N is -1, and is then capped at jjf
				// if jjf is set. For example, size -1, N -1 and jjf 255 give 2000, which is then
				// capped to 255.
				int l = size;
				if (l == -1)
				{
					l = (N != -1) ? N : 2000;
				}
				if (jjf != -1 && l > jjf)
				{
					l = jjf;
				}
				return l;
			case 16:
			case 23:
				int l2 = size;
				if (l2 == -1)
				{
					l2 = 2000;
				}
				int maxBlobSize = this.D();
				// The cap at D() applies only when idx is true; otherwise a size of 5000 is
				// returned unchanged.
				if (idx && l2 > maxBlobSize)
				{
					l2 = maxBlobSize;
				}
				return l2;
			default:
				return size;
			}
		}

		/// <summary>
		/// Returns the maximum length for the given type indicator.
		/// </summary>
		protected internal override int GetMaxLength(int type)
		{
			switch (type)
			{
			case 2: //16 bit
				return 3;
			case 10: //error
				return 5;
			case 11: //boolean
				return 10;
			case 12:
				return 19;
			case 15:
				return 7;
			case 8:
				return 15;
			case 7:
			case 21:
				return 28;
			case 3: //32 bit
				return 1;
			case 5:
			case 6:
			case 17:
				return 0;
			case 16:
				return 2000;
			default:
				return 255;
			}
		}

		protected internal override int GetDecimalDigits(int type)
		{
			switch (type)
			{
			case 2:
			case 3:
			case 5:
			case 10:
			case 11:
			case 12:
				return 0;
			case 7:
			case 21:
				return 6;
			case 6:
			case 17:
				return 7;
			default:
				return 0;
			}
		}
	}

}
