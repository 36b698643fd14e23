/*
 * Name, index and hidden flag of one workbook sheet.
 */
namespace SharePointConnector {
	using System;



	internal class SheetInfo {
		public int Index;

		public string SheetName;

		public bool IsHidden;
	}
}
