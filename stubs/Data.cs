// Stand-in for the GeneXus runtime's data layer, which no registry here serves: only the members
// that src/ calls. Data store "Default" runs its cursors on PostgreSQL through Npgsql, standing in
// for DB2.
using GeneXus.Application;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace GeneXus.Data {
   public enum GXType { Char, Date }

   public enum GxErrorMask { GX_NOMASK }

   public interface IGxDataStore
   {
      NpgsqlConnection Connection { get; }
   }

   // Opens its connection on first use, with the setting its context holds for its name then.
   public class GxDataStore : IGxDataStore
   {
      private readonly Dictionary<string, string> settings;
      private readonly string name;
      private NpgsqlConnection connection;

      public GxDataStore( Dictionary<string, string> settings, string name )
      {
         this.settings = settings;
         this.name = name;
      }

      public NpgsqlConnection Connection
      {
         get {
            if ( connection == null )
            {
               connection = new NpgsqlConnection(settings[name]);
               connection.Open();
            }
            return connection;
         }
      }

      public void Close( )
      {
         connection?.Dispose();
         connection = null;
      }
   }

   public static class DataStoreUtil
   {
      // Reads datastores.conf beside the program: one "name=connection string" a line.
      public static void LoadDataStores( IGxContext context )
      {
         foreach ( string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "datastores.conf")) )
         {
            int eq = line.IndexOf('=');
            if ( eq > 0 && ! line.StartsWith("#") )
            {
               context.DataStoreSettings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
         }
      }
   }
}

namespace GeneXus.Data.NTier {
   public enum GxCacheFrequency { OFF }

   public class ParDef
   {
      public readonly string Name;
      public readonly GXType Type;

      public ParDef( string name, GXType type, int length, int decimals )
      {
         Name = name;
         Type = type;
      }
   }

   public class CursorDef
   {
      public readonly string Sql;
      public readonly Object[] Parameters;

      public CursorDef( string name, string sql, bool hasNestedCursor, GxErrorMask errorMask, bool hasBlob, IDataStoreHelper parent, Object[] parameters, int fetchSize, GxCacheFrequency cacheFrequency, bool blocking, bool hasOutParameters )
      {
         Sql = sql;
         Parameters = parameters;
      }
   }

   public interface ICursor
   {
   }

   public class Cursor : ICursor
   {
      public readonly CursorDef Def;
      public NpgsqlDataReader Reader;
      public short Status;

      public Cursor( CursorDef def )
      {
         Def = def;
      }
   }

   public class ForEachCursor : Cursor
   {
      public ForEachCursor( CursorDef def ) : base(def)
      {
      }
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors( );
      void getResults( int cursor, IFieldGetter rslt, Object[] buf );
   }

   public abstract class DataStoreHelperBase
   {
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor, Object[] parms );
      void readNext( int cursor );
      short getStatus( int cursor );
      void close( int cursor );
   }

   public class DataStoreProvider : IDataStoreProvider
   {
      private readonly IGxContext context;
      private readonly IDataStoreHelper helper;
      private readonly Object[][] buffers;
      private readonly ICursor[] cursors;

      public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
      {
         this.context = context;
         this.helper = helper;
         this.buffers = buffers;
         cursors = helper.getCursors();
      }

      public void execute( int cursor, Object[] parms )
      {
         Cursor cur = (Cursor)cursors[cursor];
         NpgsqlCommand cmd = context.GetDataStore("Default").Connection.CreateCommand();
         // PostgreSQL has no row-goal clause; the rows are the same without it.
         cmd.CommandText = Regex.Replace(cur.Def.Sql, @"\s*OPTIMIZE FOR \d+ ROWS?", "");
         for ( int i = 0 ; i < parms.Length ; i++ )
         {
            ParDef par = (ParDef)cur.Def.Parameters[i];
            cmd.Parameters.Add(new NpgsqlParameter(par.Name, par.Type == GXType.Date ? NpgsqlDbType.Date : NpgsqlDbType.Text) { Value = parms[i] });
         }
         cur.Reader = cmd.ExecuteReader();
         readNext(cursor);
      }

      public void readNext( int cursor )
      {
         Cursor cur = (Cursor)cursors[cursor];
         cur.Status = (short)(cur.Reader.Read() ? 0 : 101);
         if ( cur.Status == 0 )
         {
            helper.getResults(cursor, new FieldGetter(cur.Reader), buffers[cursor]);
         }
      }

      public short getStatus( int cursor )
      {
         return ((Cursor)cursors[cursor]).Status;
      }

      public void close( int cursor )
      {
         Cursor cur = (Cursor)cursors[cursor];
         cur.Reader?.Dispose();
         cur.Reader = null;
      }
   }

   public interface IFieldGetter
   {
      short getShort( int id );
      int getInt( int id );
      string getString( int id, int size );
      DateTime getGXDate( int id );
      DateTime getGXDateTime( int id );
      bool wasNull( int id );
   }

   // Columns count from 1; a NULL reads as 0, "" or DateTime.MinValue.
   public class FieldGetter : IFieldGetter
   {
      private readonly NpgsqlDataReader reader;

      public FieldGetter( NpgsqlDataReader reader )
      {
         this.reader = reader;
      }

      public bool wasNull( int id )
      {
         return reader.IsDBNull(id - 1);
      }

      public short getShort( int id )
      {
         return wasNull(id) ? (short)0 : reader.GetInt16(id - 1);
      }

      public int getInt( int id )
      {
         return wasNull(id) ? 0 : reader.GetInt32(id - 1);
      }

      public string getString( int id, int size )
      {
         return wasNull(id) ? "" : reader.GetString(id - 1);
      }

      public DateTime getGXDate( int id )
      {
         return getGXDateTime(id).Date;
      }

      public DateTime getGXDateTime( int id )
      {
         return wasNull(id) ? DateTime.MinValue : reader.GetDateTime(id - 1);
      }
   }
}
