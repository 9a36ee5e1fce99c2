// Stand-in for the GeneXus runtime's context, web session and procedure base, which no registry
// here serves: only the members that src/ calls, working for real where a job needs them.
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Http;
using GeneXus.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace GeneXus.Application {
   public interface IGxContext
   {
      IGxDataStore GetDataStore( string name );
      IGxSession GetSession( );
      void CloseConnections( );
      void SetDefaultTheme( string theme );
      void SetSubmitInitialConfig( IGxContext caller );
      Dictionary<string, string> DataStoreSettings { get; }
      LocalUtil localUtil { get; }
      short Gx_err { get; set; }
   }

   public class GxContext : IGxContext
   {
      private readonly Dictionary<string, GxDataStore> dataStores = new Dictionary<string, GxDataStore>();

      public Dictionary<string, string> DataStoreSettings { get; } = new Dictionary<string, string>();
      public LocalUtil localUtil { get; } = new LocalUtil();
      public short Gx_err { get; set; }

      public IGxDataStore GetDataStore( string name )
      {
         if ( ! dataStores.TryGetValue(name, out GxDataStore ds) )
         {
            ds = new GxDataStore(DataStoreSettings, name);
            dataStores[name] = ds;
         }
         return ds;
      }

      public IGxSession GetSession( )
      {
         return new GxWebSession();
      }

      public void CloseConnections( )
      {
         foreach ( GxDataStore ds in dataStores.Values )
         {
            ds.Close();
         }
      }

      // Themes style pages; a procedure shows none, so there is nothing to apply here.
      public void SetDefaultTheme( string theme )
      {
      }

      public void SetSubmitInitialConfig( IGxContext caller )
      {
         foreach ( KeyValuePair<string, string> setting in caller.DataStoreSettings )
         {
            DataStoreSettings[setting.Key] = setting.Value;
         }
      }
   }
}

namespace GeneXus.Http {
   public interface IGxSession
   {
      string Get( string key );
      void Set( string key, string value );
   }

   // The signed-in user's web session: one store for the process, read by every context.
   public class GxWebSession : IGxSession
   {
      private static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

      public string Get( string key )
      {
         return values.TryGetValue(key, out string value) ? value : "";
      }

      public void Set( string key, string value )
      {
         values[key] = value;
      }
   }
}

namespace GeneXus.Procedure {
   public abstract class GXProcedure
   {
      protected IGxContext context;
      protected bool IsMain;

      public virtual void initialize( )
      {
      }

      public virtual void cleanup( )
      {
      }

      // A procedure called by a host page returns to it: nothing ends the process.
      protected void exitApplication( )
      {
      }

      protected WaitCallback PropagateCulture( WaitCallback callback )
      {
         CultureInfo culture = CultureInfo.CurrentCulture;
         CultureInfo uiCulture = CultureInfo.CurrentUICulture;
         return state => {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
            callback(state);
         };
      }
   }
}
