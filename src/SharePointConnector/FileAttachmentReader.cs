/*
 * Maps library items to file rows by adding file name, size, type, check-in comment and
 * checked-out user to each record that the base list-item mapping builds. GetOptionalFields asks
 * for the extra size, type and checkout columns, and MapItemFields reads them back under their
 * lowercase ows_ names.
 */
namespace SharePointConnector {
   using EvdeFen.Sql;
   
   
   
   internal class FileAttachmentReader : GetListItemsOperation, ICommand {
      
      protected internal override string GetRequiredFields() {
         return "";
      }
      
      protected internal override string GetOptionalFields() {
         return ",File_x0020_Size,File_x0020_Type,CheckoutUser,_CheckinComment";
      }
      
      public override void MapItemFields(ConnectionContext command) {
         // AutoFlush is turned off before the base mapping runs, and this method pushes the record
         // itself once the derived columns are added.
         AutoFlush = false;
         base.MapItemFields(command);
         
         
   JsonNodeBuilder result = command.GetOutput();
         
         result.cB("filename", GetListItemsOperation.StripVersionSuffix(result.jlu("ows_fileleafref")));
            result.cB("filesize", GetListItemsOperation.StripVersionSuffix(result.jlu("ows_file_x0020_size")));
            // Only the file type is copied without going through StripVersionSuffix.
            result.cB("filetype", result.jlu("ows_file_x0020_type"));
            result.cB("checkincomment", GetListItemsOperation.StripVersionSuffix(result.jlu("ows_checkincomment")));
            result.cB("checkedoutto", GetListItemsOperation.StripVersionSuffix(result.jlu("ows_checkoutuser")));
            command.PushRecord();
         
   }
   }
}
