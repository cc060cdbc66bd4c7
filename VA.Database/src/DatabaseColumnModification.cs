/*
 * Pairs two column descriptions, a source and a destination, which are fixed when the object is
 * built and can only be read afterwards.
 */
using System.Data.SqlServerCe;

namespace PRINENOR.Database
{   
   public class DatabaseColumnModification 
   {
      SingleDBFeildInformation _sourceColumn=null;
      SingleDBFeildInformation _destinationColumn=null;

      public SingleDBFeildInformation SourceColumn
      {
         get
         {
            return _sourceColumn;
         }
      }

      public SingleDBFeildInformation DestinationColumn
      {
         get
         {
            return _destinationColumn;
         }
      }

      /// <summary>
      /// Stores both arguments as given, without null checks and without checking that tables or
      /// data types match.
      /// </summary>
      public DatabaseColumnModification(SingleDBFeildInformation sourceColumn, SingleDBFeildInformation destinationColumn)
      {

         _sourceColumn = sourceColumn;
         _destinationColumn= destinationColumn;
      }
    }
}
