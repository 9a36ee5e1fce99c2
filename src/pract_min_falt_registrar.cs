/*
 * Builds an HTML alert that lists, for the user code stored in the web session, each day between
 * that user's earliest active-activity start and today on which logged activity time falls short
 * of 480 minutes, with the missing minutes. executePrivate first scans open activities to get a
 * date window, then trims that window with the organisation's registration start date, then walks
 * it day by day, summing the history entries for each day. The nested helper class supplies the
 * three SQL cursors and copies each fetched row into single-element arrays. The procedure reads
 * those arrays after every fetch, so initialize must run before executePrivate.
 */
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Http;
using GeneXus.Procedure;
using GeneXus.Utils;
using System;

namespace GeneXus.Programs {
   public class pract_min_falt_registrar : GXProcedure {
      /// <summary>
      /// Standalone entry: creates and owns its own context and data stores, so IsMain is true and
      /// cleanup will close the connections.
      /// </summary>
      public pract_min_falt_registrar( )
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsAFPrivado = context.GetDataStore("AFPrivado");
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("TemaAdminLTE");
      }

      /// <summary>
      /// Nested call: reuses the caller's context, and IsMain false keeps cleanup from closing
      /// connections the caller still needs.
      /// </summary>
      public pract_min_falt_registrar( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsAFPrivado = context.GetDataStore("AFPrivado");
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      /// <summary>
      /// Clears the output, runs initialize so the cursor buffers and today's date exist, then
      /// returns the text executePrivate built, or "" when nothing is missing.
      /// </summary>
      public void execute( out string aP0_HTML )
      {
         this.AV14HTML = "" ;
         initialize();
         executePrivate();
         aP0_HTML=this.AV14HTML;
      }

      /// <summary>
      /// Returns the same value that execute writes to its out parameter.
      /// </summary>
      public string executeUdp( )
      {
         execute(out aP0_HTML);
         return AV14HTML ;
      }

      public void executeSubmit( out string aP0_HTML )
      {
         this.AV14HTML = "" ;
         pract_min_falt_registrar objpract_min_falt_registrar;
         objpract_min_falt_registrar = new pract_min_falt_registrar();
         objpract_min_falt_registrar.AV14HTML = "" ;
         objpract_min_falt_registrar.context.SetSubmitInitialConfig(context);
         objpract_min_falt_registrar.initialize();
         // The work runs on a new instance on a thread-pool thread. aP0_HTML receives this
         // instance's AV14HTML, reset above, right away, not the text the worker builds.
         System.Threading.ThreadPool.QueueUserWorkItem( PropagateCulture(new System.Threading.WaitCallback( executePrivateCatch )), objpract_min_falt_registrar);
         aP0_HTML=this.AV14HTML;
      }

      /// <summary>
      /// Runs on a thread-pool thread with the worker instance as state. A failure is written to
      /// the event log and then rethrown.
      /// </summary>
      private void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((pract_min_falt_registrar)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "Design", e);
            throw;
         }
      }

      void executePrivate( )
      {
         AV14HTML = "<strong>Minutos faltantes de registrar: </strong>";
         // The same session key supplies the user for both the activity query and the history
         // query.
         AV21UseCod = AV24WEBSESSION.Get("SES_CODIGO_USUARIO");
         // The window starts and ends at today. Activity start dates can only move the start
         // earlier, and the later clamp keeps the end at today.
         AV9CActFchIni = Gx_date;
         AV8CActFchFin = Gx_date;
         AV13Enc = 0;
         /* Using cursor P002G2 */
         pr_default.execute(0, new Object[] {AV21UseCod});
         // Each pass copies the current row out of the cursor buffers. Status 101 is the value
         // this loop treats as the end of rows.
         while ( (pr_default.getStatus(0) != 101) )
         {
            A218CactEstado = P002G2_A218CactEstado[0];
            n218CactEstado = P002G2_n218CactEstado[0];
            A7ResUseCod = P002G2_A7ResUseCod[0];
            A1CActCod = P002G2_A1CActCod[0];
            A221CActFchIni = P002G2_A221CActFchIni[0];
            n221CActFchIni = P002G2_n221CActFchIni[0];
            A224CActFchRepr = P002G2_A224CActFchRepr[0];
            n224CActFchRepr = P002G2_n224CActFchRepr[0];
            A219CActFchFin = P002G2_A219CActFchFin[0];
            n219CActFchFin = P002G2_n219CActFchFin[0];
            // The limit date is chosen from the end date and the rescheduled date. With no
            // rescheduled date, for example, an end of the 10th gives a limit of the 10th. End the
            // 10th and rescheduled the 12th gives the 12th. End the 15th and rescheduled the 12th
            // gives MinValue, which can never move the window end.
            if ( DateTime.MinValue == A224CActFchRepr )
            {
               A223CActFchLim = A219CActFchFin;
            }
            else if ( A219CActFchFin <= A224CActFchRepr )
            {
               A223CActFchLim = A224CActFchRepr;
            }
            else
            {
               A223CActFchLim = DateTime.MinValue;
            }
            if ( AV9CActFchIni > A221CActFchIni )
            {
               AV9CActFchIni = A221CActFchIni;
            }
            if ( AV8CActFchFin < A223CActFchLim )
            {
               AV8CActFchFin = A223CActFchLim;
            }
            // AV13Enc marks that at least one activity row with status 0 or 1 was found. If none
            // was found, the day walk is skipped and the result is empty.
            AV13Enc = 1;
            pr_default.readNext(0);
         }
         pr_default.close(0);
         if ( AV13Enc == 1 )
         {
            // AV13Enc is reused from here on. It now records whether any day has been appended,
            // which picks the separator and the final wrapping.
            AV13Enc = 0;
            if ( AV8CActFchFin > Gx_date )
            {
               AV8CActFchFin = Gx_date;
            }
            // Only the first matching organisation row is read, and the break stops after it. With
            // no row, AV17OrgFchIniReg keeps the MinValue set by initialize and the start is left
            // unchanged.
            AV16OrgCUseCod = AV24WEBSESSION.Get("SES_CODIGO_USUARIO");
            /* Using cursor P002G3 */
            pr_default.execute(1, new Object[] {AV16OrgCUseCod});
            while ( (pr_default.getStatus(1) != 101) )
            {
               A43OrgCUseCod = P002G3_A43OrgCUseCod[0];
               A391OrgFchIniReg = P002G3_A391OrgFchIniReg[0];
               n391OrgFchIniReg = P002G3_n391OrgFchIniReg[0];
               AV17OrgFchIniReg = A391OrgFchIniReg;
               break;
            }
            pr_default.close(1);
            if ( DateTime.MinValue != AV17OrgFchIniReg )
            {
               // The start is only moved later, so days before the organisation's registration
               // start are never reported.
               if ( AV9CActFchIni < AV17OrgFchIniReg )
               {
                  AV9CActFchIni = AV17OrgFchIniReg;
               }
            }
            // Walks one day at a time, both ends included. A window from Monday to Wednesday, for
            // example, checks three days.
            while ( AV9CActFchIni <= AV8CActFchFin )
            {
               AV12DIA = DateTimeUtil.Dow( AV9CActFchIni);
               // Days whose Dow value is 1 or 7 are skipped entirely and never queried.
               if ( ! ( ( AV12DIA == 1 ) || ( AV12DIA == 7 ) ) )
               {
                  AV10CAR_DIA = "";
                  AV20TOTAL_TIEMPO_DIA = 0;
                  /* Using cursor P002G4 */
                  pr_default.execute(2, new Object[] {AV21UseCod, AV9CActFchIni});
                  while ( (pr_default.getStatus(2) != 101) )
                  {
                     A37ActUseCod = P002G4_A37ActUseCod[0];
                     A38ActFch = P002G4_A38ActFch[0];
                     A33ActNro = P002G4_A33ActNro[0];
                     A40ActHorFin = P002G4_A40ActHorFin[0];
                     A39ActHorIni = P002G4_A39ActHorIni[0];
                     // Durations use only the hour and minute of each time, so seconds are
                     // dropped. For example, 09:15 to 12:45 gives 765 minus 555, which is 210
                     // minutes added to the day total.
                     AV22VAR1_MINU = DateTimeUtil.Hour( A40ActHorFin)*60+DateTimeUtil.Minute( A40ActHorFin);
                     AV23VAR2_MINU = DateTimeUtil.Hour( A39ActHorIni)*60+DateTimeUtil.Minute( A39ActHorIni);
                     AV22VAR1_MINU = AV22VAR1_MINU-AV23VAR2_MINU;
                     AV20TOTAL_TIEMPO_DIA = AV20TOTAL_TIEMPO_DIA+AV22VAR1_MINU;
                     pr_default.readNext(2);
                  }
                  pr_default.close(2);
                  // 480 minutes is 8 hours. A day whose entries total 300 minutes gives
                  // AV15MIN_FALT = 180, and a day with no entries gives 480.
                  if ( ( AV20TOTAL_TIEMPO_DIA < 480 ) )
                  {
                     // The label is the upper-cased day name cut to its first three characters,
                     // followed by the date in parentheses.
                     AV10CAR_DIA = StringUtil.Upper( DateTimeUtil.CDow( AV9CActFchIni, "spa"));
                     AV10CAR_DIA = StringUtil.Substring( AV10CAR_DIA, 1, 3);
                     AV10CAR_DIA = AV10CAR_DIA + " (" + StringUtil.Trim( context.localUtil.DToC( AV9CActFchIni, 2, "/")) + ")";
                     AV15MIN_FALT = (short)(480-AV20TOTAL_TIEMPO_DIA);
                     // Only the first reported day goes in without a leading separator. Every
                     // later day is preceded by "  /  ".
                     if ( AV13Enc == 0 )
                     {
                        AV14HTML = AV14HTML + AV10CAR_DIA + " " + StringUtil.Trim( StringUtil.Str( AV15MIN_FALT, 4, 0)) + "min. ";
                     }
                     else
                     {
                        AV14HTML = AV14HTML + "  /  " + AV10CAR_DIA + " " + StringUtil.Trim( StringUtil.Str( AV15MIN_FALT, 4, 0)) + "min. ";
                     }
                     AV13Enc = 1;
                  }
               }
               AV9CActFchIni = DateTimeUtil.DAdd( AV9CActFchIni, 1);
            }
         }
         // When no day was appended, the result is an empty string and not an empty alert. This
         // also covers the case where no activity was found at all.
         if ( AV13Enc == 0 )
         {
            AV14HTML = "";
         }
         else
         {
            // Wraps the accumulated text in a dismissible alert div with a close button.
            AV14HTML = "<div class=\"alert alert-danger fade in alert-dismissible show\"><button type=\"button\" class=\"close\" data-dismiss=\"alert\" aria-label=\"Close\"><span aria-hidden=\"true\" style=\"font-size:20px\">×</span></button>" + AV14HTML + "</div>";
         }
         // cleanup runs at the end of the work, so the procedure exits here on every path.
         cleanup();
      }

      /// <summary>
      /// Connections are closed only by an instance that created its own context.
      /// </summary>
      public override void cleanup( )
      {
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// Resets every working variable, so each execute starts from the same state.
      /// </summary>
      public override void initialize( )
      {
         AV21UseCod = "";
         AV24WEBSESSION = context.GetSession();
         AV9CActFchIni = DateTime.MinValue;
         Gx_date = DateTime.MinValue;
         AV8CActFchFin = DateTime.MinValue;
         // These one-element arrays are the row buffers. The provider fills index 0 on each fetch,
         // and the loops copy them into the A-prefixed fields.
         P002G2_A218CactEstado = new short[1] ;
         P002G2_n218CactEstado = new bool[] {false} ;
         P002G2_A7ResUseCod = new string[] {""} ;
         P002G2_A1CActCod = new string[] {""} ;
         P002G2_A221CActFchIni = new DateTime[] {DateTime.MinValue} ;
         P002G2_n221CActFchIni = new bool[] {false} ;
         P002G2_A224CActFchRepr = new DateTime[] {DateTime.MinValue} ;
         P002G2_n224CActFchRepr = new bool[] {false} ;
         P002G2_A219CActFchFin = new DateTime[] {DateTime.MinValue} ;
         P002G2_n219CActFchFin = new bool[] {false} ;
         A7ResUseCod = "";
         A1CActCod = "";
         A221CActFchIni = DateTime.MinValue;
         A224CActFchRepr = DateTime.MinValue;
         A219CActFchFin = DateTime.MinValue;
         A223CActFchLim = DateTime.MinValue;
         AV16OrgCUseCod = "";
         P002G3_A43OrgCUseCod = new string[] {""} ;
         P002G3_A391OrgFchIniReg = new DateTime[] {DateTime.MinValue} ;
         P002G3_n391OrgFchIniReg = new bool[] {false} ;
         A43OrgCUseCod = "";
         A391OrgFchIniReg = DateTime.MinValue;
         AV17OrgFchIniReg = DateTime.MinValue;
         AV10CAR_DIA = "";
         P002G4_A37ActUseCod = new string[] {""} ;
         P002G4_A38ActFch = new DateTime[] {DateTime.MinValue} ;
         P002G4_A33ActNro = new int[1] ;
         P002G4_A40ActHorFin = new DateTime[] {DateTime.MinValue} ;
         P002G4_A39ActHorIni = new DateTime[] {DateTime.MinValue} ;
         A37ActUseCod = "";
         A38ActFch = DateTime.MinValue;
         A40ActHorFin = DateTime.MinValue;
         A39ActHorIni = DateTime.MinValue;
         // The order of buffers inside each inner array must match the buf indexes used by the
         // matching case in getResults. The outer order must match cursor numbers 0, 1 and 2.
         pr_default = new DataStoreProvider(context, new pract_min_falt_registrar__default(),
            new Object[][] {
                new Object[] {
               P002G2_A218CactEstado, P002G2_n218CactEstado, P002G2_A7ResUseCod, P002G2_A1CActCod, P002G2_A221CActFchIni, P002G2_n221CActFchIni, P002G2_A224CActFchRepr, P002G2_n224CActFchRepr, P002G2_A219CActFchFin, P002G2_n219CActFchFin
               }
               , new Object[] {
               P002G3_A43OrgCUseCod, P002G3_A391OrgFchIniReg, P002G3_n391OrgFchIniReg
               }
               , new Object[] {
               P002G4_A37ActUseCod, P002G4_A38ActFch, P002G4_A33ActNro, P002G4_A40ActHorFin, P002G4_A39ActHorIni
               }
            }
         );
         /* GeneXus formulas. */
         // Gx_date is fixed once at initialisation. A run that spans midnight keeps using the
         // earlier date as "today".
         Gx_date = DateTimeUtil.Today( context);
         context.Gx_err = 0;
      }

      /// <summary>
      /// Shared by executePrivate's phases. It first flags that an activity was found, then flags
      /// that a day was appended.
      /// </summary>
      private short AV13Enc ;
      private short A218CactEstado ;
      private short AV12DIA ;
      private short AV15MIN_FALT ;
      private int AV20TOTAL_TIEMPO_DIA ;
      private int A33ActNro ;
      private int AV22VAR1_MINU ;
      private int AV23VAR2_MINU ;
      private string A1CActCod ;
      private DateTime A40ActHorFin ;
      private DateTime A39ActHorIni ;
      private DateTime AV9CActFchIni ;
      private DateTime Gx_date ;
      private DateTime AV8CActFchFin ;
      private DateTime A221CActFchIni ;
      private DateTime A224CActFchRepr ;
      private DateTime A219CActFchFin ;
      private DateTime A223CActFchLim ;
      private DateTime A391OrgFchIniReg ;
      private DateTime AV17OrgFchIniReg ;
      private DateTime A38ActFch ;
      private bool n218CactEstado ;
      private bool n221CActFchIni ;
      private bool n224CActFchRepr ;
      private bool n219CActFchFin ;
      private bool n391OrgFchIniReg ;
      private string AV14HTML ;
      private string AV21UseCod ;
      private string A7ResUseCod ;
      private string AV16OrgCUseCod ;
      private string A43OrgCUseCod ;
      private string AV10CAR_DIA ;
      private string A37ActUseCod ;
      private string aP0_HTML ;
      private IGxSession AV24WEBSESSION ;
      private IGxDataStore dsAFPrivado ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private short[] P002G2_A218CactEstado ;
      private bool[] P002G2_n218CactEstado ;
      private string[] P002G2_A7ResUseCod ;
      private string[] P002G2_A1CActCod ;
      private DateTime[] P002G2_A221CActFchIni ;
      private bool[] P002G2_n221CActFchIni ;
      private DateTime[] P002G2_A224CActFchRepr ;
      private bool[] P002G2_n224CActFchRepr ;
      private DateTime[] P002G2_A219CActFchFin ;
      private bool[] P002G2_n219CActFchFin ;
      private string[] P002G3_A43OrgCUseCod ;
      private DateTime[] P002G3_A391OrgFchIniReg ;
      private bool[] P002G3_n391OrgFchIniReg ;
      private string[] P002G4_A37ActUseCod ;
      private DateTime[] P002G4_A38ActFch ;
      private int[] P002G4_A33ActNro ;
      private DateTime[] P002G4_A40ActHorFin ;
      private DateTime[] P002G4_A39ActHorIni ;
   }

   /// <summary>
   /// Supplies the SQL for the procedure's cursors and maps the fetched columns into its buffers.
   /// </summary>
   public class pract_min_falt_registrar__default : DataStoreHelperBase, IDataStoreHelper
   {
      /// <summary>
      /// Returns one for-each cursor per definition, indexed 0 to 2 to match the numbers that
      /// executePrivate passes to execute, readNext and close.
      /// </summary>
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new ForEachCursor(def[1])
         ,new ForEachCursor(def[2])
       };
    }

    /// <summary>
    /// Static and built lazily on first use, so every instance shares one set of definitions.
    /// </summary>
    private static CursorDef[] def;
    private void cursorDefinitions( )
    {
       if ( def == null )
       {
          Object[] prmP002G2;
          prmP002G2 = new Object[] {
          new ParDef("AV21UseCod",GXType.Char,10,0)
          };
          Object[] prmP002G3;
          prmP002G3 = new Object[] {
          new ParDef("AV16OrgCUseCod",GXType.Char,10,0)
          };
          Object[] prmP002G4;
          prmP002G4 = new Object[] {
          new ParDef("AV21UseCod",GXType.Char,10,0) ,
          new ParDef("AV9CActFchIni",GXType.Date,8,0)
          };
          // P002G2 keeps only activities with state 0 or 1. P002G3 matches the organisation by
          // user code. P002G4 compares only the date part of ACTFch with the day parameter.
          def= new CursorDef[] {
              new CursorDef("P002G2", "SELECT CactEstado, ResUseCod, CActCod, CActFchIni, CActFchRepr, CActFchFin FROM Actividad WHERE ResUseCod = ( :AV21UseCod) AND CactEstado IN (0, 1) ORDER BY ResUseCod, CActCod  OPTIMIZE FOR 1 ROW",false, GxErrorMask.GX_NOMASK,false, this,prmP002G2,11, GxCacheFrequency.OFF ,true,false )
             ,new CursorDef("P002G3", "SELECT OrgCUseCod, OrgFchIniReg FROM Organizacion WHERE OrgCUseCod = ( :AV16OrgCUseCod) ORDER BY OrgCUseCod  OPTIMIZE FOR 1 ROW",false, GxErrorMask.GX_NOMASK,false, this,prmP002G3,1, GxCacheFrequency.OFF ,true,false )
             ,new CursorDef("P002G4", "SELECT ACTUseCod, ACTFch, ACTNro, ACTHorFin, ACTHorIni FROM Actividad_Histo WHERE ACTUseCod = ( :AV21UseCod) AND CAST(ACTFch AS DATE) = ( :AV9CActFchIni)  OPTIMIZE FOR 2 ROWS",true, GxErrorMask.GX_NOMASK,false, this,prmP002G4,2, GxCacheFrequency.OFF ,true,false )
          };
       }
    }

    /// <summary>
    /// Columns are read by their 1-based position in the SELECT. Each null flag is read right after
    /// its value, from the same column, so buf indexes and column order must stay in step with the
    /// definitions.
    /// </summary>
    public void getResults( int cursor ,
                            IFieldGetter rslt ,
                            Object[] buf )
    {
       switch ( cursor )
       {
             case 0 :
                ((short[]) buf[0])[0] = rslt.getShort(1);
                ((bool[]) buf[1])[0] = rslt.wasNull(1);
                ((string[]) buf[2])[0] = rslt.getString(2, 10);
                ((string[]) buf[3])[0] = rslt.getString(3, 50);
                ((DateTime[]) buf[4])[0] = rslt.getGXDateTime(4);
                ((bool[]) buf[5])[0] = rslt.wasNull(4);
                ((DateTime[]) buf[6])[0] = rslt.getGXDateTime(5);
                ((bool[]) buf[7])[0] = rslt.wasNull(5);
                ((DateTime[]) buf[8])[0] = rslt.getGXDateTime(6);
                ((bool[]) buf[9])[0] = rslt.wasNull(6);
                return;
             case 1 :
                ((string[]) buf[0])[0] = rslt.getString(1, 10);
                ((DateTime[]) buf[1])[0] = rslt.getGXDate(2);
                ((bool[]) buf[2])[0] = rslt.wasNull(2);
                return;
             case 2 :
                ((string[]) buf[0])[0] = rslt.getString(1, 10);
                ((DateTime[]) buf[1])[0] = rslt.getGXDate(2);
                ((int[]) buf[2])[0] = rslt.getInt(3);
                ((DateTime[]) buf[3])[0] = rslt.getGXDateTime(4);
                ((DateTime[]) buf[4])[0] = rslt.getGXDateTime(5);
                return;
       }
    }

 }

}
