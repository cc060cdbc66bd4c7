/*
 * Describes a single column by table name, column name and data type text, all set once by the
 * constructor and read-only after that.
 */
using System.Data.SqlServerCe;

namespace PRINENOR.Database
{
   public class SingleDBFeildInformation
   {
      string _table = string.Empty;
      string _column = string.Empty;
      string _datatype = string.Empty;

      public string Table
      {
         get
         {

            return _table;
         }
      }

      public string Column
      {
         get
         {

            return _column;
         }
      }

      public string Datatype
      {
         get
         {

            return _datatype;
         }
      }

      /// <summary>
      /// Arguments are stored unchanged; passing null overrides the empty-string defaults, so
      /// getters can then return null.
      /// </summary>
      public SingleDBFeildInformation(string sourcetable, string sourceColumn, string sourcedatatype)
      {

         _table = sourcetable ;
         _column = sourceColumn;
         _datatype = sourcedatatype;
      }
   }
}
