/*
 * Runs the procedure against a PostgreSQL database rebuilt from schema.sql before each test, since
 * xUnit makes a new instance, and so calls the constructor, for every test. Each test seeds rows
 * for user U1, who is put in the web session, through Sql, Assignment and Logged. It then calls
 * one of the procedure's entry points and checks the HTML it gives back. Expected text is built
 * from today with the same weekday labels and dd/MM/yy dates the procedure prints.
 */
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Programs;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xunit;

// One class, so the tests share the database one at a time.
public class pract_min_falt_registrar_tests
{
   /// <summary>
   /// Indexed by DayOfWeek, where Sunday is 0; the empty entries mark Saturday and Sunday, which
   /// the expected lists leave out.
   /// </summary>
   private static readonly string[] days = { "", "LUN", "MAR", "MIÉ", "JUE", "VIE", "" };
   private readonly IGxContext context = new GxContext( );
   private readonly DateTime today = DateTime.Today;

   public pract_min_falt_registrar_tests( )
   {
      DataStoreUtil.LoadDataStores( context);
      // Dropping first lets schema.sql create the three tables afresh, so no rows from an earlier
      // test remain.
      Sql("DROP TABLE IF EXISTS Actividad, Organizacion, Actividad_Histo; " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
      context.GetSession().Set("SES_CODIGO_USUARIO", "U1");
   }

   private void Sql( string sql, params object[] values )
   {
      using NpgsqlCommand cmd = new NpgsqlCommand(sql, context.GetDataStore("Default").Connection);
      foreach ( object value in values )
      {
         // The parameters have no names, so the values bind in order to $1, $2 and so on.
         cmd.Parameters.Add(new NpgsqlParameter { Value = value });
      }
      cmd.ExecuteNonQuery();
   }

   private void Assignment( short estado, DateTime start, DateTime end )
   {
      // The second column gets "A" plus the start's ticks, so assignments with different starts
      // get different keys.
      Sql("INSERT INTO Actividad VALUES ('U1', $1, $2, $3, NULL, $4)", "A" + start.Ticks, estado, start, end);
   }

   private void Logged( DateTime day, int nro, int fromMinute, int toMinute )
   {
      // Times are minutes after midnight of day, so 510 gives 08:30.
      Sql("INSERT INTO Actividad_Histo VALUES ('U1', $1, $2, $3, $4)", day, nro, day.AddMinutes(fromMinute), day.AddMinutes(toMinute));
   }

   private static bool Weekday( DateTime day )
   {
      return days[(int)day.DayOfWeek] != "";
   }

   private static string Label( DateTime day )
   {
      return days[(int)day.DayOfWeek] + " (" + day.ToString("dd'/'MM'/'yy") + ")";
   }

   [Fact]
   public void ListsEachShortWeekdayUpToTodayAndKeepsTheHostConnectionOpen( )
   {
      DateTime start = today.AddDays(-13);
      Assignment(1, start, today.AddDays(5));
      DateTime shortDay = start;
      while ( ! Weekday(shortDay) )
      {
         shortDay = shortDay.AddDays(1);
      }
      // The next weekday after shortDay, where Friday skips to Monday; both fall within start plus
      // five days, so on or before today.
      DateTime fullDay = shortDay.AddDays(shortDay.DayOfWeek == DayOfWeek.Friday ? 3 : 1);
      // The two rows give 225 and 180 minutes, 405 in all, so 480 - 405 = 75 minutes are expected
      // missing; fullDay's 480 minutes leave it out of the list.
      Logged(shortDay, 1, 8 * 60 + 30, 12 * 60 + 15);
      Logged(shortDay, 2, 13 * 60, 16 * 60);
      Logged(fullDay, 1, 8 * 60, 16 * 60);
      List<string> listed = new List<string>();
      for ( DateTime day = start ; day <= today ; day = day.AddDays(1) )
      {
         if ( Weekday(day) && day != fullDay )
         {
            listed.Add(Label(day) + (day == shortDay ? " 75min. " : " 480min. "));
         }
      }
      // Taken before the call, so the last assert shows the connection the host opened is still
      // open afterwards.
      NpgsqlConnection connection = context.GetDataStore("Default").Connection;

      string html = new pract_min_falt_registrar(context).executeUdp();

      Assert.Equal("<div class=\"alert alert-danger fade in alert-dismissible show\"><button type=\"button\" class=\"close\" data-dismiss=\"alert\" aria-label=\"Close\"><span aria-hidden=\"true\" style=\"font-size:20px\">×</span></button><strong>Minutos faltantes de registrar: </strong>" + string.Join("  /  ", listed) + "</div>", html);
      Assert.Equal(ConnectionState.Open, connection.State);
   }

   [Fact]
   public void BackgroundRunHandsBackEmptyAtOnce( )
   {
      Assignment(0, today.AddDays(-13), today);

      new pract_min_falt_registrar(context).executeSubmit(out string html);

      Assert.Equal("", html);
   }

   [Fact]
   public void OwnContextWithNoOpenAssignmentGivesEmpty( )
   {
      // Status 2, where the listing tests use 1.
      Assignment(2, today.AddDays(-13), today);

      new pract_min_falt_registrar().execute(out string html);

      Assert.Equal("", html);
   }

   [Fact]
   public void LaterRegistrationStartMovesTheFirstDayListed( )
   {
      Assignment(1, today.AddDays(-13), today);
      DateTime registration = today.AddDays(-6);
      Sql("INSERT INTO Organizacion VALUES ('U1', $1)", registration);
      // A weekend registration date moves to the following Monday, the first day the expected
      // label can name.
      while ( ! Weekday(registration) )
      {
         registration = registration.AddDays(1);
      }

      string html = new pract_min_falt_registrar(context).executeUdp();

      Assert.Contains("</strong>" + Label(registration) + " 480min. ", html);
   }
}
