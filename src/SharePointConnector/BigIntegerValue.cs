/*
 * Holds a signed integer either directly in sign, when bits is null, or as 32-bit magnitude words
 * stored least significant first, with sign marking negatives. ToString renders it in decimal by
 * regrouping the words into base-10^9 chunks, then writing those chunks' digits backwards into a
 * char array.
 */
using System;
using System.Globalization;

namespace SharePointConnector
{
	/// <summary>
	/// Large integer value stored as 32-bit words.
	/// </summary>
	internal class BigIntegerValue
	{
		private int sign;

		private uint[] bits;

		#region ToString()

		public override string ToString()
		{
			return this.FormatDecimal(this);
		}

		#endregion ToString()

		#region CountSignificantWords(uint[] a)

		/// <summary>
		/// Counts the words of the array without a trailing zero word.
		/// </summary>
		internal static int CountSignificantWords(uint[] a)
		{
			int length=a.Length;
			// Only a single high zero word is trimmed.
			if(a[length-1]!=0u)
			{
				return length;
			}
			return length-1;
		}

		#endregion CountSignificantWords(uint[] a)

		#region FormatDecimal(BigIntegerValue value)

		/// <summary>
		/// Formats the value as decimal digits.
		/// </summary>
		private string FormatDecimal(BigIntegerValue value)
		{
			if(value.bits==null)
			{
				return value.sign.ToString("D",NumberFormatInfo.CurrentInfo);
			}
			int wordCount=CountSignificantWords(value.bits);
			int chunkCapacity;
			try
			{
				// Each 32-bit word adds a little over one nine-digit chunk, since 32 bits is about
				// 9.6 digits, so 10/9 chunks per word plus 2 leaves room.
				chunkCapacity=checked(wordCount*10/9+2);
			}
			catch(OverflowException e)
			{
				throw new FormatException("Format_TooLarge",e);
			}
			//base 10^9 chunks, lowest first
			uint[] chunks=new uint[chunkCapacity];
			int chunkCount=0;
			for(int word=wordCount-1;word>=0;word--)
			{
				uint carry=value.bits[word];
				for(int k=0;k<chunkCount;k++)
				{
					// This multiplies the running value by 2^32 and adds the word. For bits {5,1},
					// chunks[0] becomes 1, then 1·2^32+5 = 4294967301 gives chunk 294967301 and
					// carry 4.
					ulong combined=JoinWords(chunks[k],carry);
					chunks[k]=(uint)(combined%1000000000ul);
					carry=(uint)(combined/1000000000ul);
				}
				if(carry!=0u)
				{
					chunks[chunkCount++]=carry%1000000000u;
					carry/=1000000000u;
					if(carry!=0u)
					{
						chunks[chunkCount++]=carry;
					}
				}
			}
			int length;
			char[] digits;
			try
			{
				length=checked(chunkCount*9);
				if(value.sign<0)
				{
					length=checked(length+1);
				}
				digits=new char[checked(length+1)];
			}
			catch(OverflowException e)
			{
				throw new FormatException("Format_TooLarge",e);
			}
			int index=length;
			// Lower chunks are padded to nine digits, while only the top chunk drops its leading
			// zeros.
			for(int k=0;k<chunkCount-1;k++)
			{
				uint chunk=chunks[k];
				for(int count=0;count<9;count++)
				{
					digits[--index]=(char)(48u+chunk%10u);
					chunk/=10u;
				}
			}
			for(uint chunk=chunks[chunkCount-1];chunk!=0u;chunk/=10u)
			{
				digits[--index]=(char)(48u+chunk%10u);
			}
			if(value.sign<0)
			{
				digits[--index]='-';
			}
			return new string(digits,index,length-index);
		}

		#endregion FormatDecimal(BigIntegerValue value)

		#region JoinWords(uint a, uint b)

		/// <summary>
		/// Joins a high and a low word into a 64-bit value.
		/// </summary>
		public static ulong JoinWords(uint a,uint b)
		{
			return (ulong)a<<32|b;
		}

		#endregion JoinWords(uint a, uint b)
	}
}
